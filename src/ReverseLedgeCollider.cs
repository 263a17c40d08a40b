/*
 * Declares a component whose class body holds no members.
 */
using UnityEngine;

public class ReverseLedgeCollider : MonoBehaviour
{

    
}
