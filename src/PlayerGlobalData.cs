/*
 * Acts as the single persistent hub for the game. It holds references to the managers, the player
 * and the UI, along with run-wide values: energy, happiness, upgrades, story flag, save slot and
 * game state. Awake makes one surviving instance and subscribes to scene load and unload events.
 * The save system's scene-loaded callback then switches between menu, loading-screen and town
 * modes by build index. Energy, happiness and the story flag are mirrored into Dialogue System Lua
 * variables, so saving and loading a slot carries them. Achievement stat updates are buffered and
 * flushed from Update rather than sent on every pickup.
 */
using UnityEngine;
using Cinemachine;
using Sirenix.OdinInspector;
using TMPro;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.Audio;

public class PlayerGlobalData : MonoBehaviour
{
    public GameSettingsSaver settingStorer;
    public Camera cam;

    public GameObject dialogueManager;

    /// <summary>
    /// Backing field for Instance. Awake sets it to the first instance and leaves it unchanged when
    /// a later copy appears.
    /// </summary>
    static PlayerGlobalData _instance;

    public PixelCrushers.TextTable GlobalTextTable;
    public PixelCrushers.TextTable AlertTable;

    public TownZone CurrentZone;

    [FoldoutGroup("Scene Refs")]
    public TextMeshProUGUI TMP_ZoneName;
    [FoldoutGroup("Scene Refs")]
    public TextMeshProUGUI TMP_TownLevel;
    [HideInInspector]
    public bool firstLaunch = true;
    /// <summary>
    /// Kept between 0 and 999 by both CollectEnergy overloads, copied into the Lua variable
    /// "Energy", and read back from Lua by LoadData.
    /// </summary>
    public int ENERGY = 25;
    /// <summary>
    /// Copied into the Lua variable "Happiness" on every change and read back from Lua by LoadData.
    /// </summary>
    public int HAPPINESS;

    /// <summary>
    /// LoadData recomputes both power flags from the story flag: shock from 2 upwards, electric
    /// mode from 5 upwards.
    /// </summary>
    public bool pwr_ElectrickShock = true;
    public bool pwr_ElectrickMode = true;

    [FoldoutGroup("Upgrade Data")]
    public ItemShopData upg_mapEast;
    [FoldoutGroup("Upgrade Data")]
    public ItemShopData upg_mapNorth;
    [FoldoutGroup("Upgrade Data")]
    public ItemShopData upg_mapWest;
    [FoldoutGroup("Upgrade Data")]
    public ItemShopData upg_mapSouth;
    [FoldoutGroup("Upgrade Data")]
    public ItemShopData upg_photo;
    [FoldoutGroup("Upgrade Data")]
    public ItemShopData upg_stamps;
    [FoldoutGroup("Upgrade Data")]
    public ItemShopData upg_radar;
    [FoldoutGroup("Upgrade Data")]
    public ItemShopData upg_teleport1;
    [FoldoutGroup("Upgrade Data")]
    public ItemShopData upg_teleport2;
    [FoldoutGroup("Upgrade Data")]
    public ItemShopData upg_sprint;
    [FoldoutGroup("Upgrade Data")]
    public ItemShopData upg_golden;

    [FoldoutGroup("Upgrade Data")]
    public ItemShopData upg_clue;

    [FoldoutGroup("global SAVERS")]
    public PixelCrushers.LightbulbsSaver saver_lightbulbs;
    [FoldoutGroup("global SAVERS")]
    public PixelCrushers.AchievementProgressSaver saver_achievements;
    [FoldoutGroup("global SAVERS")]
    public PixelCrushers.PlayerUpgradesSaver saver_ugprades;
    [FoldoutGroup("global SAVERS")]
    public PixelCrushers.HatsSaver saver_hats;
    public bool ShowBlockControlLogs;
    //internal data
    public bool hasTeleported;
    public bool hasStarted;
    public GameSummarySaver.Data summaryData;
    public string lastCheckpoint = "";

    public bool ControllerInputs = true;
    public ControlsType ActiveDevice = ControlsType.xbox;

