/*
 * Aims a Cinemachine virtual camera at the player and lets stick or mouse input nudge its framing
 * offset. Show and Hide re-apply the targets and then turn the camera's GameObject on or off.
 * OverrideCameraAim handles each axis on its own. Input above 0.1 pushes the offset within ±maxX
 * or ±maxY. Idle axes drift back to zero, either at once or after _resetAfter seconds without
 * input.
 */
using Cinemachine;
using UnityEngine;

public class AutoAssignCameraPlayerTarget : MonoBehaviour
{
    public bool Follow = true, LookAt = true;
    public CinemachineVirtualCamera CM_camera;



    public bool canControlAim;
    public float maxX = 0.2f;
    public float maxY = 0.2f;
    public float aimSpeed = 0.5f;
    public float returnSpeed = 3f;

    /// <summary>
    /// Seconds of idle input, in non-controller mode, before the offset starts drifting back.
    /// </summary>
    float _resetAfter = 2f;
    /// <summary>
    /// A single timer used by both axes.
    /// </summary>
    float _currentOffsetTime = 0;


    public CinemachineCameraOffset offset;

    public void Show()
    {
        if (Follow)
        {
            CM_camera.Follow = PlayerGlobalData.Instance.PLAYER.transform;
        }
        if (LookAt)
        {
            CM_camera.LookAt = PlayerGlobalData.Instance.PLAYER.transform;
        }
        CM_camera.gameObject.SetActive(true);

    }
    public void Hide()
    {
        if (Follow)
        {
            CM_camera.Follow = PlayerGlobalData.Instance.PLAYER.transform;
        }
        if (LookAt)
        {
            CM_camera.LookAt = PlayerGlobalData.Instance.PLAYER.transform;
        }
        CM_camera.gameObject.SetActive(false);

    }


    void OnValidate()
    {
        if (CM_camera == null)
        {
            CM_camera = GetComponent<CinemachineVirtualCamera>();
        }
    }

    void Start()
    {

        if (Follow == false && LookAt == false)
        {
            Debug.LogWarning("cinemachine target not assigned");
        }



        if (Follow)
        {
            CM_camera.Follow = PlayerGlobalData.Instance.PLAYER.transform;
        }
        if (LookAt)
        {
            CM_camera.LookAt = PlayerGlobalData.Instance.PLAYER.transform;
        }


    }


    /// <summary>
    /// Does nothing unless an offset component is assigned and canControlAim is set.
    /// </summary>
    public void OverrideCameraAim(float X, float Y)
    {
        if (offset == null)
        {
            return;
        }

        if (canControlAim)
        {
            if (Mathf.Abs(X) <= 0.1f)
            {
                if (PlayerGlobalData.Instance.ControllerInputs == false)
                {
                    // When both axes are idle, this line and the Y branch each add deltaTime, so
                    // the two-second threshold is reached after about one second.
                    _currentOffsetTime += Time.deltaTime;
                    if (_currentOffsetTime >= _resetAfter)
                    {
                        offset.m_Offset.x = Mathf.Lerp(offset.m_Offset.x, 0, Time.deltaTime * returnSpeed);
                    }
                }
                else
                {
                    // With controller input, the offset eases back as soon as the stick is idle.
                    // With returnSpeed 3 and deltaTime 0.02, each call removes 6% of what is left.
                    offset.m_Offset.x = Mathf.Lerp(offset.m_Offset.x, 0, Time.deltaTime * returnSpeed);

                }
            }
            else
            {
                float xr = offset.m_Offset.x;
                // With aimSpeed 0.5, X = 1 and deltaTime 0.02, this adds 0.01 per call. The clamp
                // stops it at 0.2 after 20 calls.
                xr += X * aimSpeed * Time.deltaTime;
                xr = Mathf.Clamp(xr, -maxX, maxX);
                offset.m_Offset.x = xr;
                // Any active input on either axis restarts the idle countdown.
                _currentOffsetTime = 0;
            }

            if (Mathf.Abs(Y) <= 0.1f)
            {
                if (PlayerGlobalData.Instance.ControllerInputs == false)
                {
                    _currentOffsetTime += Time.deltaTime;
                    if (_currentOffsetTime >= _resetAfter)
                    {
                        offset.m_Offset.y = Mathf.Lerp(offset.m_Offset.y, 0, Time.deltaTime * returnSpeed);
                    }
                }
                else
                {
                    offset.m_Offset.y = Mathf.Lerp(offset.m_Offset.y, 0, Time.deltaTime * returnSpeed);
                }
            }
            else
            {
                float yr = offset.m_Offset.y;
                yr += Y * aimSpeed * Time.deltaTime;
                yr = Mathf.Clamp(yr, -maxY, maxY);
                offset.m_Offset.y = yr;
                _currentOffsetTime = 0;
            }


        }
    }
}
