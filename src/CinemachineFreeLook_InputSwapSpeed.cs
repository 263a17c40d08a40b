/*
 * Sets the maximum axis speeds of the FreeLook camera on the same object from the player's speed
 * settings and the active input device. Start waits two seconds before it reads the camera and
 * global data, applies the speeds and subscribes to the settings view's change event. After that,
 * LateUpdate reapplies the speeds when a setting value or the device changes.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using Sirenix.OdinInspector;
using UnityEngine;

public class CinemachineFreeLook_InputSwapSpeed : MonoBehaviour
{
    // target continuous property object
    private CinemachineFreeLook targetCam;

    private PlayerGlobalData _playerGlobalData;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(2);
        
        // obtain freelook targetCam from same component
        targetCam = GetComponent<CinemachineFreeLook>();

        _playerGlobalData = FindObjectOfType<PlayerGlobalData>();
        
        ForceRefreshMultiplier();
        
        _playerGlobalData.UIMANAGER.pauseView.settingsView.OnCameraSpeedChanged += ForceRefreshMultiplier;
    }
    
    private void OnDestroy()
    {
    }

    /// <summary>
    /// Base speeds for each device, multiplied by the user setting clamped to 1 to 100.
    /// </summary>
    [BoxGroup("baseSpeed")]
    private float baseSpeedMouse = 0.05f;
    
    [BoxGroup("baseSpeed")]
    private float baseSpeedController = 3f;

    [BoxGroup("mult")]
    private float mouseMult = 1.5f;
    
    [BoxGroup("mult")]
    private float controllerMult = 1.5f;

    [BoxGroup("yMult")]
    private float YMultiplierMouse = 0.033f;
    
    [BoxGroup("yMult")]
    private float YMultiplierController = 0.02f;

    private float _currentMultiplier = 1;

    [SerializeField]
    private bool lastMouseMode;
    
    private int lastMouseSetting = 70;
    private int lastControllerSetting = 70;

    public void ForceRefreshMultiplier()
    {
        ApplySpeed();
    }

    public void ApplySpeed()
    {
        // Example with mouse input at setting 70: 0.05 × 70 = 3.5, then × 1.5 = 5.25 for X, and Y
        // = 0.033 × 5.25 ≈ 0.17. With a controller at 70, X is 3 × 70 × 1.5 = 315 and Y is 0.02 ×
        // 315 = 6.3.
        lastMouseSetting = Mathf.Clamp(_playerGlobalData.cameraSpeedMouse, 1, 100);
        lastControllerSetting = Mathf.Clamp(_playerGlobalData.cameraSpeedController, 1, 100);
        
        // check current input albeit controller or mouse
        lastMouseMode = !PlayerGlobalData.Instance.ControllerInputs;
        
        float divider = lastMouseMode
            ? baseSpeedMouse * lastMouseSetting
            : baseSpeedController * lastControllerSetting;
        
        // SET INPUT POWER DYNAMIC ACROSS INPUTS AND SETTINGS
        // constants give the bias
        // settings give the userSettable side-modifier

        _currentMultiplier = lastMouseMode ? mouseMult : controllerMult;
        
        float YMultiplier = lastMouseMode ? YMultiplierMouse : YMultiplierController;

        float XSpeed = divider * _currentMultiplier;
        float YSpeed = YMultiplier * XSpeed;
        
        // apply calculated speeds to x
        this.targetCam.m_XAxis.m_MaxSpeed = XSpeed;
        this.targetCam.m_YAxis.m_MaxSpeed = YSpeed;
    }

    public void LateUpdate()
    {
        // This stays null until Start finishes its two-second wait, so nothing is applied before
        // targetCam has been fetched.
        if (_playerGlobalData == null)
        {
            return;
        }

        bool newMouseMode = !PlayerGlobalData.Instance.ControllerInputs;
        
        // The comparison uses the clamped values stored by ApplySpeed against the raw settings, so
        // any change to either device's setting triggers a recompute.
        if ((lastMouseSetting != _playerGlobalData.cameraSpeedMouse && lastMouseMode == newMouseMode) ||
            (lastControllerSetting != _playerGlobalData.cameraSpeedController && lastMouseMode == newMouseMode))
        {
            ApplySpeed();
        }
        
        // check used device mode modified
        if (lastMouseMode != newMouseMode)
        {
            ApplySpeed();
        }
        
        // The device mode is stored again here so the next frame compares against it whether or
        // not ApplySpeed ran.
        lastMouseMode = newMouseMode;
        
    }
}