    [HideInInspector]
    public int cameraSpeedController = 70;
    [HideInInspector]
    public int cameraSpeedMouse = 70;
    public enum GameState
    {
        Pause,
        Game,
        DemoControls,
        DemoIntro,
        cutscene,
        map,
        photo,
        shop
    }

    /// <summary>
    /// Story flag values the music follows: SR_ and EG_ are values of the main "StoryFlag" Lua
    /// variable, the others values of "West.StoryFlag" (see West_StoryFlow).
    /// </summary>
    public enum StoryFlag
    {
        /// <summary>
        /// SR_Opening and NormalPreKibblin both have the value 0, so converting 0 to this enum
        /// cannot tell them apart.
        /// </summary>
        SR_Opening = 0,
        EG_Kidive_Intro_4 = 4,
        NormalPreKibblin = 0,
        WG_First_Meet_Kibblin = 1,
        WG_Complete_WestJill_fetch = 2,
        SavedKibblinFromWest = 9
    }


    /// <summary>
    /// Cached copy of the Lua "StoryFlag". It is only refreshed when GetStoryFlag runs, so code
    /// that reads it directly sees the last fetched value.
    /// </summary>
    [ReadOnly]
    public int CurrentStoryFlag;

    /// <summary>
    /// The order is significant: OnUpgradeApplied copies slots 0 to 11 into the named upg_ fields
    /// by position, so the array needs at least 12 entries in that order.
    /// </summary>
    public ItemShopData[] upgrades;

    public Minigame currentMinigame;

    public bool isInTrackingView;

    public CustomLuaFunctions customLuaFunctions;

    public UnityEngine.Playables.PlayableDirector currentTimelineCutscene;
    public SceneFogAnim sceneFogAnim;

    /// <summary>
    /// TRUE only in Newgame in menu. Once they open save file, set to FALSE. (Used for popup messages)
    /// </summary>
    public bool isNewGame;

    public bool hasCompletedGame;

    /// <summary>
    /// Play time in seconds.
    /// </summary>
    public float playTime;
    [HideInInspector]
    public System.DateTime startPlayTime;

    int _currentSlot;
    public int currentSaveSlot
    {
        get { return _currentSlot; }
        set { _currentSlot = value; }
    }

    public static PlayerGlobalData Instance
    {
        get { return _instance; }
    }


    public bool inMenuScene = true;

    #region access point
    public MousePlayerController PLAYER;

    public UI_Manager UIMANAGER;
    public UI_SettingViewManager SETTINGS;
    public LightbulbsManager LIGHTBULBS;
    public MusicManager MUSIC;
    public NotesManager NOTES;
    public LocalizationManager LOCALIZATION;
    public VibrationManager VIBRATION;
    public GamePromptsController PROMPTS;
    public TutorialPopUpManager TUTORIALS;
    public QualityManager QUALITY;
    public AchievementsManager ACHIEVEMENTS;
    public HatsManager HATS;

    public bool UsingKeyboard;

    NeighborhoodManager _neighb;
    /// <summary>
    /// Lazy lookup. If the cached manager is null, each get searches the scenes with
    /// FindObjectOfType, and returns null again when none exists. Setting it to null forces a fresh
    /// search on the next get.
    /// </summary>
    public NeighborhoodManager _neighborhoodManager
    {
        get
        {
            if (_neighb != null)
            {
                return _neighb;
            }
            else
            {
                _neighb = FindObjectOfType<NeighborhoodManager>();
                return _neighb;
            }
        }
        set { _neighb = value; }
    }

    #endregion

    public GameState GAMESTATE;

    public PixelCrushers.TextTable spiritboxKeywords;

    public bool INVERTCAMY;
    public bool INVERTCAMX;

    /// <summary>
    /// Not stored here; each read asks LocalizationManager, so LOCALIZATION must be assigned before
    /// this is used.
    /// </summary>
    public int LANGUAGE_ID
    {
        get { return LOCALIZATION.GetLanguageIndex(); }
    }

