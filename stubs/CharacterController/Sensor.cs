// Stand-in for the character controller's ground Sensor (global namespace): working replacement, one ray cast
// through UnityEngine.Physics that ignores the body's own colliders.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Sensor
{
    const int IgnoreRaycastLayer = 2;

    public LayerMask layermask = ~(1 << IgnoreRaycastLayer);
    Collider hitCollider;
    Vector3 hitPoint;
    float hitDistance;
    bool hasHit;

    public Collider GetCollider() => hitCollider;
    internal bool HasDetectedHit() => hasHit;
    internal Vector3 GetPosition() => hitPoint;
    internal float GetDistance() => hitDistance;

    // Casts from origin along direction; the body's own colliders are moved to the Ignore Raycast layer meanwhile.
    internal void Cast(Vector3 origin, Vector3 direction, float length, Collider[] ignored)
    {
        var saved = new List<(GameObject go, int layer)>();
        foreach (var c in ignored)
            if (c != null && c.gameObject.layer != IgnoreRaycastLayer) { saved.Add((c.gameObject, c.gameObject.layer)); c.gameObject.layer = IgnoreRaycastLayer; }
        try
        {
            hasHit = Physics.Raycast(origin, direction, out RaycastHit hit, length, layermask.value & ~(1 << IgnoreRaycastLayer), QueryTriggerInteraction.Ignore);
            hitCollider = hasHit ? hit.collider : null;
            hitPoint = hasHit ? hit.point : Vector3.zero;
            hitDistance = hasHit ? Vector3.Distance(origin, hit.point) : 0f;
        }
        finally
        {
            for (int i = saved.Count - 1; i >= 0; i--) saved[i].go.layer = saved[i].layer;
        }
    }
}
