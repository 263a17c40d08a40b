/*
 * Tilts the transform so that its up axis follows the ground under a MousePlayerController, or
 * returns it to world up. Each call to AdjustToGroundNormal smooths the incoming ground normal
 * over time, builds a target rotation that keeps the given forward direction flattened onto that
 * surface, and then eases toward it. Start must run first, because it caches the transform.
 */
using UnityEngine;

public class FollowGroundNormal : MonoBehaviour
{
    public bool FollowSlope = true; // SmoothLerp to the normal of the slope you are on or the global up vector (for things like a copter)
    public float SmoothTime = 0.5f;
    public float SmoothTimeRoof = 10f;

    /// <summary>
    /// Rate at which the stored normal chases the ground normal. It is multiplied by deltaTime, and
    /// Vector3.Lerp clamps the result to 1.
    /// </summary>
    public float SmoothNormalDetection = 10f;

    public MousePlayerController controller;
    Transform tr;
    Vector3 targetNormal;
    /// <summary>
    /// Starts as the zero vector. The first smoothing step lerps from zero toward the target and
    /// normalizes, so it lands exactly on the target direction.
    /// </summary>
    Vector3 newNormal;
    Quaternion targetRotation;

    public float minAngle = 0.002f;
    public float angle;

    void Start()
    {
        tr = transform;
    }
    public void AdjustToGroundNormal(Vector3 currentGroundNormal, Quaternion currentRotation, Vector3 currentforward)
    {
        // determine if we need to adjust for ground normal
        bool validPlayerState = controller.currentPlayerState != MousePlayerController.PlayerState.hanging;
        // Slope following applies only while grounded, outside the auto-climb and quick-jump
        // animations, outside the hanging state, and with FollowSlope on. Climbing is excluded in
        // the check below.
        bool validController = controller.IsGrounded() && !controller.isInAutoClimbAnim && !controller.isInQuickJumpAnim && FollowSlope && validPlayerState;
        if (validController && !controller.isClimbing)
        {
            targetNormal = currentGroundNormal;
            newNormal = Vector3.Lerp(newNormal, targetNormal, Time.deltaTime * SmoothNormalDetection).normalized;

            angle = Vector3.Angle(newNormal, tr.up);
            // Below minAngle degrees the rotation is left untouched, which also skips the
            // roof-specific easing.
            if (angle < minAngle)
                return;

            // Forward is projected onto the surface plane so the character keeps its heading while
            // its up axis matches the smoothed normal.
            targetRotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(currentforward, newNormal), newNormal);
        }
        else
        {
            angle = Vector3.Angle(Vector3.up, tr.up);
            if (angle < minAngle)
                return;

            targetRotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(currentforward, Vector3.up), Vector3.up);
        }
        if (controller.CurrentGroundTag == "roofCol")
        {
            // The roof uses a much faster rate. At 60 fps, 10 * deltaTime is about 0.17 per frame,
            // while the default 0.5 is about 0.008. Lerp starts from the rotation passed in, not
            // from the current transform rotation.
            tr.rotation = Quaternion.Lerp(currentRotation, targetRotation, SmoothTimeRoof * Time.deltaTime);
        }

        else
            tr.rotation = Quaternion.Lerp(currentRotation, targetRotation, SmoothTime * Time.deltaTime);

    }
}
