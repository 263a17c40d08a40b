/*
 * Copies the settings menu state and the input bindings into a serializable SettingData, stores it
 * as JSON through storer, and restores it later. Screen resolution is kept out of the JSON: its
 * index and the number of resolutions at save time go to PlayerPrefs. Loading applies language and
 * resolution at once. It then waits a frame before restoring the other options and bindings
 * through the settings manager and rebind controller, and one more frame before checking the
 * bindings for corruption. Missing or unreadable data falls back to the default language and
 * resolution.
 */
using UnityEngine;
using PixelCrushers;

public class GameSettingsSaver : MonoBehaviour
{
    public GamePromptsController prompts;
    public SavedGameDataStorer storer;

    public UI_SettingViewManager settingManager;

    public RebindController rebindController;

    /// <summary>
    /// RecordData writes these binding strings only when they are non-empty, so an empty one leaves
    /// SettingData's empty default. ApplyData replaces them only with non-empty saved values.
    /// </summary>
    public string GameBinds = "";
    public string MenuBinds = "";

    public void RecordData()
    {
        Debug.Log("SAVING SETTINGS");

        SettingData Sdata = new SettingData();



        Sdata.invertcamY = settingManager.opt_InvertY.currentIndex;
        Sdata.invertcamX = settingManager.opt_InvertX.currentIndex;
        Sdata.vibrations = settingManager.opt_Vibration.currentIndex;
        Sdata.hideclues =settingManager.opt_HideClues.currentIndex;
        Sdata.autoclimb = settingManager.opt_AutoClimb.currentIndex;
        Sdata.hideobjmarker = settingManager.opt_ObjectiveMarker.currentIndex;

        Sdata.speedcontroller =settingManager.opt_CameraSpeedController.currentvalue;
        Sdata.colorblind =settingManager.opt_Colorblind.currentIndex;
        Sdata.mastervol =settingManager.opt_masterVol.currentvalue;
        Sdata.mastersound =settingManager.opt_soundsVol.currentvalue;
        Sdata.mastermusic =settingManager.opt_musicVol.currentvalue;
        Sdata.masteramb =settingManager.opt_ambienceVol.currentvalue;
        Sdata.brightness =settingManager.opt_Brightness.currentvalue;
        Sdata.controlStyle =settingManager.opt_controlStyle.currentIndex;
        Sdata.speedmouse =settingManager.opt_CameraSpeedMouse.currentvalue;
        Sdata.aliasing =settingManager.opt_aliasing.currentIndex;
        Sdata.quality =settingManager.opt_quality.currentIndex;
        Sdata.vsync =settingManager.opt_VSync.currentIndex;
        Sdata.framerate =settingManager.opt_Framerate.currentIndex;
        Sdata.fullscreen = settingManager.opt_FullScreen.currentIndex;
        // The count is saved with the index so loading can tell whether the list of available
        // resolutions has changed since the save.
        PlayerPrefs.SetInt("current_resolution",settingManager.screenResOptions.currentIndex);
        PlayerPrefs.SetInt("resolutions_count",settingManager.resolutionsCount);


        // Both prompt arrays take the length of gameBindings, so index i in each array refers to
        // the same binding entry.
        Sdata.bindsPromptsKbd = new string[prompts.gameBindings.Length];
        Sdata.bindsPromptsControllers = new string[prompts.gameBindings.Length];
        for(int i = 0 ; i < Sdata.bindsPromptsControllers.Length ; i ++)
        {
            Sdata.bindsPromptsKbd[i] = prompts.gameBindings[i].kbdKeyName;
            Sdata.bindsPromptsControllers[i] = prompts.gameBindings[i].controllerButtonName;
        }
       
        Sdata.languageOptionIndex = PlayerGlobalData.Instance.UIMANAGER.pauseView.settingsView.opt_language.currentIndex;

        if (!string.IsNullOrEmpty(GameBinds))
        {
            Sdata.bindsGame = GameBinds;
        }
        if (!string.IsNullOrEmpty(MenuBinds))
        {
            Sdata.bindsMenu = MenuBinds;
        }

        string json = SaveSystem.Serialize(Sdata);
        storer.StoreSettings(json);
    }



    public void LoadSettingsData()
    {
        ApplyData(storer.RetrieveSettingsData());
    }

