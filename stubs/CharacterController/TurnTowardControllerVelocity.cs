// Stand-in for the character controller's TurnTowardControllerVelocity (global namespace, the game's modified copy):
// working replacement. Each LateUpdate turns this transform about its parent's up axis toward the controller's
// horizontal velocity at turnSpeed degrees per second; ForceRotation sets the heading at once.
using UnityEngine;

public class TurnTowardControllerVelocity : MonoBehaviour
{
    public BasicWalkerController controller;
    public float turnSpeed = 500f;
    public float currentYRotation;
    public Vector3 _velocity;
    float appliedYRotation = float.NaN;

    void Awake()
    {
        if (controller == null) controller = GetComponentInParent<BasicWalkerController>();
    }

    void OnEnable() => currentYRotation = appliedYRotation = transform.localEulerAngles.y;

    void LateUpdate()
    {
        Vector3 up = transform.parent != null ? transform.parent.up : Vector3.up;
        if (controller != null) _velocity = VectorMath.RemoveDotVector(controller.GetVelocity(), up);
        bool written = currentYRotation != appliedYRotation;
        bool moving = _velocity.sqrMagnitude > 1e-6f;
        // Standing still with no new heading written: the transform is left to others (tweens, ForceRotation).
        if (!written && !moving) return;
        if (!written) currentYRotation = transform.localEulerAngles.y;
        if (moving)
        {
            float angle = VectorMath.GetAngle(transform.forward, _velocity.normalized, up);
            currentYRotation += Mathf.Sign(angle) * Mathf.Min(Mathf.Abs(angle), turnSpeed * Time.deltaTime);
        }
        currentYRotation = Mathf.Repeat(currentYRotation, 360f);
        appliedYRotation = currentYRotation;
        transform.localRotation = Quaternion.Euler(0f, currentYRotation, 0f);
    }

    public void ForceRotation(Vector3 direction)
    {
        Vector3 up = transform.parent != null ? transform.parent.up : Vector3.up;
        direction = VectorMath.RemoveDotVector(direction, up);
        if (direction.sqrMagnitude < 1e-8f) return;
        ForceRotation(Quaternion.LookRotation(direction.normalized, up));
    }

    public void ForceRotation(Quaternion rotation)
    {
        transform.rotation = rotation;
        currentYRotation = appliedYRotation = transform.localEulerAngles.y;
        transform.localRotation = Quaternion.Euler(0f, currentYRotation, 0f);
    }
}
