/*
 * Shows the button-prompt icon that matches the player's current input and publishes the choice to
 * PlayerGlobalData. It first polls until the player's CharacterActionsSet exists, then subscribes
 * to its input-type change event, while OnEnable and LateUpdate keep re-checking. Device styles
 * are mapped to a ControlsType, which a settings value can override for controllers. The icon for
 * that type is enabled and the others disabled, and the global prompts are refreshed only when the
 * active type changes.
 */
using System.Collections;
using UnityEngine;
using InControl;

/// <summary>
/// These values are also stored in PlayerGlobalData.ActiveDevice, and the other value enables no
/// icon.
/// </summary>
public enum ControlsType
{
    keyboard,
    xbox,
    ps,
    nswitch,
    other
}

public class UI_ButtonPromptSwap : MonoBehaviour
{
    public GameObject xboxIcon;
    public GameObject keyboardIcon;
    public GameObject playstationIcon;
    public GameObject nswitchIcon;
    CharacterActionsSet playerinputs;
    public bool init;
    /// <summary>
    /// Holds the normalized style written by GetcontrolTypesFromDevice, which RefreshPrompts
    /// compares to decide whether to reapply controller prompts.
    /// </summary>
    InputDeviceStyle _lastDeviceStyle;
    /// <summary>
    /// When this is set, Awake leaves the icons' initial active states untouched.
    /// </summary>
    public bool manager =false;
    void Awake()
    {

        if (manager)
            return;
        xboxIcon.SetActive(false);
        keyboardIcon.SetActive(false);
        nswitchIcon.SetActive(false);
        playstationIcon.SetActive(false);
    }
    public IEnumerator Start()
    {

        // Three end-of-frame waits delay the first poll. The loop then checks once per frame until
        // PlayerGlobalData and its player inputs exist, and subscribes once they do.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        while(playerinputs == null)
        {
            if (PlayerGlobalData.Instance != null)
                if (PlayerGlobalData.Instance.PLAYER.PlayerInputs != null)
                {
                    playerinputs = PlayerGlobalData.Instance.PLAYER.PlayerInputs;
                    playerinputs.OnLastInputTypeChanged += Playerinputs_OnLastInputTypeChanged;
                }
            yield return new WaitForEndOfFrame();
        }

        // The first prompts come from the device style alone, without the keyboard check that
        // RefreshPrompts applies.
        ApplyPrompts(GetcontrolTypesFromDevice(playerinputs.LastDeviceStyle));
    }

    public  IEnumerator initWait()
    {
        // Polls the same way as Start but without the initial delay, and ends with a full
        // RefreshPrompts.
        while (playerinputs == null)
        {


            if (PlayerGlobalData.Instance != null)
            if (PlayerGlobalData.Instance.PLAYER.PlayerInputs != null)
            {
                playerinputs = PlayerGlobalData.Instance.PLAYER.PlayerInputs;
                playerinputs.OnLastInputTypeChanged += Playerinputs_OnLastInputTypeChanged;
            }
            yield return new WaitForEndOfFrame();
        }

        RefreshPrompts();
    }

    public void ForceRefreshDevice()
    {
        var InputDevice = InputManager.ActiveDevice;
        var deviceStyle = InputDevice.DeviceStyle;

        // ActiveDevice changes only when the keyboard isn't in use, and a style outside the Xbox,
        // PlayStation and Switch checks falls through to xbox.
        if (!PlayerGlobalData.Instance.UsingKeyboard)
        {
            if (deviceStyle == InputDeviceStyle.Xbox360 || deviceStyle == InputDeviceStyle.XboxOne || deviceStyle == InputDeviceStyle.XboxSeriesX)
            {
                PlayerGlobalData.Instance.ActiveDevice = ControlsType.xbox;
                return;
            }
            else if (deviceStyle == InputDeviceStyle.PlayStation2 || deviceStyle == InputDeviceStyle.PlayStation3 || deviceStyle == InputDeviceStyle.PlayStation4 || deviceStyle == InputDeviceStyle.PlayStation5)
            {
                PlayerGlobalData.Instance.ActiveDevice = ControlsType.ps;
                return;
            }
            else if (deviceStyle == InputDeviceStyle.NintendoSwitchJoyCon || deviceStyle == InputDeviceStyle.NintendoSwitchPro)
            {
                PlayerGlobalData.Instance.ActiveDevice = ControlsType.nswitch;
                return;
            }
            PlayerGlobalData.Instance.ActiveDevice = ControlsType.xbox;
        }
    }
    public void RefreshPrompts()
    {
        if (playerinputs != null)
        {
            // Key, mouse or no binding source yet all count as keyboard.
            if (playerinputs.LastInputType == BindingSourceType.KeyBindingSource || playerinputs.LastInputType == BindingSourceType.MouseBindingSource || playerinputs.LastInputType == BindingSourceType.None)
            {
                ApplyPrompts(ControlsType.keyboard);
            }
            else
            {
                // Controller prompts are reapplied only when the raw style differs from the
                // normalized _lastDeviceStyle. An XboxOne pad matches after the first apply and is
                // skipped, while an Xbox360 pad is stored as XboxOne and so is reapplied on each
                // call.
                if (playerinputs.LastDeviceStyle != _lastDeviceStyle)
                {
                    ApplyPrompts(GetcontrolTypesFromDevice(playerinputs.LastDeviceStyle));
                }
            }
        }
        else
        {
            ApplyPrompts(ControlsType.keyboard);
        }
    }

