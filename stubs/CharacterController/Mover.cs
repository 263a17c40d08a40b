// Stand-in for the character controller's Mover (global namespace): working replacement. Finds the ground with its
// Sensor's ray down from mid-body, moves the body (Rigidbody.velocity if it has one, else the transform) and keeps
// its feet (transform.position) on that ground while grounded; walls stop it.
using System.Collections.Generic;
using UnityEngine;

public class Mover : MonoBehaviour
{
    // Step height as a fraction of colliderHeight: ground this far below the feet (or above them) still counts.
    [Range(0f, 1f)] public float stepHeight = 0.25f;
    // Body height; taken from a CapsuleCollider on this object when there is one.
    public float colliderHeight = 1f;
    public Sensor sensor = new Sensor();

    bool isGrounded;
    float lastVerticalSpeed;
    internal bool snapToGround = true;

    public void CheckForGround()
    {
        var capsule = GetComponent<CapsuleCollider>();
        if (capsule != null && capsule.height > 0f) colliderHeight = capsule.height * transform.lossyScale.y;
        if (sensor == null) sensor = new Sensor();
        Vector3 up = transform.up;
        float half = colliderHeight * 0.5f, step = colliderHeight * stepHeight;
        // Grounded bodies hold to ground within a step below; airborne ones land on ground they would pass this step.
        float reach = isGrounded ? step : Mathf.Max(colliderHeight * 0.02f, -lastVerticalSpeed * Time.fixedDeltaTime);
        sensor.Cast(transform.position + up * half, -up, half + Mathf.Max(reach, step), GetComponentsInChildren<Collider>(true));
        isGrounded = sensor.HasDetectedHit() && sensor.GetDistance() <= half + reach;
    }

    public bool IsGrounded() => isGrounded;
    public Vector3 GetGroundPoint() => sensor != null && sensor.HasDetectedHit() ? sensor.GetPosition() : transform.position;

    public void SetVelocity(Vector3 velocity)
    {
        Vector3 up = transform.up;
        velocity = Slide(velocity, up);
        lastVerticalSpeed = Vector3.Dot(velocity, up);
        Vector3 correction = isGrounded && snapToGround ? up * (colliderHeight * 0.5f - sensor.GetDistance()) : Vector3.zero;
        var rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            // The controller applies gravity itself.
            rb.useGravity = false;
            if (!rb.isKinematic) rb.velocity = velocity + correction / Time.fixedDeltaTime;
        }
        else transform.position += velocity * Time.fixedDeltaTime + correction;
    }

    // Solid colliders on layers the body's layer collides with stop its motion across the up axis (it slides along
    // them). As the real Mover's collider floats a step above the feet, lower steps pass under it to the sensor.
    Vector3 Slide(Vector3 velocity, Vector3 up)
    {
        var capsule = GetComponent<CapsuleCollider>();
        float dt = Time.fixedDeltaTime, skin = 0.001f, step = colliderHeight * stepHeight;
        Vector3 across = velocity - up * Vector3.Dot(velocity, up);
        if (capsule == null || !capsule.enabled || dt <= 0f || across.sqrMagnitude < 1e-12f) return velocity;
        int mask = 0;
        for (int l = 0; l < 32; l++) if (l != 2 && !Physics.GetIgnoreLayerCollision(gameObject.layer, l)) mask |= 1 << l;
        Bounds b = capsule.bounds;
        Vector3 extents = b.extents - up * (step * 0.5f), center = b.center + up * (step * 0.5f);
        var saved = new List<(GameObject go, int layer)>();
        foreach (var c in GetComponentsInChildren<Collider>(true)) { saved.Add((c.gameObject, c.gameObject.layer)); c.gameObject.layer = 2; }
        try
        {
            for (int i = 0; i < 3; i++)
            {
                float speed = across.magnitude;
                if (speed < 1e-6f) break;
                var hits = Physics.Cast(center, across / speed, 0f, extents, speed * dt + skin, mask, QueryTriggerInteraction.Ignore);
                if (hits.Count == 0) break;
                Vector3 n = hits[0].normal - up * Vector3.Dot(hits[0].normal, up);
                float into = -Vector3.Dot(across, n), allowed = Mathf.Max(0f, hits[0].distance - skin) / dt;
                if (into <= 0f) break;
                across += n * (into - Mathf.Min(into, allowed));
            }
        }
        finally
        {
            for (int i = saved.Count - 1; i >= 0; i--) saved[i].go.layer = saved[i].layer;
        }
        return across + up * Vector3.Dot(velocity, up);
    }
}
