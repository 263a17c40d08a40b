// Stand-in for the character controller's Mover (global namespace): working replacement. Finds the ground with its
// Sensor's ray down from mid-body, moves the body (Rigidbody.velocity if it has one, else the transform) and keeps
// its feet (transform.position) on that ground while grounded.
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
}
