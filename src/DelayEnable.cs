/*
 * Waits delayEnable seconds of scaled time after Start, then activates the target object.
 */
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

public class DelayEnable : MonoBehaviour
{
    public float delayEnable = 1;
    public GameObject target;
    public IEnumerator Start()
    {
        yield return new WaitForSeconds(delayEnable); 
        target.gameObject.SetActive(true);
    }


}
