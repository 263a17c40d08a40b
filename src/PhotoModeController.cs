using UnityEngine;

/// <summary>
/// Photo mode screen. While shown it reads its own PhotoModeActionSet and moves the photo camera
/// around a focus point in front of it: pan slides the focus (at most maxPanDistance from where it
/// started), orbit turns the camera around it and zoom moves the camera closer or further. The
/// game is paused meanwhile, so everything runs on unscaled time.
/// </summary>
public class PhotoModeController : MonoBehaviour
{
    public Camera photoCamera;
    public CanvasGroup interfaceGroup;

    public float panSpeed = 2f;
    public float maxPanDistance = 3f;
    public float orbitSpeed = 90f;
    public float minPitch = -30f;
    public float maxPitch = 80f;
    public float zoomSpeed = 3f;
    public float minDistance = 0.5f;
    public float maxDistance = 8f;

    private PhotoModeActionSet _inputs;
    private Vector3 _startFocus;
    private float _startYaw, _startPitch, _startDistance;
    private Vector3 _focus;
    private float _yaw, _pitch, _distance;

    /// <summary>
    /// The photo camera starts where the game camera is, looking the same way; its focus lies
    /// ahead of it at the player's distance, so orbiting turns around the player's surroundings.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        _inputs = new PhotoModeActionSet();

        Transform from = Camera.main != null ? Camera.main.transform : photoCamera.transform;
        Vector3 angles = from.rotation.eulerAngles;
        _startYaw = angles.y;
        _startPitch = Mathf.Clamp(angles.x > 180f ? angles.x - 360f : angles.x, minPitch, maxPitch);
        _startDistance = Mathf.Clamp(Vector3.Distance(from.position, PlayerGlobalData.Instance.PLAYER.transform.position), minDistance, maxDistance);
        _startFocus = from.position + from.forward * _startDistance;

        photoCamera.gameObject.SetActive(true);
        interfaceGroup.alpha = 1f;
        ResetCam();
    }

    public void Hide()
    {
        if (_inputs != null)
        {
            _inputs.Destroy();
            _inputs = null;
        }
        photoCamera.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    public void ResetCam()
    {
        _focus = _startFocus;
        _yaw = _startYaw;
        _pitch = _startPitch;
        _distance = _startDistance;
        PlaceCamera();
    }

    /// <summary>
    /// Hides or shows the photo mode interface, for a clean shot.
    /// </summary>
    public void ToggleInterface()
    {
        interfaceGroup.alpha = interfaceGroup.alpha > 0f ? 0f : 1f;
    }

    private void Update()
    {
        if (_inputs == null) { return; }

        if (_inputs.ResetCam.WasPressed) { ResetCam(); }
        if (_inputs.ToggleInterface.WasPressed) { ToggleInterface(); }

        float dt = Time.unscaledDeltaTime;

        Vector2 orbit = _inputs.Orbit.Value;
        _yaw += orbit.x * orbitSpeed * dt;
        _pitch = Mathf.Clamp(_pitch - orbit.y * orbitSpeed * dt, minPitch, maxPitch);

        float zoom = _inputs.ZoomIn.Value - _inputs.ZoomOut.Value;
        _distance = Mathf.Clamp(_distance - zoom * zoomSpeed * dt, minDistance, maxDistance);

        // Pan follows the camera's own right and up, so the stick moves the view the way it points.
        Quaternion rotation = Quaternion.Euler(_pitch, _yaw, 0f);
        Vector2 pan = _inputs.Pan.Value;
        Vector3 focus = _focus + (rotation * Vector3.right * pan.x + rotation * Vector3.up * pan.y) * (panSpeed * dt);
        _focus = _startFocus + Vector3.ClampMagnitude(focus - _startFocus, maxPanDistance);

        PlaceCamera();
    }

    private void PlaceCamera()
    {
        Quaternion rotation = Quaternion.Euler(_pitch, _yaw, 0f);
        photoCamera.transform.rotation = rotation;
        photoCamera.transform.position = _focus - rotation * Vector3.forward * _distance;
    }
}
