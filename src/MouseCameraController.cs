/*
 * Caches camera directions each frame: Update recomputes a flattened, normalized forward and the
 * camera's up vector from cam. The X and Y angles are seeded from tr's local rotation in Awake and
 * are otherwise only stored and returned, never applied to the camera.
 */
using UnityEngine;

public class MouseCameraController : MonoBehaviour
{
    //The angles of rotation instead of using Quaternions, prevent drifting problems
    private float currentXAngle;
    private float currentYAngle;

    protected Vector3 lastPosition;
    private Vector3 facingDirection;
    private Vector3 upwardsDirection;
    public Transform tr;
    public Camera cam;

    void Awake()
    {
        lastPosition = tr.position;
        currentXAngle = tr.localRotation.eulerAngles.x;
        currentYAngle = tr.localRotation.eulerAngles.y;
    }

    void Update()
    {
        UpdateRotation();
    }

    protected void UpdateRotation()
    {
        facingDirection = cam.transform.forward;
        // Zeroing y keeps the direction horizontal, e.g. forward (0, 0.6, 0.8) becomes (0, 0,
        // 0.8), then (0, 0, 1) after normalizing; a camera facing straight down yields zero, which
        // stays zero.
        facingDirection.y = 0;
        facingDirection = facingDirection.normalized;
        upwardsDirection = cam.transform.up;
    }

    public void SetRotationAngles(float _xAngle, float _yAngle)
    {
        currentXAngle = _xAngle;
        currentYAngle = _yAngle;
        UpdateRotation();
    }

    public float GetCurrentXAngle()
    {
        return currentXAngle;
    }

    public float GetCurrentYAngle()
    {
        return currentYAngle;
    }

    public Vector3 GetFacingDirection()
    {
        return facingDirection;
    }

    public Vector3 GetAimingDirection()
    {
        return cam.transform.forward;
    }
    public Vector3 GetStrafeDirection()
    {
        return cam.transform.right;
    }
    public Vector3 GetUpDirection()
    {
        return upwardsDirection;
    }
}
