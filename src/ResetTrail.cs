/*
 * Clears this object's trail on both enable and disable, so a reused object starts without a stale
 * trail.
 */
using UnityEngine;

public class ResetTrail : MonoBehaviour
{
    TrailRenderer trail;
    public void OnEnable()
    {
        resetTrail();
    }

    public void OnDisable()
    {
        resetTrail();
    }

    public void resetTrail()
    {
        if(trail == null)
        {
            trail = GetComponent<TrailRenderer>();
        }
        trail.Clear();
    }
}
