using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Returns this object to SimplePool despawnTime seconds after Start, in scaled time.
/// </summary>
public class AutoDespawnPool : MonoBehaviour
{
    public float despawnTime;
    // Start is called before the first frame update
    IEnumerator Start()
    {
        yield return new WaitForSeconds(despawnTime);
        SimplePool.Despawn(this.gameObject);
    }
}