    void ApplyData(string s)
    {
        // With no stored data, only the defaults are applied and nothing else is restored.
        if (string.IsNullOrEmpty(s))
        {
            DefaultSettings();
              return;
        }

        // A null result from deserialization is treated the same as having no data.
        SettingData data = SaveSystem.Deserialize<SettingData>(s);

        if (data == null)
        {
            DefaultSettings();
            return;
        }

        if (!string.IsNullOrEmpty(data.bindsGame))
        {
            GameBinds = data.bindsGame;
        }
        if (!string.IsNullOrEmpty(data.bindsMenu))
        {
            MenuBinds = data.bindsMenu;
        }


        // Language is applied at once, not in the delayed coroutine. The option index is copied so
        // the language selector shows the same choice.
        PlayerGlobalData.Instance.LOCALIZATION.OnLanguageChangedFromSettings(data.languageOptionIndex);
        PlayerGlobalData.Instance.UIMANAGER.pauseView.settingsView.opt_language.currentIndex =data.languageOptionIndex; 

        PlayerGlobalData.Instance.UIMANAGER.pauseView.settingsView.opt_FullScreen.currentIndex = data.fullscreen;

        if (PlayerPrefs.HasKey("current_resolution") && PlayerPrefs.HasKey("resolutions_count"))
        {
            int currentRes = PlayerPrefs.GetInt("current_resolution");
            int resolutionscount = PlayerPrefs.GetInt("resolutions_count");

            Debug.Log(string.Format(" Current rest = {0}, res counts = {1}", currentRes, resolutionscount));
            // The resolution list is rebuilt first so its current count can be compared with the
            // saved count. For example, saved index 5 out of 12 entries is restored only if there
            // are still 12; otherwise the default resolution is used.
            PlayerGlobalData.Instance.UIMANAGER.pauseView.settingsView.InitResolutions(false);
            if (resolutionscount == PlayerGlobalData.Instance.UIMANAGER.pauseView.settingsView.resolutionsCount)
            {
                PlayerGlobalData.Instance.UIMANAGER.pauseView.settingsView.screenResOptions.currentIndex = currentRes;
            }
            else
            {
                Debug.Log("res count is different, set default res");
                DefaultResolution();
            }
        }
        else
        {
            Debug.Log("not res pref, set default res + fullscreen");
            DefaultResolution();
        }
        
        StartCoroutine(delayData(data));

    }

    /// <summary>
    /// Resets only language and resolution; every other option keeps its current value.
    /// </summary>
    public void DefaultSettings()
    {
        Debug.Log("Apply Default Settings");
        PlayerGlobalData.Instance.LOCALIZATION.ResetToDefaultLanguage();
      DefaultResolution();
    }

    System.Collections.IEnumerator delayData(SettingData data)
    {
        yield return new WaitForEndOfFrame();
        settingManager.RestoreChanges(data);
        rebindController.OnBindingRestored();
        // Saved prompt names are restored only when the saved controller array matches the current
        // binding count. A save made with a different number of bindings leaves the current names
        // in place.
        if ( data.bindsPromptsControllers != null && data.bindsPromptsControllers.Length == prompts.gameBindings.Length)
        {
            for(int i = 0 ; i < prompts.gameBindings.Length ; i ++)
            {
              
                prompts.gameBindings[i].kbdKeyName = data.bindsPromptsKbd[i];
                prompts.gameBindings[i].controllerButtonName = data.bindsPromptsControllers[i];

            }
        }

        // One more frame passes so the corruption check runs after the restored bindings and
        // prompt names are in place.
        yield return new WaitForEndOfFrame();

        rebindController.CheckForCorruptedBinding();

       
    }




    public void DefaultResolution()
    {
        Debug.Log("set default res");
        // Also reached when the saved resolution count no longer matches, so a changed display
        // gets the default resolution instead of a stale index.
        PlayerGlobalData.Instance.UIMANAGER.pauseView.settingsView.InitResolutions(true);
        PlayerGlobalData.Instance.UIMANAGER.pauseView.settingsView.InitializeResolution(PlayerGlobalData.Instance.UIMANAGER.pauseView.settingsView.defaultResolution,0);
    }

 /// <summary>
 /// The field initializers are the values a new SettingData holds before any field is assigned.
 /// Options are stored as their selectors' integer indices or slider values.
 /// </summary>
 [System.Serializable]
    public class SettingData
    {
        public int invertcamY;
        public int invertcamX;
        public int controlStyle;
        public int vibrations;

        public int quality = 2;
        public int aliasing;

        public int speedmouse = 40;
        public int speedcontroller = 40;

        public int colorblind;
        public int hideclues;
        public int autoclimb;
        public int hideobjmarker ;

        public int mastervol = 100;
        public int mastersound = 100;
        public int mastermusic = 100;
        public int masteramb = 100;

        public int vsync = 1;
        public int framerate = 2;

        public int fullscreen;
        public int brightness = 5;

        public string[] bindsPromptsKbd;
        public string[] bindsPromptsControllers;
        public int languageOptionIndex;

        public string bindsMenu = "";
        public string bindsGame = "";
    }




}
