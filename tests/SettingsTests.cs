/*
 * Builds the settings screen in code and drives it with simulated key and pad input, checking that
 * each row applies its setting, is saved when the view is hidden, and comes back when a new
 * session restores the file. SettingsScreen.Lay gives a UI_SettingViewManager its texts, one page
 * of rows, defaults and callbacks. Build and Start add the persistent scene and a post-process
 * volume whose gamma the brightness row changes. Open, Press and Answer then act as the player.
 * Tests call Start before Open, and Open before any Press. Values carry across a NewSession only
 * through the settings file and PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InControl;
using PixelCrushers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

// The settings screen's scene data: each row's values, default and callback, on one page, and the
// texts they show (English id 1, French id 2).
public static class SettingsScreen
{
    /// <summary>
    /// Value keys shared by the on/off rows: index 0 is off and index 1 is on, so one press right
    /// from the default 0 turns such a row on, as the InvertY check expecting "On" shows.
    /// </summary>
    static readonly string[] OffOn = { "opt.off", "opt.on" };
    /// <summary>
    /// Each entry is a key with its English and French text. Lay writes the English text under ids
    /// 0 and 1 and the French under id 2, which is the LANGUAGE_ID the language test expects after
    /// choosing French.
    /// </summary>
    static readonly (string key, string en, string fr)[] Texts =
    {
        ("opt.off", "Off", "Non"), ("opt.on", "On", "Oui"), ("vib.on", "Rumble", "Vibre"), ("vib.off", "Still", "Fixe"),
        ("style.auto", "Auto", "Auto"), ("style.xbox", "Xbox", "Xbox"), ("style.ps", "PlayStation", "PlayStation"), ("style.switch", "Switch", "Switch"),
        ("q.low", "Low", "Bas"), ("q.med", "Medium", "Moyen"), ("q.high", "High", "Haut"), ("q.ultra", "Ultra", "Ultra"),
        ("fs.exclusive", "Fullscreen", "Plein"), ("fs.window", "Borderless", "Sans bord"), ("fs.windowed", "Windowed", "Fenetre"),
        ("lang.en", "English", "Anglais"), ("lang.fr", "French", "Francais"), ("lang.es", "Spanish", "Espagnol"), ("lang.de", "German", "Allemand"), ("lang.zh", "Chinese", "Chinois"),
        ("settings", "Settings", "Options"), ("menu.lastsaved", "Saved {0}s ago", "Sauve il y a {0}s"), ("resetdefaults.ask", "Reset?", "Reinitialiser ?"), ("backtitle", "Title?", "Titre ?"),
        ("questjournal", "Quests", "Quetes"), ("notes", "Notes", "Notes"),
    };

    /// <summary>
    /// Lays out one settings view: texts into its table, the top-level sub view as its only page,
    /// and every row configured and listed on that page. Build calls it for the pause copy, and
    /// MainMenuCopy calls it again for the title menu's clone.
    /// </summary>
    public static void Lay(UI_SettingViewManager v)
    {
        var t = v.tableSettings;
        foreach (var (key, en, fr) in Texts) { t.SetFieldTextForLanguage(key, 0, en); t.SetFieldTextForLanguage(key, 1, en); t.SetFieldTextForLanguage(key, 2, fr); }
        var page = v.topLevelSubView;
        page.tableSettings = t;
        page.ViewTitle = "settings";
        v.subViews = new[] { page };
        // AnimationCurve.Linear from (0,0) to (1,1) maps each input in that range to itself.
        v.volumeCurve = AnimationCurve.Linear(0, 0, 1, 1);
        v.popup.gameObject.SetActive(false);
        Enum(v.opt_InvertY, OffOn, 0, o => v.OnInvertCam(o));
        Enum(v.opt_InvertX, OffOn, 0, o => v.OnInvertCamX(o));
        Enum(v.opt_controlStyle, new[] { "style.auto", "style.xbox", "style.ps", "style.switch" }, 0, o => v.OnControllerStyleChanged(o));
        Enum(v.opt_Vibration, new[] { "vib.on", "vib.off" }, 0, o => v.OnVibrationChanged(o));
        Enum(v.opt_HideClues, OffOn, 0, o => v.OnClueModeChanged(o));
        Enum(v.opt_AutoClimb, OffOn, 0, o => v.OnAutoClimbChanged(o));
        Enum(v.opt_ObjectiveMarker, OffOn, 0, o => v.OnObjectiveMarkerChanged(o));
        Enum(v.opt_Colorblind, OffOn, 0, o => v.OnColorBlindMode(o));
        // VSync starts on (index 1), so the rows test presses left to reach index 0 and checks
        // vSyncCount 0.
        Enum(v.opt_VSync, OffOn, 1, o => v.OnVSyncChanged(o));
        // Values are plain numbers, so DontLocalize is set on the returned row. Default index 2 is
        // "90"; one press right gives index 3, "120", the targetFrameRate the first test expects.
        Enum(v.opt_Framerate, new[] { "30", "60", "90", "120" }, 2, o => v.OnFramerateChanged(o)).DontLocalize = true;
        Enum(v.opt_FullScreen, new[] { "fs.exclusive", "fs.window", "fs.windowed" }, 0, o => v.OnFullscreenChange(o));
        // The order is the reverse of OffOn, so one press right from the default 0 reaches index 1
        // here.
        Enum(v.opt_aliasing, new[] { "opt.on", "opt.off" }, 0, o => v.OnAliasingChanged(o)); // index 1 turns MSAA off
        // Default index 2 is "q.high"; the rows test presses left once and expects the pipeline
        // named "med".
        Enum(v.opt_quality, new[] { "q.low", "q.med", "q.high", "q.ultra" }, 2, o => v.OnQualityChanged(o));
        Enum(v.opt_language, new[] { "lang.en", "lang.fr", "lang.es", "lang.de", "lang.zh" }, 0, o => v.OnLanguageChanged(o));
        // The list holds one resolution, yet the rows test expects "1600x900" after one press
        // left, a value not in this list.
        Enum(v.screenResOptions, new[] { "1920x1080" }, 0, o => v.OnResolutionChanged(o)).DontLocalize = true;
        v.screenResOptions.resolutionOption = true;
        // Every slider runs 0 to 10. Volumes start at 10 and the rest at 5, so one press left on a
        // volume gives 9, which the tests expect as -8 dB, and one press right on brightness gives
        // 6, which they expect as gamma w -0.16.
        Slider(v.opt_masterVol, 10, o => v.OnMasterVolumeChanged(o));
        Slider(v.opt_soundsVol, 10, o => v.OnSoundVolumeChanged(o));
        Slider(v.opt_musicVol, 10, o => v.OnMusicVolumeChanged(o));
        Slider(v.opt_ambienceVol, 10, o => v.OnAmbienceVolumeChanged(o));
        Slider(v.opt_Brightness, 5, o => v.OnBrightnessChanged(o));
        Slider(v.opt_CameraSpeedMouse, 5, o => v.OnCameraMouseSpeedChanged(o));
        Slider(v.opt_CameraSpeedController, 5, o => v.OnCameraControllerSpeedChanged(o));
        // Lists every row configured above, so each one gets its _manager set in the loop that
        // follows.
        page.options = new SettingMenuOption[]
        {
            v.opt_InvertY, v.opt_InvertX, v.opt_controlStyle, v.opt_Vibration, v.opt_HideClues, v.opt_AutoClimb, v.opt_ObjectiveMarker,
            v.opt_Colorblind, v.opt_VSync, v.opt_Framerate, v.opt_FullScreen, v.opt_aliasing, v.opt_quality, v.opt_language,
            v.screenResOptions, v.opt_masterVol, v.opt_soundsVol, v.opt_musicVol, v.opt_ambienceVol, v.opt_Brightness,
            v.opt_CameraSpeedMouse, v.opt_CameraSpeedController,
        };
        foreach (var o in page.options) o._manager = page;
    }

    /// <summary>
    /// Makes a row an enum list over the given value keys. defaultIndex and currentIndex both get
    /// def, so the row starts at its default and a reset returns there. The row is returned so a
    /// caller can set DontLocalize on it.
    /// </summary>
    static SettingMenuOption_EnumList Enum(SettingMenuOption_EnumList o, string[] values, int def, Action<SettingMenuOption_EnumList> on)
    {
        o.Type = SettingMenuOption.btnType.enumList;
        o.values = values.ToList();
        o.defaultIndex = o.currentIndex = def;
        // A new event with a single listener that hands this row to on; the lambda captures o, so
        // each row reports itself.
        o.callbackEvent = new UnityEvent();
        o.callbackEvent.AddListener(() => on(o));
        return o;
    }

    /// <summary>
    /// Same wiring as Enum for an int slider with a fixed 0 to 10 range, where def is both the
    /// default and the start value.
    /// </summary>
    static void Slider(SettingMenuOption_Slider o, int def, Action<SettingMenuOption_Slider> on)
    {
        o.Type = SettingMenuOption.btnType.intSlider;
        o.Min = 0; o.Max = 10; o.defaultValue = o.currentvalue = def;
        o.callbackEvent = new UnityEvent();
        o.callbackEvent.AddListener(() => on(o));
    }

    // The persistent scene with its settings screen laid out, and a post-process volume in the town.
    public static LiftGammaGain Build()
    {
        // The persistent scene must exist before Get can find the view managers it holds.
        PersistentScene.Build();
        Lay(PersistentScene.Get<UI_SettingViewManager>());
        // The pause view shares the settings view's table, so its title can show the French
        // "Options" the language test expects.
        PersistentScene.Get<UI_PauseViewManager>().tableSettings = PersistentScene.Get<UI_SettingViewManager>().tableSettings;
        // Adds a global Volume with LiftGammaGain, starting gamma at (1, 0.9, 0.8, 0). The tests
        // read only w, which they expect at -0.2 for brightness 5 and -0.16 for 6.
        var volume = new GameObject("Global Volume").AddComponent<Volume>();
        var gamma = volume.profile.Add<LiftGammaGain>();
        gamma.gamma.value = new Vector4(1f, 0.9f, 0.8f, 0f);
        var updater = volume.gameObject.AddComponent<PostProcessUpdater>();
        // The updater's "volume" field is non-public, so it is set through reflection with
        // NonPublic | Instance binding flags.
        typeof(PostProcessUpdater).GetField("volume", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(updater, volume);
        return gamma;
    }

    /// <summary>
    /// Builds the scene through Engine.Build and runs two steps before returning the settings view
    /// and the gamma component.
    /// </summary>
    public static (UI_SettingViewManager view, LiftGammaGain gamma) Start()
    {
        // Assigned inside the callback handed to Engine.Build, and read only after Build returns.
        LiftGammaGain gamma = null;
        Engine.Build(() => gamma = Build());
        Engine.Step(); Engine.Step();
        return (PersistentScene.Get<UI_SettingViewManager>(), gamma);
    }

    // Opened as the pause view opens its settings page.
    public static void Open(UI_SettingViewManager view)
    {
        // The view is enabled before Show, and two steps follow so the opened view has run before
        // any Press.
        view.enabled = true;
        view.Show();
        Engine.Step(); Engine.Step();
    }

    // The pause menu's settings page as the scene holds it: the resolution row on the top-level view, its texts.
    public static void TopLevelPage(UI_SettingViewManager settings)
    {
        // The resolution row becomes the only row on the top-level page, with its value shown
        // unlocalized.
        settings.screenResOptions.DontLocalize = true;
        settings.topLevelSubView.options = new SettingMenuOption[] { settings.screenResOptions };
        settings.topLevelSubView.ViewTitle = "menu.settings";
        // Each pair names a table and a key, and the key is written as its own language-0 text, so
        // those lookups show the key itself.
        foreach (var (table, key) in new[] { (settings.topLevelSubView.tableSettings, "menu.settings"), (settings.tableSettings, "menu.lastsaved"), (settings.tableSettings, "backtitle") })
            table.SetFieldTextForLanguage(key, 0, key);
    }

    // The title menu's settings screen: the same screen, flagged as the main-menu copy.
    public static UI_SettingViewManager MainMenuCopy(UI_SettingViewManager pause)
    {
        UI_SettingViewManager menu = null;
        Engine.Build(() =>
        {
            // Clones the pause view's whole GameObject and takes the clone's view. The clone is
            // flagged as the main-menu copy before Lay lays it out again.
            menu = UnityEngine.Object.Instantiate(pause.gameObject).GetComponent<UI_SettingViewManager>();
            menu.isMainMenuSettings = true;
            Lay(menu);
        });
        return menu;
    }

    // The player answers the open yes/no popup once it takes input: Space accepts, X refuses.
    public static void Answer(bool yes)
    {
        // Waits half a second first, because the popup takes input only after a delay. After
        // releasing the key it runs another half second before the caller checks the popup's
        // callbacks.
        Engine.RunFor(0.5f);
        var key = yes ? KeyCode.Space : KeyCode.X;
        Engine.SetKey(key, true); Engine.Step(); Engine.Step();
        Engine.SetKey(key, false); Engine.RunFor(0.5f);
    }

    // The player points at a row and presses left or right once (on the keyboard, or the pad's d-pad).
    public static void Press(SettingMenuOption row, bool right, bool pad = false)
    {
        // The pointer enters the row first, so the left or right press acts on that row.
        Engine.PointerEnter(row.gameObject);
        var key = right ? KeyCode.D : KeyCode.A;
        var dpad = right ? "DPadRight" : "DPadLeft";
        if (pad) Engine.SetPadControl(dpad, 1); else Engine.SetKey(key, true);
        Engine.Step(); Engine.Step(); // one step is read: the input throttle skips the next frame
        if (pad) Engine.SetPadControl(dpad, 0); else Engine.SetKey(key, false);
        // One more step after the release, so the key-up is read before the next press.
        Engine.Step();
    }
}

/// <summary>
/// Every test starts from SettingsScreen.Start. The save and restore tests use NewSession for a
/// second start and DataPath to find settings.dat.
/// </summary>
public class SettingsTests : EngineTest
{
    /// <summary>
    /// Trace: vibration 0→1 "Still", framerate 2→3 "120", brightness 5→6, master volume 10→9,
    /// invert Y 0→1 "On". Hiding the view writes the file, and the second half checks that a new
    /// session restores the same effects.
    /// </summary>
    [Fact]
    public void J5_Settings_RowsApplySaveOnLeaveAndRestoreAtStart()
    {
        var (view, gamma) = SettingsScreen.Start();
        SettingsScreen.Open(view);
        SettingsScreen.Press(view.opt_Vibration, true);
        SettingsScreen.Press(view.opt_Framerate, true);
        SettingsScreen.Press(view.opt_Brightness, true);
        SettingsScreen.Press(view.opt_masterVol, false);
        SettingsScreen.Press(view.opt_InvertY, true);

        Assert.Equal(new[] { "Still", "120", "6", "9", "On" },
            new[] { view.opt_Vibration.value.text, view.opt_Framerate.value.text, view.opt_Brightness.value.text, view.opt_masterVol.value.text, view.opt_InvertY.value.text });
        Assert.False(PersistentScene.Global.VIBRATION.doVibration);
        Assert.Equal(120, Application.targetFrameRate);
        Assert.Equal(-0.16f, gamma.gamma.value.w, 3);
        // GetFloat returns false when the mixer has no such exposed parameter, so the next assert
        // reads db only after this one has passed.
        Assert.True(view.masterMixer.GetFloat("MasterVolume", out var db));
        Assert.Equal(-8f, db, 3);
        Assert.True(PersistentScene.Global.INVERTCAMY);
        // Hiding the view is what the test relies on to write settings.dat.
        view.Hide();
        Assert.True(File.Exists(Path.Combine(DataPath, "saves", "settings.dat")));

        // A new start: the title screen restores the saved settings.
        NewSession();
        (view, gamma) = SettingsScreen.Start();
        // The restore is called explicitly, then 0.1s is run so the restored values reach the
        // rows, the mixer and the gamma.
        PersistentScene.Global.RestoreSettings();
        Engine.RunFor(0.1f);
        Assert.Equal(1, view.opt_Vibration.currentIndex);
        Assert.False(PersistentScene.Global.VIBRATION.doVibration);
        Assert.Equal(120, Application.targetFrameRate);
        Assert.Equal(-0.16f, gamma.gamma.value.w, 3);
        Assert.True(view.masterMixer.GetFloat("MasterVolume", out db));
        Assert.Equal(-8f, db, 3);
        Assert.True(PersistentScene.Global.INVERTCAMY);

        // The title menu's copy opens showing the same values; what it changes reaches the pause copy and the file.
        var menu = SettingsScreen.MainMenuCopy(view);
        SettingsScreen.Open(menu);
        Assert.Equal(new[] { "Still", "120", "6", "9" },
            new[] { menu.opt_Vibration.value.text, menu.opt_Framerate.value.text, menu.opt_Brightness.value.text, menu.opt_masterVol.value.text });
        // Colorblind 0→1 on the title copy; the test expects the global shader float to be 1 right
        // away.
        SettingsScreen.Press(menu.opt_Colorblind, true);
        Assert.Equal(1f, Shader.GetGlobalFloat("_COLORBLIND"));
        menu.Hide();
        // The pause copy's row follows the title copy's change, and the saved text holds the pair
        // "colorblind":1.
        Assert.Equal(1, view.opt_Colorblind.currentIndex);
        Assert.Contains("\"colorblind\":1", File.ReadAllText(Path.Combine(DataPath, "saves", "settings.dat")));
    }

    /// <summary>
    /// Vibration goes to "Still" and brightness 5→4 before the reset. Refusing keeps both and
    /// clears OnAccept. Accepting brings back the Enum and Slider defaults (Rumble, 5, gamma w
    /// -0.2) and clears both callbacks.
    /// </summary>
    [Fact]
    public void SettingsReset_RefusedKeepsValues_AcceptedRestoresAndAppliesDefaults()
    {
        var (view, gamma) = SettingsScreen.Start();
        SettingsScreen.Open(view);
        SettingsScreen.Press(view.opt_Vibration, true);
        SettingsScreen.Press(view.opt_Brightness, false);
        view.ResetDefaultGAME();
        SettingsScreen.Answer(false);
        Assert.Null(view.popup.OnAccept);
        Assert.Equal("Still", view.opt_Vibration.value.text);
        Assert.Equal(4, view.opt_Brightness.currentvalue);

        view.ResetDefaultGAME();
        SettingsScreen.Answer(true);
        Assert.Equal("Rumble", view.opt_Vibration.value.text);
        Assert.True(PersistentScene.Global.VIBRATION.doVibration);
        Assert.Equal("5", view.opt_Brightness.value.text);
        Assert.Equal(-0.2f, gamma.gamma.value.w, 3);
        Assert.Null(view.popup.OnAccept);
        Assert.Null(view.popup.OnRefuse);
    }

    /// <summary>
    /// The handler is added before Open and reads the global mouse speed when called, so 6, 5, 4
    /// shows one call per press, made after the new value is stored.
    /// </summary>
    [Fact]
    public void SettingsSlider_OneStepCallsBackOnceWithTheNewValue()
    {
        var (view, _) = SettingsScreen.Start();
        var heard = new List<int>();
        view.OnCameraSpeedChanged += () => heard.Add(PersistentScene.Global.cameraSpeedMouse);
        SettingsScreen.Open(view);
        SettingsScreen.Press(view.opt_CameraSpeedMouse, true);
        SettingsScreen.Press(view.opt_CameraSpeedMouse, false);
        SettingsScreen.Press(view.opt_CameraSpeedMouse, false);
        Assert.Equal(new[] { 6, 5, 4 }, heard);
        Assert.Equal("4", view.opt_CameraSpeedMouse.value.text);
    }

    // The title menu's copy tells no camera of its changes: the camera picks up the speed of the device in use itself.
    [Fact]
    public void CameraSpeed_ControllerSpeedFromTheTitleMenuReachesTheCameraWhileThePadIsInUse()
    {
        // Runs 2.5s before looking up the camera. One step with the right stick pushed makes the
        // pad the device in use, and the controller-speed press below uses the d-pad. If
        // refreshing the multiplier leaves m_MaxSpeed unchanged, the title copy's change had
        // already reached the camera.
        var (view, _) = SettingsScreen.Start();
        Engine.RunFor(2.5f);
        var speed = UnityEngine.Object.FindObjectOfType<CinemachineFreeLook_InputSwapSpeed>();
        var cam = speed.GetComponent<Cinemachine.CinemachineFreeLook>();
        Engine.SetPadControl("RightStickRight", 1f);
        Engine.Step();
        Engine.SetPadControl("RightStickRight", 0f);
        Engine.Step();
        var menu = SettingsScreen.MainMenuCopy(view);
        SettingsScreen.Open(menu);
        SettingsScreen.Press(menu.opt_CameraSpeedController, true, pad: true);
        Engine.RunFor(0.5f);
        var applied = cam.m_XAxis.m_MaxSpeed;
        speed.ForceRefreshMultiplier(); // what the pause copy's change event applies
        Assert.Equal(cam.m_XAxis.m_MaxSpeed, applied);
    }

    // A first start (no settings file): closing a menu gives back the render pipeline the game started with.
    [Fact]
    public void Quality_AFirstStartGetsItsPipelineBackAfterAMenu()
    {
        // A fresh pipeline asset is installed before Start. Assert.Same checks that the very same
        // object is back after the pause menu opens and closes.
        var project = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
        QualitySettings.renderPipeline = project;
        SettingsScreen.Start();
        PersistentScene.Global.RestoreSettings();
        PersistentScene.Global.UIMANAGER.ShowPause();
        Engine.RunFor(0.5f);
        PersistentScene.Global.UIMANAGER.HidePause();
        Engine.RunFor(0.5f);
        Assert.Same(project, QualitySettings.renderPipeline);
    }

    [Fact]
    public void J7_Language_ChosenInSettingsIsStoredSetAndRefreshesTexts()
    {
        // The listener's event refreshes the vibration row's text and the page title, so French
        // texts appear on those as soon as the language changes.
        var (view, _) = SettingsScreen.Start();
        var global = PersistentScene.Global;
        ListenForLanguageChange listener = null;
        Engine.Build(() =>
        {
            listener = new GameObject("Vibration label").AddComponent<ListenForLanguageChange>();
            listener.OnLanguageChanged = new UnityEvent();
            listener.OnLanguageChanged.AddListener(view.opt_Vibration.RefreshLocalization);
            listener.OnLanguageChanged.AddListener(view.topLevelSubView.RefreshTitle);
        });
        global.UIMANAGER.pauseView.gameObject.SetActive(true); // the settings page is open in the pause view
        SettingsScreen.Open(view);
        Assert.Equal("Rumble", view.opt_Vibration.value.text);

        // Language 0→1 "lang.fr": stored as "fr" in PlayerPrefs and in the dialogue localization,
        // with id 2 picking the French column written by Lay.
        SettingsScreen.Press(view.opt_language, true);
        Assert.Equal("fr", PlayerPrefs.GetString("Language"));
        Assert.Equal("fr", PixelCrushers.DialogueSystem.Localization.language);
        Assert.Equal(2, global.LANGUAGE_ID);
        Assert.Equal("Francais", view.opt_language.value.text);
        Assert.Equal("Vibre", view.opt_Vibration.value.text);
        Assert.Equal("Options", view.tmp_viewTitle.text);
        Assert.Equal("Options", global.UIMANAGER.pauseView.tmp_TitleCenter.text);
        Assert.Equal(2, global.LOCALIZATION.proxy._language);

        // Reset from the title menu's copy: the system language, shown on both copies.
        var menu = SettingsScreen.MainMenuCopy(view);
        SettingsScreen.Open(menu);
        var system = Application.systemLanguage;
        // The system language is put back in finally, so a failing reset cannot leave German in
        // place for later tests.
        try
        {
            Application.systemLanguage = SystemLanguage.German;
            menu.ResetDefaultLANGUAGE();
        }
        finally { Application.systemLanguage = system; }
        // German is index 3 in Lay's list (en, fr, es, de, zh), and both copies are expected to
        // show it.
        Assert.Equal("de", PlayerPrefs.GetString("Language"));
        Assert.Equal(3, view.opt_language.currentIndex);
        Assert.Equal(3, menu.opt_language.currentIndex);
        Assert.Equal("German", menu.opt_language.value.text);
        Assert.True(menu.changedSettings);
    }

    [Fact]
    public void J8_Vibration_RumblesTheActiveDeviceAsTheSettingAllows()
    {
        // Small vibration is set to intensity 0.3 for 0.5s, so the pad stops before the 0.6s wait
        // ends. Once the row is set to "Still", another small vibration must leave the pad's
        // vibration count unchanged.
        var (view, _) = SettingsScreen.Start();
        var vibration = PersistentScene.Global.VIBRATION;
        vibration.smallVibration.intensity = 0.3f;
        vibration.smallVibration.duration = 0.5f;
        VibrationListener listener = null;
        Engine.Build(() => listener = new GameObject("Door").AddComponent<VibrationListener>());
        var pad = new InputDevice("Pad", InputDeviceStyle.PlayStation4);
        InputManager.ActiveDevice = pad;

        listener.DoSmallVibration();
        Engine.Step();
        Assert.Equal(0.3f, pad.LastVibrationLeft, 3);
        Assert.Equal(0.3f, pad.LastVibrationRight, 3);
        Engine.RunFor(0.6f);
        Assert.False(pad.IsVibrating);

        listener.DoVibration();
        Engine.Step();
        Assert.Equal(0.1f, pad.LastVibrationLeft, 3);
        Engine.RunFor(0.8f);
        Assert.False(pad.IsVibrating);

        SettingsScreen.Open(view);
        SettingsScreen.Press(view.opt_Vibration, true);
        int count = pad.VibrationCount;
        listener.DoSmallVibration();
        Engine.RunFor(0.2f);
        Assert.Equal(count, pad.VibrationCount);
    }

    // Each remaining row, pressed once: what it applies, now and again after a new start restores the file.
    static (SettingMenuOption row, bool right, Func<bool> applied)[] Rows(UI_SettingViewManager v)
    {
        // Each entry is a row, the direction of its single press, and a check of the effect. Left
        // is used where the default sits at the top: VSync 1→0, quality 2→1, volumes 10→9. The
        // mixer helper yields NaN for a missing parameter, so its -8 comparison fails instead of
        // passing by accident.
        var g = PersistentScene.Global;
        Func<string, float> mixer = name => v.masterMixer.GetFloat(name, out var db) ? db : float.NaN;
        return new (SettingMenuOption, bool, Func<bool>)[]
        {
            (v.opt_InvertX, true, () => g.INVERTCAMX),
            (v.opt_HideClues, true, () => g.UIMANAGER.hideClueAnswers),
            (v.opt_AutoClimb, true, () => g.PLAYER.AutoClimbMode),
            (v.opt_ObjectiveMarker, true, () => g.UIMANAGER.hideObjectiveMarker),
            (v.opt_Colorblind, true, () => Shader.GetGlobalFloat("_COLORBLIND") == 1f),
            (v.opt_VSync, false, () => QualitySettings.vSyncCount == 0),
            (v.opt_aliasing, true, () => !g.cam.allowMSAA),
            (v.opt_quality, false, () => QualitySettings.renderPipeline.name == "med"),
            (v.opt_CameraSpeedController, true, () => g.cameraSpeedController == 6),
            (v.opt_soundsVol, false, () => mixer("MasterSound") == -8f && v.currentMasterSoundVal == -8f),
            (v.opt_musicVol, false, () => mixer("MasterMusic") == -8f),
            (v.opt_ambienceVol, false, () => mixer("MasterAmbiance") == -8f),
        };
    }

    /// <summary>
    /// Restores first on a fresh start, presses each row once, then fullscreen 0→1 (borderless
    /// window) and resolution left to 1600x900. After Hide and a new session, the same checks run
    /// against the new view.
    /// </summary>
    [Fact]
    public void SettingsRows_EachAppliesItsSetting_ANewStartAppliesThemAgain()
    {
        var (view, _) = SettingsScreen.Start();
        PersistentScene.Global.RestoreSettings();
        Engine.Step(); Engine.Step();
        SettingsScreen.Open(view);
        // Rows is rebuilt at each use, so its checks always read the current view and session.
        foreach (var (row, right, _) in Rows(view)) SettingsScreen.Press(row, right);
        SettingsScreen.Press(view.opt_FullScreen, true);
        SettingsScreen.Press(view.screenResOptions, false);
        Assert.All(Rows(view), r => Assert.True(r.applied(), r.row.name));
        Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
        Assert.Equal("1600x900", view.screenResOptions.value.text);
        Assert.Equal(1600, Screen.width);
        view.Hide();

        NewSession();
        (view, _) = SettingsScreen.Start();
        PersistentScene.Global.RestoreSettings();
        Engine.RunFor(0.1f);
        Assert.All(Rows(view), r => Assert.True(r.applied(), r.row.name));
        Assert.Equal(1, view.opt_FullScreen.currentIndex);
        Assert.Equal(1, view.screenResOptions.currentIndex);
        Assert.Equal((1600, FullScreenMode.FullScreenWindow), (Screen.width, Screen.fullScreenMode)); // the player keeps the screen's own
    }
}
