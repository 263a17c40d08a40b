/*
 * Runs a settings menu and pushes each chosen value into the game's systems. Update reads menu
 * input, throttled by unscaled time, and does one of four things: moves the selection through the
 * current subview's options, forwards left, right or submit to the selected option, opens the
 * stuck popup, or goes back. Each On...Changed callback applies one option to a game subsystem,
 * the audio mixer, QualitySettings or Screen, and sets changedSettings; Hide saves only when that
 * flag is set. RestoreChanges loads saved data into the options and then calls
 * ApplyRestoredSettings, which clamps and applies everything. When isMainMenuSettings is true,
 * option values are mirrored to and from the pause menu's settings view.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using InControl;
using PathCreation.Examples;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PixelCrushers;
using PixelCrushers.DialogueSystem;

/// <summary>
/// Holds the option widgets, the subview navigation state and the handlers that option widgets and
/// popups call back into.
/// </summary>
public class UI_SettingViewManager : MonoBehaviour {
    /// <summary>
    /// Found through PlayerGlobalData in Show when it is unset, and supplies MenuInputs, the popup
    /// state and the pause view.
    /// </summary>
    public UI_Manager manager;
    private PlayerGlobalData _gamemanager;
    /// <summary>
    /// Reassigned from manager.MenuInputs on every Show, so any value set before that is replaced.
    /// </summary>
    public MenuActionsSet MenuInputs;
    /// <summary>
    /// Every entry is hidden in Show, before the top-level subview is shown.
    /// </summary>
    public UI_SettingsSubview[] subViews;
    public UI_SettingsSubview currentSubView;
    public UI_SettingsSubview topLevelSubView;
    public TMPro.TextMeshProUGUI tmp_viewTitle;
    public TMPro.TextMeshProUGUI tmp_description;
    public TMPro.TextMeshProUGUI tmp_save;
    /// <summary>
    /// Position of the selected option within currentSubView.options; it is reset to 0 whenever the
    /// subview changes.
    /// </summary>
    public int currentIndex;
    public RectTransform rect;

    public AudioMixer masterMixer;
    /// <summary>
    /// Its values list is rebuilt by InitResolutions, and its index points into FinalResolutions.
    /// </summary>
    public SettingMenuOption_EnumList screenResOptions;

    /// <summary>
    /// While it waits for a rebind, Update, SelectButtonMouse and SelectButton all return early, so
    /// navigation cannot take the key being bound.
    /// </summary>
    public RebindController rebindController;

    public UI_Popup popup;
    public TutorialPopUpManager alert;
    /// <summary>
    /// Last decibel value sent to the MasterSound mixer parameter, kept so other code can read it.
    /// </summary>
    public float currentMasterSoundVal = 0;

    /// <summary>
    /// Caches PlayerGlobalData.Instance on first access; while Instance is null the cache stays
    /// null and the lookup is repeated on every access.
    /// </summary>
    public PlayerGlobalData gameManager {
        get {
            if (_gamemanager == null) {
                _gamemanager = PlayerGlobalData.Instance;
                return PlayerGlobalData.Instance;
            } else {
                return _gamemanager;
            }
        }
    }

    //----------------------------


    [FoldoutGroup("Options")] public SettingMenuOption_EnumList opt_InvertY;
    [FoldoutGroup("Options")] public SettingMenuOption_EnumList opt_InvertX;
    [FoldoutGroup("Options")] public SettingMenuOption_EnumList opt_controlStyle;
    [FoldoutGroup("Options")] public SettingMenuOption_EnumList opt_Vibration;
    [FoldoutGroup("Options")] public SettingMenuOption_EnumList opt_HideClues;
    [FoldoutGroup("Options")] public SettingMenuOption_EnumList opt_AutoClimb;
    [FoldoutGroup("Options")] public SettingMenuOption_EnumList opt_ObjectiveMarker;
    [FoldoutGroup("Options")] public SettingMenuOption_EnumList opt_Colorblind;
    [FoldoutGroup("Options")] public SettingMenuOption_Slider opt_masterVol;
    [FoldoutGroup("Options")] public SettingMenuOption_Slider opt_soundsVol;
    [FoldoutGroup("Options")] public SettingMenuOption_Slider opt_musicVol;
    [FoldoutGroup("Options")] public SettingMenuOption_Slider opt_ambienceVol;
    [FoldoutGroup("Options")] public SettingMenuOption_EnumList opt_VSync;
    [FoldoutGroup("Options")] public SettingMenuOption_EnumList opt_Framerate;
    [FoldoutGroup("Options")] public SettingMenuOption_Slider opt_Brightness;
    [FoldoutGroup("Options")] public SettingMenuOption_EnumList opt_FullScreen;
    [FoldoutGroup("Options")] public SettingMenuOption_Slider opt_CameraSpeedMouse;
    [FoldoutGroup("Options")] public SettingMenuOption_Slider opt_CameraSpeedController;
    [FoldoutGroup("Options")] public SettingMenuOption_EnumList opt_aliasing;
    [FoldoutGroup("Options")] public SettingMenuOption_EnumList opt_quality;
    [FoldoutGroup("Options")] public SettingMenuOption_EnumList opt_language;


    /// <summary>
    /// Localization table for titles, descriptions, popup questions and the last-saved label;
    /// options may supply their own overrideTable instead.
    /// </summary>
    public TextTable tableSettings;

    /// <summary>
    /// Raised after each camera speed write, so listeners read gameManager.cameraSpeedMouse and
    /// cameraSpeedController after they are updated.
    /// </summary>
    public Action OnCameraSpeedChanged;
    /// <summary>
    /// Set by every change callback and cleared by Show; Hide saves the settings only when it is
    /// true.
    /// </summary>
    public bool changedSettings = false;
    /// <summary>
    /// Seconds of unscaled time since the last accepted input; Update acts once it reaches
    /// delayBetweenInputs.
    /// </summary>
    public float currentDelay;


    /// <summary>
    /// Applies the current option values to the game, for use after a restore. Each list index is
    /// clamped to [0, Count - 1] and each slider to [0, Max] first, so stale saved data cannot
    /// index past a list. For most toggles index 0 means off; vibration is the inverse, where index
    /// 0 means vibration on. Pause-menu mirroring happens first.
    /// </summary>
    public void ApplyRestoredSettings() {
        //Invert CamY===================================
        MainMenuSettingsToPause();
        int valueid = opt_InvertY.currentIndex; int maxIndex = opt_InvertY.values.Count - 1;
        valueid = Mathf.Clamp(valueid, 0, maxIndex);

        if (valueid == 0) { gameManager.INVERTCAMY = false; } else { gameManager.INVERTCAMY = true; }

        valueid = opt_InvertX.currentIndex; maxIndex = opt_InvertX.values.Count - 1;
        valueid = Mathf.Clamp(valueid, 0, maxIndex);

        if (valueid == 0) { gameManager.INVERTCAMX = false; } else { gameManager.INVERTCAMX = true; }

        valueid = opt_Vibration.currentIndex; maxIndex = opt_Vibration.values.Count - 1;
        valueid = Mathf.Clamp(valueid, 0, maxIndex);

        if (valueid == 0) { gameManager.VIBRATION.doVibration = true; } else { gameManager.VIBRATION.doVibration = false; }

        valueid = opt_controlStyle.currentIndex; maxIndex = opt_controlStyle.values.Count - 1;
        valueid = Mathf.Clamp(valueid, 0, maxIndex);
        // Takes the raw currentIndex, while the clamped valueid is not used for this option.
        overrideControllerStyle = opt_controlStyle.currentIndex;
        gameManager.PROMPTS.RefreshPrompts();

        valueid = opt_aliasing.currentIndex; maxIndex = opt_aliasing.values.Count - 1;
        valueid = Mathf.Clamp(valueid, 0, maxIndex);
        if (valueid == 0) { gameManager.QUALITY.SetAntialiasing(false); } else { gameManager.QUALITY.SetAntialiasing(true); }

        valueid = opt_quality.currentIndex; maxIndex = opt_quality.values.Count - 1;
        valueid = Mathf.Clamp(valueid, 0, maxIndex);
        gameManager.QUALITY.SetQuality(valueid);

        valueid = opt_HideClues.currentIndex; maxIndex = opt_HideClues.values.Count - 1;
        valueid = Mathf.Clamp(valueid, 0, maxIndex);
        if (valueid == 0) { gameManager.UIMANAGER.hideClueAnswers = false; } else { gameManager.UIMANAGER.hideClueAnswers = true; }

        valueid = opt_AutoClimb.currentIndex; maxIndex = opt_AutoClimb.values.Count - 1;
        valueid = Mathf.Clamp(valueid, 0, maxIndex);
        if (valueid == 0) { gameManager.PLAYER.AutoClimbMode = false; } else { gameManager.PLAYER.AutoClimbMode = true; }

        valueid = opt_ObjectiveMarker.currentIndex; maxIndex = opt_ObjectiveMarker.values.Count - 1;
        valueid = Mathf.Clamp(valueid, 0, maxIndex);
        if (valueid == 0) { gameManager.UIMANAGER.hideObjectiveMarker = false; } else { gameManager.UIMANAGER.hideObjectiveMarker = true; }

        valueid = opt_Colorblind.currentIndex; maxIndex = opt_Colorblind.values.Count - 1;
        valueid = Mathf.Clamp(valueid, 0, maxIndex);
        // The colorblind mode is a global shader float, 0 or 1, that every shader reading
        // _COLORBLIND picks up.
        if (valueid == 0) { Shader.SetGlobalFloat("_COLORBLIND", 0); } else { Shader.SetGlobalFloat("_COLORBLIND", 1); }

        //Camera Speed===================================
        int intvalue = 0; int max = 0;
        intvalue = opt_CameraSpeedMouse.currentvalue; max = opt_CameraSpeedMouse.Max;
        intvalue = Mathf.Clamp(intvalue, 0, max);
        gameManager.cameraSpeedMouse = intvalue;
        // The event is raised once per speed, so listeners run twice during a restore.
        OnCameraSpeedChanged?.Invoke();

        intvalue = opt_CameraSpeedController.currentvalue; max = opt_CameraSpeedController.Max;
        intvalue = Mathf.Clamp(intvalue, 0, max);
        gameManager.cameraSpeedController = intvalue;
        OnCameraSpeedChanged?.Invoke();


        intvalue = opt_masterVol.currentvalue; max = opt_masterVol.Max;
        intvalue = Mathf.Clamp(intvalue, 0, max);
        // A slider value of 0 or less becomes -100 dB. Any other value v is sampled on volumeCurve
        // at v/10, and the result is lerped from -80 to 0 dB. For example, v = 5 with a curve
        // value of 0.5 gives -40 dB. Mathf.Lerp clamps its factor, so curve outputs outside 0..1
        // stay within -80..0.
        float dbVolume = intvalue <= 0 ? -100 : Mathf.Lerp(-80, 0, volumeCurve.Evaluate(intvalue / 10f));
        masterMixer.SetFloat("MasterVolume", dbVolume);

        intvalue = opt_soundsVol.currentvalue; max = opt_soundsVol.Max;
        intvalue = Mathf.Clamp(intvalue, 0, max);
        dbVolume = intvalue <= 0 ? -100 : Mathf.Lerp(-80, 0, volumeCurve.Evaluate(intvalue / 10f));
        // Only the sound group's decibel value is kept in a field; the other groups are written to
        // the mixer alone.
        currentMasterSoundVal = dbVolume;
        masterMixer.SetFloat("MasterSound", dbVolume);

        intvalue = opt_musicVol.currentvalue; max = opt_musicVol.Max;
        intvalue = Mathf.Clamp(intvalue, 0, max);
        dbVolume = intvalue <= 0 ? -100 : Mathf.Lerp(-80, 0, volumeCurve.Evaluate(intvalue / 10f));
        masterMixer.SetFloat("MasterMusic", dbVolume);

        intvalue = opt_ambienceVol.currentvalue; max = opt_ambienceVol.Max;
        intvalue = Mathf.Clamp(intvalue, 0, max);
        dbVolume = intvalue <= 0 ? -100 : Mathf.Lerp(-80, 0, volumeCurve.Evaluate(intvalue / 10f));
        masterMixer.SetFloat("MasterAmbiance", dbVolume);


        valueid = opt_VSync.currentIndex;
        maxIndex = opt_VSync.values.Count - 1;
        valueid = Mathf.Clamp(valueid, 0, maxIndex);
        // Index 0 disables vSync and any other index syncs on every vertical blank.
        if (valueid == 0) { QualitySettings.vSyncCount = 0; } else { QualitySettings.vSyncCount = 1; }

        valueid = opt_Framerate.currentIndex;
        maxIndex = opt_Framerate.values.Count - 1;
        valueid = Mathf.Clamp(valueid, 0, maxIndex);
        // The index is mapped to 30, 60 or 90, and any later index to 120, the cap
        // OnFramerateChanged gives the same row on a live change.
        if (valueid == 0) {
            PlayerGlobalData.Instance.QUALITY.SetFramerate(30);
        } else if (valueid == 1) {
            PlayerGlobalData.Instance.QUALITY.SetFramerate(60);
        } else if (valueid == 2) {
            PlayerGlobalData.Instance.QUALITY.SetFramerate(90);
        } else {
            PlayerGlobalData.Instance.QUALITY.SetFramerate(120);
        }

        // Brightness is the only slider whose clamped value is written back to the option before
        // it is applied.
        intvalue = opt_Brightness.currentvalue; max = opt_Brightness.Max;
        intvalue = Mathf.Clamp(intvalue, 0, max);
        opt_Brightness.currentvalue = intvalue;
        gameManager.QUALITY.SetBrightness(intvalue);
    }

    /// <summary>
    /// Prepares the menu for opening. It clears the change flag, rebuilds the resolution list
    /// without moving the selection, pulls pause-menu values in when this is the main-menu copy,
    /// and then shows only the top-level subview with all its options initialised and deselected.
    /// </summary>
    public void Show() {
        changedSettings = false;

        currentIndex = 0;
        InitResolutions(false);

        if (manager == null) {
            manager = FindObjectOfType<PlayerGlobalData>().UIMANAGER;
        }

        if (isMainMenuSettings) {
            PauseMenuSettingsToMainMenu();
        }

        MenuInputs = manager.MenuInputs;

        for (int i = 0; i < subViews.Length; i++) {
            subViews[i].Hide();
        }

        currentSubView = topLevelSubView;
        for (int i = 0; i < currentSubView.options.Length; i++) {
            currentSubView.options[i].InitValues();
            currentSubView.options[i].OnDeselected();
        }

        // A negative delay makes Update wait 0.1 s beyond delayBetweenInputs before it accepts the
        // first input. It is set both before and after activation.
        currentDelay = -0.1f;
        gameObject.SetActive(true);
        currentDelay = -0.1f;

        topLevelSubView.Show();


        if (isMainMenuSettings) {
            tmp_save.gameObject.SetActive(false);
        } else {
            // The last-saved label appears only in the pause menu and only when the save time is
            // positive; the time is put into the localized format string.
            float time = gameManager.GetLastTimeSave();
            if (time > 0) {
                tmp_save.text = string.Format(tableSettings.GetField("menu.lastsaved").GetTextForLanguage(gameManager.LANGUAGE_ID), time.ToString());
                tmp_save.gameObject.SetActive(true);
            } else {
                tmp_save.gameObject.SetActive(false);
            }
        }

        // Starts with an empty description, because no option is selected until the first
        // SelectButton call.
        tmp_description.text = "";
    }

    /// <summary>
    /// Disables both the object and this component, so Update stops. Main-menu values are copied to
    /// the pause view before SaveSettings, so the save sees them.
    /// </summary>
    public void Hide() {
        gameObject.SetActive(false);
        enabled = false;
        if (changedSettings) {
            MainMenuSettingsToPause();
            PlayerGlobalData.Instance.SaveSettings();
        }
    }
    /// <summary>
    /// Submit is ignored while canInteract is false. Setting currentDelay to delayBetweenInputs
    /// lets the next Update accept input at once.
    /// </summary>
    public void GoToSubview(UI_SettingsSubview view) {
        canInteract = false;
        if (currentSubView != null) {
            currentSubView.Hide();
        }

        currentSubView = view;
        view.Show();
        currentIndex = 0;
        currentDelay = delayBetweenInputs;
        tmp_save.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides the given subview and returns to the top level. Cancel on the top-level subview itself
    /// also comes here, which hides and then re-shows it. The title and the last-saved label are
    /// refreshed because sub-subviews may have changed or hidden them.
    /// </summary>
    public void GoBack(UI_SettingsSubview close) {
        close.Hide();
        topLevelSubView.Show();
        currentSubView = topLevelSubView;

        currentSubView = topLevelSubView;
        tmp_viewTitle.text = GetLoc(tableSettings, topLevelSubView.ViewTitle);
        currentSubView.Show();
        currentIndex = 0;

        if (!isMainMenuSettings) {
            float time = gameManager.GetLastTimeSave();
            if (time > 0) {
                tmp_save.text = string.Format(tableSettings.GetField("menu.lastsaved").GetTextForLanguage(gameManager.LANGUAGE_ID), time.ToString());
                tmp_save.gameObject.SetActive(true);
            } else {
                tmp_save.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Handles at most one input per frame, in priority order, and each accepted input resets
    /// currentDelay to 0. Unscaled time is used, so the throttle still works when timeScale is 0
    /// during pause. Moves and submit use IsPressed and so repeat while held, every
    /// delayBetweenInputs; cancel and close use WasPressed and fire once per press.
    /// </summary>
    private void Update() {
        if (rebindController.isWaitingForRebind || manager.isInPopup) { return; }
        if (!Application.isFocused) { return; }
        if (currentDelay < delayBetweenInputs) {
            currentDelay += Time.unscaledDeltaTime;
        } else {
            // Sets the analog threshold above which the move actions count as pressed, so small
            // stick drift does not navigate.
            MenuInputs.MoveLeft.StateThreshold = 0.25f;
            MenuInputs.MoveUp.StateThreshold = 0.25f;
            MenuInputs.MoveDown.StateThreshold = 0.25f;
            MenuInputs.MoveRight.StateThreshold = 0.25f;

            // The stuck popup opens only in the pause-menu copy, only at the top level, only while
            // the map button is held and only when the pause view allows an unstuck.
            if (!isMainMenuSettings
                && manager._playerGlobalData.PLAYER.PlayerInputs.OpenMap.IsPressed
                 && currentSubView == topLevelSubView
                 && manager.pauseView.canDoUnstuck) {
                manager.pauseView.ShowStuckPopUp();
                currentDelay = 0;
            } else if (MenuInputs.MoveUp.IsPressed) {
                SelectUp();
                currentDelay = 0;
            } else if (MenuInputs.MoveDown.IsPressed) {
                SelectDown();
                currentDelay = 0;
            } else if (MenuInputs.MoveLeft.IsPressed) {

                // Left and right change the selected option's value rather than the selection.
                if ((currentSubView != null && currentSubView.selectedOption != null)) {
                    currentSubView.selectedOption.OnChooseLeft();
                }
                currentDelay = 0;
            } else if (MenuInputs.MoveRight.IsPressed) {

                if ((currentSubView != null && currentSubView.selectedOption != null)) {
                    currentSubView.selectedOption.OnChooseRight();
                }
                currentDelay = 0;
            } else if (MenuInputs.Submit.IsPressed) {
                Submit();
                currentDelay = 0;
            } else if (MenuInputs.Cancel.WasPressed || MenuInputs.Close.WasPressed) {
                if (currentSubView != null) {
                    GoBack(currentSubView);
                }
                currentDelay = 0;
            }
        }
    }
    /// <summary>
    /// Wraps from the first option to the last. For example, with 5 options, index 0 becomes 4.
    /// When the subview has a scroll helper, the new selection is scrolled into view.
    /// </summary>
    public void SelectUp() {
        currentIndex--;
        if (currentIndex < 0) { currentIndex = currentSubView.options.Length - 1; }
        SelectButton(currentIndex);
        if (currentSubView.focusSelection != null) {
            currentSubView.focusSelection.CenterOnItem(currentSubView.selectedOption.rect);
        }
    }

    /// <summary>
    /// Wraps from the last option back to 0, and otherwise behaves like SelectUp.
    /// </summary>
    public void SelectDown() {
        currentIndex++;
        if (currentIndex >= currentSubView.options.Length) { currentIndex = 0; }
        SelectButton(currentIndex);
        if (currentSubView.focusSelection != null) {
            currentSubView.focusSelection.CenterOnItem(currentSubView.selectedOption.rect);
        }
    }

    /// <summary>
    /// Ignored while a popup is open or while canInteract is false.
    /// </summary>
    public void Submit() {
        if (!canInteract || manager.isInPopup) { return; }
        currentSubView.selectedOption.OnSubmit();
    }

    /// <summary>
    /// Maps a hovered or clicked option to its index by linear search. An option that is not found
    /// selects index 0, and if the same option appears twice the last match wins.
    /// </summary>
    public void SelectButtonMouse(SettingMenuOption o) {
        if (!Application.isFocused) { return; }
        if (rebindController.isWaitingForRebind) { return; }
        int id = 0;
        for (int i = 0; i < currentSubView.options.Length; i++) {
            if (currentSubView.options[i] == o) {
                id = i;
            }
        }
        SelectButton(id);
    }

    /// <summary>
    /// Clamps the index, records and focuses the option, and deselects every other index. It plays
    /// the navigation sound and refreshes the description on each call, mouse selections included.
    /// </summary>
    public void SelectButton(int idx) {
        if (rebindController.isWaitingForRebind) { return; }
        currentIndex = Mathf.Clamp(idx, 0, currentSubView.options.Length - 1);
        currentSubView.selectedOption = currentSubView.options[currentIndex];
        currentSubView.selectedOption.btn.Select();
        if (currentSubView != null) {
            for (int i = 0; i < currentSubView.options.Length; i++) {
                if (i != idx) {
                    currentSubView.options[i].OnDeselected();
                }
            }
        }
        MasterAudio.PlaySoundAndForget("UI Menu navigation B");
        ForceRefreshDescription();
    }
    /// <summary>
    /// Shows the selected option's localized description. It finishes any running tween, drops
    /// alpha to 0 and fades back in over 0.2 s; SetUpdate(true) keeps the fade on unscaled time, so
    /// it still plays while the game is paused. An empty description key clears the text.
    /// </summary>
    public void ForceRefreshDescription() {
        if (!string.IsNullOrEmpty(currentSubView.selectedOption.descriptionText) && currentSubView.selectedOption != null) {
            tmp_description.DOComplete();
            tmp_description.alpha = 0;

            if (currentSubView.selectedOption.overrideTable != null) {
                tmp_description.text = GetLoc(currentSubView.selectedOption.overrideTable, currentSubView.selectedOption.descriptionText);

            } else {
                tmp_description.text = GetLoc(tableSettings, currentSubView.selectedOption.descriptionText);
            }
            tmp_description.DOFade(1, 0.2f).SetUpdate(true);
        } else {
            tmp_description.text = "";
        }
    }
    /// <summary>
    /// Builds the distinct width x height list from Screen.resolutions, because modes that differ
    /// only in refresh rate would otherwise repeat. For example, 1920x1080 at 60 Hz and at 144 Hz
    /// become the single entry "1920x1080". The default index is the entry that matches the current
    /// screen resolution, or 0 if none does. forceDefaultRes also moves the selection to that
    /// entry.
    /// </summary>
    public void InitResolutions(bool forceDefaultRes) {
        Resolution[] resolutions = Screen.resolutions;
        List<Vector2> newResolutions = new List<Vector2>();

        for (int i = 0; i < resolutions.Length; i++) {
            Vector2 v = new Vector2(resolutions[i].width, resolutions[i].height);


            if (!newResolutions.Contains(v)) {
                newResolutions.Add(v);
            }
        }


        FinalResolutions = newResolutions.ToArray();

        List<string> newResolutionstrings = new List<string>();
        int defaultRes = 0;
        for (int i = 0; i < FinalResolutions.Length; i++) {
            string s = ((int)FinalResolutions[i].x).ToString() + "x" + ((int)FinalResolutions[i].y).ToString();
            newResolutionstrings.Add(s);

            if ((int)FinalResolutions[i].x == Screen.currentResolution.width && (int)( FinalResolutions[i].y) == Screen.currentResolution.height) {
                defaultRes = i;
            }
        }
        screenResOptions.values = newResolutionstrings;
        resolutionsCount = newResolutionstrings.Count;


        if (forceDefaultRes) {
            screenResOptions.currentIndex = defaultRes;
        }
        screenResOptions.defaultIndex = defaultRes;
        // Refreshes the widget so it shows the new list and index.
        screenResOptions.InitValues();

    }

    //OPTION LOGIC
    public void OnResolutionChanged(SettingMenuOption_EnumList option) {
        // The option index maps straight into FinalResolutions, so InitResolutions must have built
        // the list that the option currently shows. The fullscreen state and refresh rate are
        // kept.
        Vector2 res = FinalResolutions[option.currentIndex];
        Screen.SetResolution((int)res.x, (int)res.y, Screen.fullScreen, Screen.currentResolution.refreshRate);
        changedSettings = true;
    }
    /// <summary>
    /// Mode 0 is exclusive fullscreen and mode 1 is a borderless fullscreen window, both at the
    /// selected resolution.
    /// </summary>
    public void InitializeResolution(int index, int fullscreenmode) {
        Vector2 res = FinalResolutions[screenResOptions.currentIndex];
        if (fullscreenmode == 0) {
            Screen.fullScreen = true;
            Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
            Screen.SetResolution((int)res.x, (int)res.y, true, Screen.currentResolution.refreshRate);
        } else if (fullscreenmode == 1) {
            Screen.fullScreen = false;
            Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
            Screen.SetResolution((int)res.x, (int)res.y, FullScreenMode.FullScreenWindow, Screen.currentResolution.refreshRate);
        } else if (fullscreenmode == 2) {
            // Windowed mode ignores the selected resolution and opens at half the current screen
            // size, rounded. For example, 2560x1440 becomes 1280x720.
            Screen.fullScreen = false;
            Screen.fullScreenMode = FullScreenMode.Windowed;
            Resolution maxResolution = Screen.currentResolution;
            int w = Mathf.RoundToInt(maxResolution.width * 0.5f);
            int y = Mathf.RoundToInt(maxResolution.height * 0.5f);
            Screen.SetResolution(w, y, false);
        }
    }

    /// <summary>
    /// Chooses the cap by the option's label text rather than its index; any label other than "30",
    /// "60" or "90" gives 120.
    /// </summary>
    public void OnFramerateChanged(SettingMenuOption_EnumList option) {
        Debug.Log("Framerate changed =" + option.currentIndex);

        if (option.values[option.currentIndex] == "30") {
            PlayerGlobalData.Instance.QUALITY.SetFramerate(30);
        } else if (option.values[option.currentIndex] == "60") {
            PlayerGlobalData.Instance.QUALITY.SetFramerate(60);
        } else if (option.values[option.currentIndex] == "90") {
            PlayerGlobalData.Instance.QUALITY.SetFramerate(90);
        } else {
            PlayerGlobalData.Instance.QUALITY.SetFramerate(120);
        }
        changedSettings = true;
    }

    /// <summary>
    /// Reapplies the stored target framerate and the vSync choice, for use after something else has
    /// changed them.
    /// </summary>
    public void RestoreFramerateVsyncAfterMenu() {
        Application.targetFrameRate = PlayerGlobalData.Instance.QUALITY.targetFramerate;
        if (opt_VSync.currentIndex == 0) {
            QualitySettings.vSyncCount = 0;
        } else {
            QualitySettings.vSyncCount = 1;
        }
    }

    public void OnInvertCam(SettingMenuOption_EnumList option) {
        Debug.Log("INVERTCAM Y changed =" + option.currentIndex);

        if (option.currentIndex == 0) { gameManager.INVERTCAMY = false; } else { gameManager.INVERTCAMY = true; }
        changedSettings = true;
    }

    public void OnInvertCamX(SettingMenuOption_EnumList option) {
        Debug.Log("INVERTCAM X changed =" + option.currentIndex);

        if (option.currentIndex == 0) { gameManager.INVERTCAMX = false; } else { gameManager.INVERTCAMX = true; }
        changedSettings = true;
    }

    /// <summary>
    /// Chosen controller prompt style index, written both on a restore and on a live change.
    /// </summary>
    public int overrideControllerStyle;
    /// <summary>
    /// The main-menu copy also writes the style into PlayerGlobalData's SETTINGS. The device is
    /// refreshed before the prompts, so the prompts are rebuilt for the new style.
    /// </summary>
    public void OnControllerStyleChanged(SettingMenuOption_EnumList option) {
        Debug.Log("Controller Style Changed =" + option.currentIndex);
        if (isMainMenuSettings) {
            PlayerGlobalData.Instance.SETTINGS.opt_controlStyle.currentIndex = option.currentIndex;
            PlayerGlobalData.Instance.SETTINGS.overrideControllerStyle = option.currentIndex;
        }
        overrideControllerStyle = option.currentIndex;
        gameManager.PROMPTS.swap.ForceRefreshDevice();
        gameManager.PROMPTS.RefreshPrompts();
        changedSettings = true;
    }

    /// <summary>
    /// Inverted mapping: index 0 turns vibration on and any other index turns it off.
    /// </summary>
    public void OnVibrationChanged(SettingMenuOption_EnumList option) {
        Debug.Log("Vibration changed =" + option.currentIndex);

        if (option.currentIndex == 0) { gameManager.VIBRATION.doVibration = true; } else { gameManager.VIBRATION.doVibration = false; }
        changedSettings = true;
    }

    public void OnVSyncChanged(SettingMenuOption_EnumList option) {
        if (option.currentIndex == 0) {
            QualitySettings.vSyncCount = 0;
        } else {
            QualitySettings.vSyncCount = 1;
        }
        changedSettings = true;
    }

    public void OnBrightnessChanged(SettingMenuOption_Slider brightnessValue) {
        Debug.Log("BrightnessChangedchanged =" + brightnessValue.currentvalue);

        gameManager.QUALITY.SetBrightness(brightnessValue.currentvalue);
        changedSettings = true;

    }

    public void OnAliasingChanged(SettingMenuOption_EnumList option) {
        Debug.Log("Aliasing changed =" + option.currentIndex);

        if (option.currentIndex == 0) {
            gameManager.QUALITY.SetAntialiasing(false);
        } else {
            gameManager.QUALITY.SetAntialiasing(true);
        }
        changedSettings = true;
    }

    /// <summary>
    /// Indices 0 to 2 pass through unchanged, and any higher index passes 3.
    /// </summary>
    public void OnQualityChanged(SettingMenuOption_EnumList option) {
        Debug.Log("quality changed =" + option.currentIndex);

        if (option.currentIndex == 0) {
            gameManager.QUALITY.SetQuality(0);
        } else if (option.currentIndex == 1) {
            gameManager.QUALITY.SetQuality(1);
        } else if (option.currentIndex == 2) {
            gameManager.QUALITY.SetQuality(2);
        } else {
            gameManager.QUALITY.SetQuality(3);
        }
        changedSettings = true;
    }

    /// <summary>
    /// Logs the option object itself, then stores its value and notifies OnCameraSpeedChanged
    /// listeners.
    /// </summary>
    public void OnCameraMouseSpeedChanged(SettingMenuOption_Slider cameraSpeedMouse) {
        Debug.Log("cameraSpeed changed =" + cameraSpeedMouse);

        gameManager.cameraSpeedMouse = cameraSpeedMouse.currentvalue;
        OnCameraSpeedChanged?.Invoke();
        changedSettings = true;
    }

    public void OnCameraControllerSpeedChanged(SettingMenuOption_Slider cameraSpeedController) {
        Debug.Log("cameraSpeed changed =" + cameraSpeedController);

        gameManager.cameraSpeedController = cameraSpeedController.currentvalue;
        OnCameraSpeedChanged?.Invoke();
        changedSettings = true;
    }

    /// <summary>
    /// Maps slider/10 to a lerp factor between -80 dB and 0 dB, so a 0–10 slider spans curve time
    /// 0..1.
    /// </summary>
    public AnimationCurve volumeCurve;

    /// <summary>
    /// Same decibel mapping as ApplyRestoredSettings; 0 or less mutes at -100 dB.
    /// </summary>
    public void OnMasterVolumeChanged(SettingMenuOption_Slider volumeSlider) {
        Debug.Log("masterVolume changed =" + volumeSlider.currentvalue);
        float dbVolume = volumeSlider.currentvalue <= 0 ? -100 : Mathf.Lerp(-80, 0, volumeCurve.Evaluate(volumeSlider.currentvalue / 10f));
        masterMixer.SetFloat("MasterVolume", dbVolume);
        changedSettings = true;
    }
    public void OnMusicVolumeChanged(SettingMenuOption_Slider volumeSlider) {
        Debug.Log("musicVolume changed =" + volumeSlider.currentvalue);

        float dbVolume = volumeSlider.currentvalue <= 0 ? -100 : Mathf.Lerp(-80, 0, volumeCurve.Evaluate(volumeSlider.currentvalue / 10f));
        masterMixer.SetFloat("MasterMusic", dbVolume);
        changedSettings = true;
    }
    /// <summary>
    /// Also records the decibel value in currentMasterSoundVal, the same as a restore does.
    /// </summary>
    public void OnSoundVolumeChanged(SettingMenuOption_Slider volumeSlider) {
        Debug.Log("soundVolume changed =" + volumeSlider.currentvalue);
        float dbVolume = volumeSlider.currentvalue <= 0 ? -100 : Mathf.Lerp(-80, 0, volumeCurve.Evaluate(volumeSlider.currentvalue / 10f));
        currentMasterSoundVal = dbVolume;

        masterMixer.SetFloat("MasterSound", dbVolume);
        changedSettings = true;
    }
    public void OnAmbienceVolumeChanged(SettingMenuOption_Slider volumeSlider) {
        Debug.Log("AmbienceVOlume changed =" + volumeSlider.currentvalue);
        float dbVolume = volumeSlider.currentvalue <= 0 ? -100 : Mathf.Lerp(-80, 0, volumeCurve.Evaluate(volumeSlider.currentvalue / 10f));

        masterMixer.SetFloat("MasterAmbiance", dbVolume);
        changedSettings = true;
    }

    /// <summary>
    /// SaveData runs first, and the quit waits five end-of-frame yields after it.
    /// </summary>
    public void OnExitToDesktop() {
        gameManager.SaveData();
        StartCoroutine(QuitSaveDone());
    }
    IEnumerator QuitSaveDone() {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        Application.Quit();
    }

    /// <summary>
    /// Does nothing while a popup is open. Both handlers remove both subscriptions, so an answer
    /// never leaves a stale handler on the shared popup to fire on its next question.
    /// </summary>
    public void OnExitToTitle() {
        if (manager.isInPopup) { return; }
        popup.OnAccept += exitTitleAccepted;
        popup.OnRefuse += exitTitleDeclined;
        popup.Show(tableSettings.GetField("backtitle").GetTextForLanguage(gameManager.LANGUAGE_ID));
    }
    void exitTitleAccepted() {
        popup.OnAccept -= exitTitleAccepted;
        popup.OnRefuse -= exitTitleDeclined;
        // Marks the manager as in a pause transition until QuitSaveTitleDone finishes.
        manager._inPauseTransition = true;
        StartCoroutine(QuitSaveTitleDone());
    }
    void exitTitleDeclined() {
        popup.OnRefuse -= exitTitleDeclined;
        popup.OnAccept -= exitTitleAccepted;
        manager._inPauseTransition = false;
    }
    /// <summary>
    /// Blocks controls, leaves any wall climb and force-saves. It then cancels a running minigame
    /// and pauses zone music, waits five frames, hides the pause view and returns to the title.
    /// timeScale is reset to 1 before the main menu loads through a Dialogue System sequence
    /// command.
    /// </summary>
    IEnumerator QuitSaveTitleDone() {
        gameManager.PLAYER.BLOCKCONTROLS("Exit to title");
        if (gameManager.PLAYER.isClimbing) { 
            gameManager.PLAYER.ForceExitWallClimb();
        }
        gameManager.FORCESave();
        if (gameManager.currentMinigame != null) {
            gameManager.currentMinigame.CancelMinigame();
        }
        gameManager.MUSIC.PauseZoneMusic();

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        gameManager.UIMANAGER.pauseView.Hide();
        gameManager.GoBackToTitle();
        Time.timeScale = 1;
        DialogueManager.PlaySequence("LoadLevel(MainMenu)");
        manager._inPauseTransition = false;
    }

    /// <summary>
    /// Each mode rebuilds the resolution list and forces the selection to the current screen
    /// resolution before applying it in the chosen mode. A mode switch therefore also resets the
    /// resolution choice.
    /// </summary>
    public void OnFullscreenChange(SettingMenuOption_EnumList fullscreen) {
        Debug.Log("Fullscreen changed  =" + fullscreen.currentIndex);

        if (fullscreen.currentIndex == 0) {
            InitResolutions(true);
            Vector2 res = FinalResolutions[screenResOptions.currentIndex];
            Screen.SetResolution(Mathf.RoundToInt(res.x), Mathf.RoundToInt(res.y), FullScreenMode.ExclusiveFullScreen, Screen.currentResolution.refreshRate);
        } else if (fullscreen.currentIndex == 1) {
            InitResolutions(true);
            Vector2 res = FinalResolutions[screenResOptions.currentIndex];
            Screen.SetResolution(Mathf.RoundToInt(res.x), Mathf.RoundToInt(res.y), FullScreenMode.FullScreenWindow, Screen.currentResolution.refreshRate);
        } else if (fullscreen.currentIndex == 2) {
            Screen.fullScreen = false;
            InitResolutions(true);
            Vector2 res = FinalResolutions[screenResOptions.currentIndex];
            Screen.SetResolution(Mathf.RoundToInt(res.x), Mathf.RoundToInt(res.y), FullScreenMode.Windowed, Screen.currentResolution.refreshRate);
        }

        changedSettings = true;
    }

    /// <summary>
    /// Only marks the settings as changed; nothing else is applied here.
    /// </summary>
    public void OnCameraModeChanged(SettingMenuOption_EnumList option) {
        changedSettings = true;
    }

    public void OnClueModeChanged(SettingMenuOption_EnumList option) {
        if (option.currentIndex == 0) { gameManager.UIMANAGER.hideClueAnswers = false; } else { gameManager.UIMANAGER.hideClueAnswers = true; }
        changedSettings = true;
    }
    public void OnAutoClimbChanged(SettingMenuOption_EnumList option) {
        if (option.currentIndex == 0) { gameManager.PLAYER.AutoClimbMode = false; } else { gameManager.PLAYER.AutoClimbMode = true; }
        changedSettings = true;
    }
    public void OnObjectiveMarkerChanged(SettingMenuOption_EnumList option) {
        if (option.currentIndex == 0) { gameManager.UIMANAGER.hideObjectiveMarker = false; } else { gameManager.UIMANAGER.hideObjectiveMarker = true; }
        changedSettings = true;
    }

    public void OnColorBlindMode(SettingMenuOption_EnumList colorblindMode) {
        if (colorblindMode.currentIndex == 0) { Shader.SetGlobalFloat("_COLORBLIND", 0); } else { Shader.SetGlobalFloat("_COLORBLIND", 1); }
        changedSettings = true;
    }

    public void OnLanguageChanged(SettingMenuOption_EnumList option) {
        PlayerGlobalData.Instance.LOCALIZATION.OnLanguageChangedFromSettings(option.currentIndex);
        changedSettings = true;
    }
    /// <summary>
    /// The main-menu copy re-reads the language index from PlayerGlobalData's SETTINGS and
    /// refreshes its widget, so it shows the reset language.
    /// </summary>
    public void ResetDefaultLANGUAGE() {
        PlayerGlobalData.Instance.LOCALIZATION.ResetToDefaultLanguage();
        changedSettings = true;
        if (isMainMenuSettings) {
            opt_language.currentIndex = PlayerGlobalData.Instance.SETTINGS.opt_language.currentIndex;
            opt_language.InitValues();
        }
    }

    /// <summary>
    /// Asks for confirmation first. Like the audio and game resets, ApplyResetVideo acts on
    /// currentSubView, so it must run while the video subview is current.
    /// </summary>
    public void ResetDefaultVIDEO() {
        popup.OnAccept += ApplyResetVideo;
        popup.OnRefuse += CancelResetVideo;
        popup.Show(tableSettings.GetField("resetdefaults.ask").GetTextForLanguage(gameManager.LANGUAGE_ID));
    }
    /// <summary>
    /// Options flagged as resolution options are not reset to a stored default; their selection is
    /// moved to the current screen resolution instead.
    /// </summary>
    public void ApplyResetVideo() {
        for (int i = 0; i < currentSubView.options.Length; i++) {
            if (!currentSubView.options[i].resolutionOption) {
                currentSubView.options[i].ResetValues();
            } else {
                InitResolutions(true);
            }
        }
        CancelResetVideo();
    }
    /// <summary>
    /// Removes both handlers, on accept or on refuse, so repeated reset requests never stack
    /// subscriptions.
    /// </summary>
    void CancelResetVideo() {
        popup.OnAccept -= ApplyResetVideo;
        popup.OnRefuse -= CancelResetVideo;
    }
    public void ResetDefaultAUDIO() {
        popup.OnAccept += ApplyResetAudio;
        popup.OnRefuse += CancelResetAudio;
        popup.Show(tableSettings.GetField("resetdefaults.ask").GetTextForLanguage(gameManager.LANGUAGE_ID));
    }
    /// <summary>
    /// Resets every option of the current subview through its own ResetValues.
    /// </summary>
    public void ApplyResetAudio() {
        for (int i = 0; i < currentSubView.options.Length; i++) {
            currentSubView.options[i].ResetValues();
        }
        CancelResetAudio();
    }
    void CancelResetAudio() {
        popup.OnAccept -= ApplyResetAudio;
        popup.OnRefuse -= CancelResetAudio;
    }

    public void ResetDefaultGAME() {
        popup.OnAccept += ApplyResetGame;
        popup.OnRefuse += CancelResetGame;
        popup.Show(tableSettings.GetField("resetdefaults.ask").GetTextForLanguage(gameManager.LANGUAGE_ID));
    }
    /// <summary>
    /// Same pattern as the audio reset, applied to the current subview's options.
    /// </summary>
    public void ApplyResetGame() {
        for (int i = 0; i < currentSubView.options.Length; i++) {
            currentSubView.options[i].ResetValues();
        }
        CancelResetGame();
    }
    void CancelResetGame() {
        popup.OnAccept -= ApplyResetGame;
        popup.OnRefuse -= CancelResetGame;
    }

    void ApplyNewResolution() { }
    void FinalizeResolutionChange() {

    }
    void RevertResolutionChange() { }

    // -------------------------------

    private Vector2[] FinalResolutions;
    /// <summary>
    /// Number of distinct resolutions found by the last InitResolutions call.
    /// </summary>
    public int resolutionsCount;
    public int defaultResolution;

    public bool canInteract = true;
    /// <summary>
    /// Minimum unscaled seconds between accepted menu inputs.
    /// </summary>
    public float delayBetweenInputs = 0.01f;

    /// <summary>
    /// True on the main-menu copy of this view; it turns on mirroring with the pause view and hides
    /// the last-saved label.
    /// </summary>
    public bool isMainMenuSettings = false;
    /// <summary>
    /// Copies every option index and slider value, and the resolution index, to the pause-menu
    /// settings view. It applies nothing and does not refresh the widgets. It returns at once
    /// unless this is the main-menu copy.
    /// </summary>
    public void MainMenuSettingsToPause() {
        if (!isMainMenuSettings) { return; }
        var pause = PlayerGlobalData.Instance.UIMANAGER.pauseView.settingsView;
        pause.opt_InvertY.currentIndex = opt_InvertY.currentIndex;
        pause.opt_InvertX.currentIndex = opt_InvertX.currentIndex;
        pause.opt_Vibration.currentIndex = opt_Vibration.currentIndex;
        pause.opt_HideClues.currentIndex = opt_HideClues.currentIndex;
        pause.opt_AutoClimb.currentIndex = opt_AutoClimb.currentIndex;
        pause.opt_ObjectiveMarker.currentIndex = opt_ObjectiveMarker.currentIndex;
        pause.opt_Colorblind.currentIndex = opt_Colorblind.currentIndex;

        pause.opt_masterVol.currentvalue = opt_masterVol.currentvalue;
        pause.opt_soundsVol.currentvalue = opt_soundsVol.currentvalue;
        pause.opt_musicVol.currentvalue = opt_musicVol.currentvalue;
        pause.opt_ambienceVol.currentvalue = opt_ambienceVol.currentvalue;
        pause.opt_Brightness.currentvalue = opt_Brightness.currentvalue;
        pause.opt_CameraSpeedController.currentvalue = opt_CameraSpeedController.currentvalue;

        pause.opt_language.currentIndex = opt_language.currentIndex;
        pause.opt_controlStyle.currentIndex = opt_controlStyle.currentIndex;
        pause.opt_VSync.currentIndex = opt_VSync.currentIndex;
        pause.opt_Framerate.currentIndex = opt_Framerate.currentIndex;

        pause.opt_CameraSpeedMouse.currentvalue = opt_CameraSpeedMouse.currentvalue;
        pause.opt_aliasing.currentIndex = opt_aliasing.currentIndex;
        pause.opt_quality.currentIndex = opt_quality.currentIndex;
        pause.opt_FullScreen.currentIndex = opt_FullScreen.currentIndex;

        pause.screenResOptions.currentIndex = screenResOptions.currentIndex;
    }

    /// <summary>
    /// Reverse of MainMenuSettingsToPause. It also takes the pause view's resolution list and
    /// default index, so the resolution index stays consistent with the list it points into.
    /// </summary>
    public void PauseMenuSettingsToMainMenu() {
        if (!isMainMenuSettings) { return; }
        var pause = PlayerGlobalData.Instance.UIMANAGER.pauseView.settingsView;
        opt_InvertY.currentIndex = pause.opt_InvertY.currentIndex;
        opt_InvertX.currentIndex = pause.opt_InvertX.currentIndex;
        opt_Vibration.currentIndex = pause.opt_Vibration.currentIndex;
        opt_HideClues.currentIndex = pause.opt_HideClues.currentIndex;
        opt_AutoClimb.currentIndex = pause.opt_AutoClimb.currentIndex;
        opt_ObjectiveMarker.currentIndex = pause.opt_ObjectiveMarker.currentIndex;
        opt_Colorblind.currentIndex = pause.opt_Colorblind.currentIndex;

        opt_masterVol.currentvalue = pause.opt_masterVol.currentvalue;
        opt_soundsVol.currentvalue = pause.opt_soundsVol.currentvalue;
        opt_musicVol.currentvalue = pause.opt_musicVol.currentvalue;
        opt_ambienceVol.currentvalue = pause.opt_ambienceVol.currentvalue;
        opt_Brightness.currentvalue = pause.opt_Brightness.currentvalue;
        opt_CameraSpeedController.currentvalue = pause.opt_CameraSpeedController.currentvalue;

        opt_language.currentIndex = pause.opt_language.currentIndex;
        opt_controlStyle.currentIndex = pause.opt_controlStyle.currentIndex;
        opt_VSync.currentIndex = pause.opt_VSync.currentIndex;
        opt_Framerate.currentIndex = pause.opt_Framerate.currentIndex;

        opt_CameraSpeedMouse.currentvalue = pause.opt_CameraSpeedMouse.currentvalue;
        opt_aliasing.currentIndex = pause.opt_aliasing.currentIndex;
        opt_quality.currentIndex = pause.opt_quality.currentIndex;
        opt_FullScreen.currentIndex = pause.opt_FullScreen.currentIndex;

        screenResOptions.values = pause.screenResOptions.values;
        screenResOptions.currentIndex = pause.screenResOptions.currentIndex;
        screenResOptions.defaultIndex = pause.screenResOptions.defaultIndex;
    }

    /// <summary>
    /// Loads saved values into the options without checking ranges, then lets ApplyRestoredSettings
    /// clamp and apply them. The resolution selection is not part of this data.
    /// </summary>
    public void RestoreChanges(GameSettingsSaver.SettingData data) {
        opt_InvertY.currentIndex = data.invertcamY;

        opt_InvertX.currentIndex = data.invertcamX;
        opt_Vibration.currentIndex = data.vibrations;
        opt_HideClues.currentIndex = data.hideclues;
        opt_AutoClimb.currentIndex = data.autoclimb;
        opt_ObjectiveMarker.currentIndex = data.hideobjmarker;
        opt_CameraSpeedController.currentvalue = data.speedcontroller;
        opt_Colorblind.currentIndex = data.colorblind;

        opt_masterVol.currentvalue = data.mastervol;
        opt_soundsVol.currentvalue = data.mastersound;
        opt_musicVol.currentvalue = data.mastermusic;
        opt_ambienceVol.currentvalue = data.masteramb;
        opt_Brightness.currentvalue = data.brightness;

        opt_controlStyle.currentIndex = data.controlStyle;
        opt_VSync.currentIndex = data.vsync;
        opt_Framerate.currentIndex = data.framerate;
        opt_CameraSpeedMouse.currentvalue = data.speedmouse;

        opt_aliasing.currentIndex = data.aliasing;
        opt_quality.currentIndex = data.quality;
        opt_FullScreen.currentIndex = data.fullscreen;
        opt_language.currentIndex = data.languageOptionIndex;
        ApplyRestoredSettings();
    }

    /// <summary>
    /// Looks up a localized string for the current LANGUAGE_ID from the given table.
    /// </summary>
    public string GetLoc(TextTable table, string key) {
        return table.GetField(key).GetTextForLanguage(gameManager.LANGUAGE_ID);
    }
}