    void OnEnable()
    {
        if (playerinputs == null)
        {
            StartCoroutine(initWait());
        }
        else
        {
            RefreshPrompts();
        }
    }

    public void LateUpdate()
    {
        if (playerinputs == null)
        {
            StartCoroutine(initWait());
        }
        else
        {
            RefreshPrompts();
        }
    }

    private void Playerinputs_OnLastInputTypeChanged(BindingSourceType obj)
    {
        // Unlike RefreshPrompts, this handler sends a None input type through the device mapping
        // instead of treating it as keyboard.
        if (playerinputs.LastInputType == BindingSourceType.KeyBindingSource || playerinputs.LastInputType == BindingSourceType.MouseBindingSource)
        {
            ApplyPrompts(ControlsType.keyboard);
        }  
        else
        {
            ApplyPrompts(GetcontrolTypesFromDevice(playerinputs.LastDeviceStyle));
        }
        // Resets InControl's input state after each input-type switch.
        InputManager.ClearInputState();
    }

    public ControlsType GetcontrolTypesFromDevice(InputDeviceStyle currentDeviceStyle)
    {
        if (currentDeviceStyle == InputDeviceStyle.XboxOne || currentDeviceStyle == InputDeviceStyle.Xbox360 || currentDeviceStyle == InputDeviceStyle.XboxSeriesX)
        {
            // Each family is stored as one representative style. A style not listed, such as
            // NintendoSwitchPro, maps to other and stores XboxOne.
            _lastDeviceStyle = InputDeviceStyle.XboxOne;
            return ControlsType.xbox;
        }
        else if (currentDeviceStyle == InputDeviceStyle.PlayStation3 || currentDeviceStyle == InputDeviceStyle.PlayStation4 || currentDeviceStyle == InputDeviceStyle.PlayStation5)
        {
            _lastDeviceStyle = InputDeviceStyle.PlayStation4;
            return ControlsType.ps;
        }
        else if (currentDeviceStyle == InputDeviceStyle.NintendoSwitchJoyCon)
        {
            _lastDeviceStyle = InputDeviceStyle.NintendoSwitchJoyCon;
            return ControlsType.nswitch;
        }
        _lastDeviceStyle = InputDeviceStyle.XboxOne;
        return ControlsType.other;
    }

    public void ApplyPrompts(ControlsType controlsType)
    {
        // A nonzero overrideControllerStyle replaces any non-keyboard type, with 1 giving xbox, 2
        // ps and 3 nswitch; any other value keeps the detected type.
        if(PlayerGlobalData.Instance.SETTINGS.overrideControllerStyle != 0)
        {
            if (controlsType != ControlsType.keyboard)
            {
                if(PlayerGlobalData.Instance.SETTINGS.overrideControllerStyle == 1)
                {
                    controlsType = ControlsType.xbox;
                }if (PlayerGlobalData.Instance.SETTINGS.overrideControllerStyle == 2)
                {
                    controlsType = ControlsType.ps;

                }if (PlayerGlobalData.Instance.SETTINGS.overrideControllerStyle == 3)
                {
                    controlsType = ControlsType.nswitch;

                }
            }
        }

        if (xboxIcon != null)
            xboxIcon.gameObject.SetActive(controlsType == ControlsType.xbox);

        if (keyboardIcon != null)
            keyboardIcon.gameObject.SetActive(controlsType == ControlsType.keyboard);

        if (playstationIcon != null)
            playstationIcon.gameObject.SetActive(controlsType == ControlsType.ps);

        if (nswitchIcon != null)
            nswitchIcon.gameObject.SetActive(controlsType == ControlsType.nswitch);

        // ControllerInputs is true for any non-keyboard type and is read by the slider options.
        // UsingKeyboard is true only for key bindings, not for the mouse.
        PlayerGlobalData.Instance.ControllerInputs = controlsType != ControlsType.keyboard;
        PlayerGlobalData.Instance.UsingKeyboard = playerinputs.LastInputType == BindingSourceType.KeyBindingSource;

        // The old ActiveDevice is compared before it is overwritten, so the global prompt refresh
        // runs only on a real change.
        var x = PlayerGlobalData.Instance.ActiveDevice != controlsType;
        PlayerGlobalData.Instance.ActiveDevice = controlsType;


        if (x)
            PlayerGlobalData.Instance.PROMPTS.RefreshPrompts();
    }

}
