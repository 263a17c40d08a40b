using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Returns this object to SimplePool despawnTime seconds after it is enabled, in scaled time.
/// </summary>
public class AutoDespawnPool : MonoBehaviour
{
    public float despawnTime;
    // OnEnable is called each time the object is spawned or respawned
    void OnEnable()
    {
        StartCoroutine(DespawnAfterDelay());
    }

    private IEnumerator DespawnAfterDelay()
    {
        yield return new WaitForSeconds(despawnTime);
        SimplePool.Despawn(this.gameObject);
    }
}
