/*
 * Holds three inspector-assignable UnityEvents for spawn, despawn and fill; invokes none itself.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;


public class UI_SpiritCountContainer : MonoBehaviour
{
    public UnityEvent OnSpawn;
    public UnityEvent OnDespawn;
    public UnityEvent OnFill;
}