    // *GLOBAL EVENT FOR TOWN CHANGE*

    public Action<NeighborhoodManager> OnZoneEntered;
    public Action OnZoneExit;

    [HideInInspector]
    public System.DateTime lastSavetime;

    public DialogueSystemTrigger westCheat;

    public bool inShop;
    public bool isInLoading;

    /// <summary>
    /// Raised only when hasStarted goes from false to true on entering a town scene. Returning to
    /// the menu scene clears hasStarted, so it fires again for the next run.
    /// </summary>
    public Action GameStarted;
    public bool goingBackToTitle;
    /// <summary>
    /// Seconds accumulated since the last achievement flush in Update; reset to 0 whenever a flush
    /// check passes.
    /// </summary>
    private float achieveBufferFlushTime;
    /// <summary>
    /// Energy gained but not yet reported to achievement stats; UpdateEnergyAchievement sends it
    /// and sets it back to 0.
    /// </summary>
    private int EnergyAchievementBuffer;

    /// <summary>
    /// The savers are disabled and menu mode is set before the singleton check, so a duplicate copy
    /// runs these steps too before it is destroyed.
    /// </summary>
    public void Awake()
    {
        if (settingStorer == null)
        {
            Debug.LogError("settings Storer not assing");
        }


        inMenuScene = true;
        DisableGlobalSavers();


        // Only the first instance survives scene changes; any later one destroys its own
        // GameObject.
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }

        dialogueManager.SetActive(true);

        // The save system's scene-loaded event drives the mode switching in
        // SaveSystem_sceneLoaded. Unloading the loading scene (index 7) ends loading through
        // SceneManager_sceneUnloaded.
        PixelCrushers.SaveSystem.sceneLoaded += SaveSystem_sceneLoaded;

        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        SceneManager.sceneUnloaded += SceneManager_sceneUnloaded;

        // Starting in any scene other than "MainMenu" goes straight to Game state; the menu starts
        // in Pause.
        if (SceneManager.GetActiveScene().name != "MainMenu")
        {
            GAMESTATE = GameState.Game;
        }
        else
        {
            GAMESTATE = GameState.Pause;
        }

        startPlayTime = System.DateTime.Now;
    }


    /// <summary>
    /// Resets player, music and UI state that would otherwise carry over from the current run into
    /// the title screen. goingBackToTitle stays true until SaveSystem_sceneLoaded sees the menu or
    /// a town scene load.
    /// </summary>
    public void GoBackToTitle()
    {
        DisableGlobalSavers();

        PLAYER.ForceCancelLumionCall();


        if (PLAYER.isInSewers)
        {
            PLAYER.ExitSewer();
        }

        PLAYER.movementSpeed = PLAYER.initSpeed;
        PLAYER.EndSprint();
        PLAYER.SetPlayerShaderEletrik(false,"exit to title");


        // GetStoryFlag rereads Lua here. Electric mode is only exited past story flag 4, even if
        // the player's ElectrickMode is set earlier.
        if (GetStoryFlag() > 4 && PLAYER.ElectrickMode)
        {
            PLAYER.ExitEletricMode();
        }

        MUSIC.StopCutsceneMusicNoResume();

        // Clears the cached manager so the lazy getter searches again in the next town.
        _neighborhoodManager = null;

        playTime = 0;
        goingBackToTitle = true;
        UIMANAGER.gameView.HideCamBlock();
        UIMANAGER.gameView.ShowRadarEquipped(false);
        UIMANAGER.blockAllMenus = false;
        UIMANAGER.forceHideQuestTrackingText = false;
        UIMANAGER.CancelInvoke("showQuestNotification");
        UIMANAGER.gameView.questStartEndNotification.CancelInvoke();
        UIMANAGER.gameView.questStartEndNotification.Hide();
        UIMANAGER.pauseView.questView.OnUntrack();
        PLAYER.isBetweenNeibghs = false;


        if (CurrentZone == TownZone.South && CurrentStoryFlag < 3) //force dry materials at start
        {
            FindObjectOfType<South_StoryFlow>().SetMaterialsDry();
            Debug.Log("Force Materials dry");
        }
    }

    /// <summary>
    /// Copies the upgrades array into the named fields by index, for example slot 9 becomes
    /// upg_radar. It then pushes radar and golden-skin state to the UI and the player.
    /// </summary>
    public void OnUpgradeApplied()
    {
        upg_clue = upgrades[0];
        upg_mapSouth = upgrades[1];
        upg_mapEast = upgrades[2];
        upg_photo = upgrades[3];
        upg_teleport1 = upgrades[4];
        upg_mapNorth = upgrades[5];
        upg_stamps = upgrades[6];
        upg_sprint = upgrades[7];
        upg_mapWest = upgrades[8];
        upg_radar = upgrades[9];
        upg_golden = upgrades[10];
        upg_teleport2 = upgrades[11];

        UIMANAGER.gameView.ShowRadarEquipped(upg_radar.equipped);
        // Uses the cached CurrentStoryFlag, not a fresh Lua read. The golden skin is only applied
        // after story flag 3.
        if (CurrentStoryFlag > 3)
        {
            PLAYER.OnGoldenSkinEquipped(upg_golden.equipped);
        }
    }


    /// <summary>
    /// hasCompletedGame is set before SaveData, so the completion is in the saved slot. The staff
    /// roll scene is added on top of the loaded scenes rather than replacing them.
    /// </summary>
    public void LoadCreditScenes()
    {
        hasCompletedGame = true;
        ACHIEVEMENTS.UnlockUniqueAchievement(ACHIEVEMENTS.ach_quest001);
        SaveData();
        SceneManager.LoadScene("UI_StaffRoll", LoadSceneMode.Additive);
    }

    /// <summary>
    /// SaveSystem.sceneLoaded callback
    /// </summary>
    /// <param name="sceneIndex">Scene index</param>
    void SaveSystem_sceneLoaded(string sceneName, int sceneIndex)
    {
        // Build indexes decide the mode: 2 is the menu, 7 the loading screen, and 3 to 6 the town
        // scenes. Any other index changes nothing here.
        var newScene = SceneManager.GetSceneByName(sceneName);
        if (sceneIndex == 2)
        {
            hasStarted = false;
            inMenuScene = true;
            goingBackToTitle = false;
            SceneManager.SetActiveScene(newScene);
        }

        if (sceneIndex == 7)
        {
            LoadingScreenStart();
            inMenuScene = true;
        }

        if (sceneIndex == 3
            || sceneIndex == 4
            || sceneIndex == 5
            || sceneIndex == 6)
        {
            // lastSavetime starts counting from the first town entry of a run, so GetLastTimeSave
            // measures from there until the first save.
            if (!hasStarted)
            {
                hasStarted = true;
                lastSavetime = DateTime.Now;
                GameStarted?.Invoke();
            }
            goingBackToTitle = false;
            inMenuScene = false;
            SceneManager.SetActiveScene(newScene);
            // Town scene names map to zones in GetTownFromScene; an unmatched name counts as
            // South.
            CurrentZone = GetTownFromScene(newScene);
            // The manager is fetched from the newly active scene before OnZoneEntered fires, so
            // listeners receive the new town's manager.
            _neighborhoodManager = FindObjectOfType<NeighborhoodManager>();

            EnableGlobalSavers();
            OnZoneEntered?.Invoke(_neighborhoodManager);
            if (CurrentZone == TownZone.South && !isNewGame)
            {
                var n = _neighborhoodManager.GetComponent<South_StoryFlow>();
            }
        }
    }

    /// <summary>
    /// Disables the persistent camera during the load, then asks Unity to free assets no longer
    /// referenced.
    /// </summary>
    public void loadEnterSceneSTART()
    {
        Debug.Log("---- loadEnterSceneSTART ----");
        cam.enabled = false;
        Resources.UnloadUnusedAssets();
    }

    public void loadEnterSceneEND()
    {

        Debug.Log("---- loadEnterSceneEND ----");
        cam.enabled = true;
        isInLoading = false;
        // Fades the mixer's "MasterSound" back to the stored setting over 2.5 seconds.
        // SetUpdate(true) lets the tween run while time is scaled or paused.
        SETTINGS.masterMixer.DOSetFloat("MasterSound", SETTINGS.currentMasterSoundVal, 2.5f).SetUpdate(true);

        // Player, notes and neighborhood follow-up only run when the loaded scene is a town, as
        // decided by SaveSystem_sceneLoaded.
        if (!inMenuScene)
        {
            PLAYER.OnLoadingOver();
            NOTES.RefreshNotePersistentNotif();
            if (_neighborhoodManager != null)
            {
                _neighborhoodManager.EnterSceneLoadDone();
            }
            // hasTeleported is consumed once here, so TeleportDone runs once per teleport that set
            // it.
            if (hasTeleported)
            {
                hasTeleported = false;
                PLAYER.TeleportDone();
            }
        }
    }

    public void loadLeaveSceneSTART()
    {
        Debug.Log("---- loadLeaveSceneSTART ----");
        float v;
        // The fade to -100 only starts if the mixer exposes "MasterSound"; loadEnterSceneEND later
        // tweens it back up.
        if (SETTINGS.masterMixer.GetFloat("MasterSound", out v))
        {
            DOTweenModuleAudio.DOSetFloat(SETTINGS.masterMixer, "MasterSound", -100f, 2.5f).SetUpdate(true); ;
        }

    }
    public void loadLeaveSceneEND()
    {
        Debug.Log("---- loadLeaveSceneEND ----");
    }

    /// <summary>
    /// Clears every upgrade's purchase and equip state. Items costing 0 lightbulbs stay revealed
    /// and clue upgrades are hidden. It then resets the save system's game state and zeroes energy,
    /// happiness and play time, both in fields and in Lua.
    /// </summary>
    public void NewGameResetValues()
    {
        Debug.Log("***RESET GAME VALUES***");
        hasTeleported = false;

        for (int i = 0; i < Instance.upgrades.Length; i++)
        {
            Instance.upgrades[i].purchased = false;
            Instance.upgrades[i].equipped = false;
            // Example: an upgrade with PriceLightbulb 0 starts revealed, while one priced 5 starts
            // unrevealed until the lightbulb count makes it available.
            if (Instance.upgrades[i].PriceLightbulb == 0)
            {
                Instance.upgrades[i].isRevealed = true;
            }
            else
            {
                Instance.upgrades[i].isRevealed = false;
            }

            // Only clue upgrades are hidden here; hidden is not reset to false for the others.
            if (Instance.upgrades[i].isClueUpgrade)
            {
                Instance.upgrades[i].hidden = true;
            }
        }

        PixelCrushers.SaveSystem.ResetGameState();

        playTime = 0;
        HAPPINESS = 0;
        ENERGY = 0;

        // The Lua copies are zeroed too, because LoadData reads energy and happiness from Lua
        // rather than from these fields.
        DialogueLua.SetVariable("Happiness", 0);
        DialogueLua.SetVariable("Energy", 0);

        UIMANAGER.gameView.UpdateEnergyCountNoAnim();

    }


    /// <summary>
    /// SceneManager.loadSceneAsync and SceneManager.loadScene callback
    /// </summary>
    void SceneManager_sceneLoaded(Scene newScene, LoadSceneMode loadMode)
    {
    }

    void IntroCutscene()
    {
    }

    /// <summary>
    /// Loading starts when scene 7 is loaded; isInLoading is cleared by loadEnterSceneEND, not by
    /// LoadingScreenEnd.
    /// </summary>
    public void LoadingScreenStart()
    {
        print("LOADING START");
        isInLoading = true;

    }

    public void LoadingScreenEnd()
    {
        print("LOADING END");
    }





    /// <summary>
    /// SceneManager.sceneUnloaded callback
    /// </summary>
    void SceneManager_sceneUnloaded(Scene oldScene)
    {
        Debug.Log("Unloaded Scene : " + oldScene.name);

        // Only the loading scene (build index 7) ends the loading screen; other unloads are just
        // logged.
        if (oldScene.buildIndex == 7)
        {
            LoadingScreenEnd();
        }
    }


    /// <summary>
    /// Flushes buffered achievement stats at most about every 2 seconds, or at once when the
    /// player's squeak buffer reaches 100. When the check passes the timer resets even if nothing
    /// was buffered.
    /// </summary>
    public void Update()
    {
        if (achieveBufferFlushTime >= 2f || PLAYER.SqueakBuffer >= 100)
        {
            achieveBufferFlushTime = 0;
            if (EnergyAchievementBuffer > 0)
            {
                UpdateEnergyAchievement();
            }
            if (PLAYER.SqueakBuffer > 0)
            {
                PLAYER.UpdateSqueakAchievement();
                return;
            }
        }
        else
        {
            achieveBufferFlushTime += Time.deltaTime;
        }
    }


    /// <summary>
    /// Adds one energy, updates the UI and Lua, notifies the player, and buffers one unit for the
    /// achievement flush in Update.
    /// </summary>
    public void CollectEnergy()
    {
        ENERGY += 1;
        ENERGY = Mathf.Clamp(ENERGY, 0, 999);
        UIMANAGER.gameView.UpdateEnergyCount();
        DialogueLua.SetVariable("Energy", ENERGY);
        PLAYER.CollectEnergy();
        EnergyAchievementBuffer++;
    }

    /// <summary>
    /// Example: ENERGY 998 plus 5 gives 1003, clamped to 999, yet the achievement buffer still
    /// grows by 5. A negative amount lowers ENERGY, stopping at 0, and leaves the buffer alone.
    /// </summary>
    public void CollectEnergy(int amount)
    {
        ENERGY += amount;
        ENERGY = Mathf.Clamp(ENERGY, 0, 999);
        UIMANAGER.gameView.UpdateEnergyCount();
        DialogueLua.SetVariable("Energy", ENERGY);
        if (amount > 0)
        {
            EnergyAchievementBuffer += amount;
        }
    }

    /// <summary>
    /// Adds the buffer to the overall energy stat and to the stat of the current zone. Hub or any
    /// unlisted zone only counts toward the overall stat.
    /// </summary>
    public void UpdateEnergyAchievement()
    {
        ACHIEVEMENTS.AddIntStat(ACHIEVEMENTS.stat_energy, EnergyAchievementBuffer);
        switch (CurrentZone)
        {
            case TownZone.North:
                ACHIEVEMENTS.AddIntStat(ACHIEVEMENTS.stat_northEnergy, EnergyAchievementBuffer);
                break;
            case TownZone.East:
                ACHIEVEMENTS.AddIntStat(ACHIEVEMENTS.stat_eastEnergy, EnergyAchievementBuffer);
                break;
            case TownZone.West:
                ACHIEVEMENTS.AddIntStat(ACHIEVEMENTS.stat_westEnergy, EnergyAchievementBuffer);
                break;
            case TownZone.South:
                ACHIEVEMENTS.AddIntStat(ACHIEVEMENTS.stat_southEnergy, EnergyAchievementBuffer);
                break;
        }
        EnergyAchievementBuffer = 0;
    }

    /// <summary>
    /// Every happiness pickup also raises the Lumion camera priority, starts the player's help
    /// animation and saves the slot right away.
    /// </summary>
    public void CollectHappiness()
    {
        HAPPINESS += 1;
        UIMANAGER.gameView.Happiness.GetHappiness();
        DialogueLua.SetVariable("Happiness", HAPPINESS);
        PLAYER.LumionCam.Priority = 950;
        StartCoroutine(PLAYER.CallLumionHelpAnimated(209));
        SaveData();
    }


    public void UI_UpdateZoneName()
    {
        TMP_ZoneName.text = _neighborhoodManager.GetLocalizedName();
    }

    /// <summary>
    /// Clears the active minigame, then restores zone detection, the selector and the follower flag
    /// on the player.
    /// </summary>
    public void CancelMinigame()
    {
        currentMinigame = null;
        UIMANAGER.gameView.HideMinigameObjective();
        PLAYER.RefreshZoneDetection();
        PLAYER.EnableSelector();
        PLAYER.UpdateKibblinFollowingVar(false);
    }



    /// <summary>
    /// Unknown scene names fall back to South rather than failing.
    /// </summary>
    TownZone GetTownFromScene(Scene scene)
    {
        if (scene.name == "GYM_SOUTH")
        {
            return TownZone.South;
        }
        if (scene.name == "GYM_NORTH")
        {
            return TownZone.North;
        }
        if (scene.name == "GYM_EAST")
        {
            return TownZone.East;
        }
        if (scene.name == "GYM_WEST")
        {
            return TownZone.West;
        }
        return TownZone.South;
    }

    public string GetSceneFromTown(TownZone town)
    {
        switch (town)
        {
            // Hub has no scene of its own here and resolves to the South scene, as does any
            // unlisted zone.
            case TownZone.Hub:
                return "GYM_SOUTH";

            case TownZone.North:
                return "GYM_NORTH";

            case TownZone.East:
                return "GYM_EAST";

            case TownZone.West:
                return "GYM_WEST";

            case TownZone.South:
                return "GYM_SOUTH";
        }

        return "GYM_SOUTH";
    }

    /// <summary>
    /// Stamps lastSavetime, writes the current slot through the save system and shows the autosave
    /// indicator.
    /// </summary>
    public void SaveData()
    {
        Debug.Log("SAVE DATA");
        lastSavetime = System.DateTime.Now;
        PixelCrushers.SaveSystem.SaveToSlot(currentSaveSlot);
        UIMANAGER.ShowAutoSaveProgress();
    }

    /// <summary>
    /// Performs the same steps as SaveData.
    /// </summary>
    public void FORCESave()
    {
        Debug.Log("FORCE SAVE DATA");
        lastSavetime = System.DateTime.Now;
        PixelCrushers.SaveSystem.SaveToSlot(currentSaveSlot);
        UIMANAGER.ShowAutoSaveProgress();
    }

    /// <summary>
    /// Reads "StoryFlag" from Lua and refreshes the CurrentStoryFlag cache as a side effect.
    /// </summary>
    public int GetStoryFlag()
    {
        CurrentStoryFlag = DialogueLua.GetVariable("StoryFlag").AsInt;
        return CurrentStoryFlag;
    }

    /// <summary>
    /// Restores the slot into the save system and Lua, then applies the four global savers from the
    /// raw slot data by key. Finally it derives isNewGame and the power flags from the story flag.
    /// </summary>
    public void LoadData()
    {
        PixelCrushers.SaveSystem.LoadFromSlot(currentSaveSlot);

        // Energy and happiness come from Lua after the slot is loaded, so the fields match what
        // was saved.
        ENERGY = DialogueLua.GetVariable("Energy").AsInt;
        HAPPINESS = DialogueLua.GetVariable("Happiness").AsInt;

        UIMANAGER.gameView.UpdateEnergyCount();


        // Each saver follows the same rule. Stored text that deserializes is applied; an empty
        // entry resets the saver through OnRestartGame; text that deserializes to null is ignored.
        if (PixelCrushers.SaveSystem.storer.HasDataInSlot(currentSaveSlot))
        {
            var slotData = PixelCrushers.SaveSystem.storer.RetrieveSavedGameData(currentSaveSlot);

            string achievementsSaverData = slotData.GetData("achievementsProgress");
            if (!string.IsNullOrEmpty(achievementsSaverData))
            {
                var hhc = PixelCrushers.SaveSystem.Deserialize<PixelCrushers.AchievementProgressSaver.achievementStatsData>(achievementsSaverData);
                if (hhc != null)
                {
                    this.saver_achievements.ApplyData(achievementsSaverData);
                }
            }
            else
            {
                saver_achievements.OnRestartGame();
            }

            string lightbulbsData = slotData.GetData("lightbulbsData");
            if (!string.IsNullOrEmpty(lightbulbsData))
            {
                var hhc = PixelCrushers.SaveSystem.Deserialize<PixelCrushers.LightbulbsSaver.LightbulbsSaveData>(lightbulbsData);
                if (hhc != null)
                {
                    this.saver_lightbulbs.ApplyData(lightbulbsData);
                }
            }
            else
            {
                saver_lightbulbs.OnRestartGame();
            }

            string upgradesData = slotData.GetData("PlayerUpgrades");
            if (!string.IsNullOrEmpty(upgradesData))
            {
                var hhc = PixelCrushers.SaveSystem.Deserialize<PixelCrushers.PlayerUpgradesSaver.UpgradeData>(upgradesData);
                if (hhc != null)
                {
                    this.saver_ugprades.ApplyData(upgradesData);
                }
            }
            else
            {
                saver_ugprades.OnRestartGame();
            }

            string hatsData = slotData.GetData("Hats");
            if (!string.IsNullOrEmpty(hatsData))
            {
                var hhc = PixelCrushers.SaveSystem.Deserialize<PixelCrushers.HatsSaver.HatData>(hatsData);
                if (hhc != null)
                {
                    this.saver_hats.ApplyData(hatsData);
                }
            }
            else
            {
                saver_hats.OnRestartGame();
            }
        }

        PLAYER.MouseMaterial_PowerOn();
        int storyFlag = GetStoryFlag();

        // isNewGame is only ever set to true here; a higher flag leaves the current value as it
        // is.
        if (storyFlag <= 0)
        {
            isNewGame = true;
        }

        if (storyFlag >= 5)
        {
            pwr_ElectrickMode = true;
        }
        else
        {
            pwr_ElectrickMode = false;
        }

        if (storyFlag >= 2)
        {
            pwr_ElectrickShock = true;
        }
        else
        {
            pwr_ElectrickShock = false;
        }

    }

    /// <summary>
    /// Returns true when story flag is at least 4 and some upgrade that is not revealed, hidden or
    /// a clue upgrade costs no more than the lightbulbs found.
    /// </summary>
    public bool isUpgradeAvailable()
    {
        int storyFlag = GetStoryFlag();
        if (storyFlag < 4)
        {
            return false;
        }

        for (int i = 0; i < upgrades.Length; i++)
        {
            ItemShopData item = upgrades[i];
            // Example: with 10 lightbulbs found, an unrevealed, non-hidden item priced 8 makes
            // this return true; one priced 12 does not.
            if (item.PriceLightbulb <= LIGHTBULBS.TotalLightbulbsFound()
                && !item.isRevealed
                && !item.hidden
                && !item.isClueUpgrade)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true if Current Zone Map has been purchased.
    /// </summary>
    public bool hasUnlockedCurrentZoneMap()
    {
        // Hub has no map upgrade, so it falls through to false.
        switch (CurrentZone)
        {
            case TownZone.North:
                return upg_mapNorth.purchased;

            case TownZone.East:
                return upg_mapEast.purchased;

            case TownZone.West:
                return upg_mapWest.purchased;

            case TownZone.South:
                return upg_mapSouth.purchased;
        }
        return false;
    }


    public void DisableGlobalSavers()
    {
    }

    public void EnableGlobalSavers()
    {
    }

    /// <summary>
    /// Seconds since the last save, rounded to a whole number but returned as a float.
    /// </summary>
    public float GetLastTimeSave()
    {
        return Mathf.RoundToInt((float)(System.DateTime.Now - lastSavetime).TotalSeconds);
    }

    #region SETTING FUNCTIONS

    /// <summary>
    /// Both setting functions delegate to settingStorer, which Awake expects to be assigned and
    /// logs an error for when it is not.
    /// </summary>
    public void RestoreSettings()
    {
        settingStorer.LoadSettingsData();
    }
    public void SaveSettings()
    {
        settingStorer.RecordData();
    }

    #endregion
}
