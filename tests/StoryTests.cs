using System;
using System.Linq;
using System.Reflection;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// J25-J29: the four story chapters and the credits.
public class StoryTests : EngineTest
{
    const string Spirit = "001.The Spirit";

    // The persistent objects, then the town loaded as the game loads it, once its Lua flags are set.
    static T LoadTown<T>(string scene, Func<GameObject, T> build) where T : Component
    {
        // Builds the persistent objects only when none exist, so a reload within one test keeps
        // the same player and global data.
        if (PlayerGlobalData.Instance == null) PersistentScene.Build();
        T flow = null;
        // The builder runs when the scene loads and captures the flow component; if it never runs
        // within the wait below, null is returned.
        Engine.SetSceneBuilder(scene, () => flow = build(new GameObject(scene)));
        SceneManager.LoadScene(scene, LoadSceneMode.Additive);
        Engine.RunFor(0.3f);
        return flow;
    }

    static void UnloadTown(string scene)
    {
        // The unload is asynchronous; the short run lets it finish before a test loads the same
        // scene name again.
        SceneManager.UnloadSceneAsync(scene);
        Engine.RunFor(0.1f);
    }

    // What the save slot holds for a Lua variable, read back the way Continue loads it.
    static int SavedInt(string variable)
    {
        var now = DialogueLua.GetVariable(variable).AsInt;
        // Sentinel value: if the slot does not hold this variable, the read after loading returns
        // -1 instead of the live value, so a missing save cannot pass as a correct one.
        DialogueLua.SetVariable(variable, -1);
        // Loading the slot overwrites every Lua variable it holds, so the live value is captured
        // first and restored afterwards.
        SaveSystem.LoadFromSlot(PersistentScene.Global.currentSaveSlot);
        var saved = DialogueLua.GetVariable(variable).AsInt;
        // Puts the live value back so the rest of the test goes on from the in-memory state and
        // not from the slot.
        DialogueLua.SetVariable(variable, now);
        return saved;
    }

    static South_StoryFlow South(GameObject root)
    {
        var s = root.AddComponent<South_StoryFlow>();
        s.StoryFlag = "StoryFlag"; s.introStoryFlag = "South.IntroFlag"; s.RevealDone = "South.RevealDone";
        s.manager = StoryTown.Add<NeighborhoodManager>(root);
        s.manager.zone = TownZone.South;
        // The statue manager and the lightbulb state are the same component.
        s.statueManager = s.lightbulbState = StoryTown.Add<LightbulbsStatueManager>(root, "Statue");
        s.statueManager.pin = StoryTown.Add<Map.Pins.PinRef>(root, "StatuePin");
        ShopTests.Shop(s.statueManager);
        s.firstIntroAnchor = StoryTown.Add<WireAnchor>(root, "FirstAnchor");
        s.firstIntroAnchor.LinkedAnchor = StoryTown.Add<WireAnchor>(root, "HubAnchor");
        s.EastGatePlank = StoryTown.Add<InteractableElement>(root, "EastGatePlank");
        s.endCutsceneModelController = StoryTown.Add<LilaNoPowers_CutsceneModel>(root, "EndModel");
        var ground = SceneData.Child(root, "Ground").AddComponent<MeshRenderer>();
        ground.sharedMaterial = new Material((Shader)null);
        s.rainMats = new[] { ground };
        StoryTown.Fill(s);
        // These cutscene roots and flows go through StoryTown.Off, so an active one later in a
        // test shows the story flow turned it on.
        StoryTown.Off(s.cutscene_intro, s.cutscene_southReveal, s.cutscene_southRevealPart2, s.cutscene_lightning, s.cutscene_grilledMouse,
            s.cutscene_LumionIntro, s.cutscene_endEject, s.cutscene_westDoor, s.Canvas_ShockEnd, s.AfterReviveGameplay, s.PostGrilledMouseFlow);
        return s;
    }

    /// <summary>
    /// The ground material's _Metallic marks the rain: 0.6 while it rains, 0 once it has stopped.
    /// </summary>
    static float Metallic(South_StoryFlow s) => s.rainMats[0].sharedMaterial.GetFloat("_Metallic");

    [Fact]
    public void J25_SouthStory_TownRestoresItsStageAndTheHappinessStepsAreSaved()
    {
        PersistentScene.Build();
        // StoryFlag 5 with entry 6 active: on load the town completes the quest, fails entry 5 and
        // completes entry 6.
        DialogueLua.SetVariable("StoryFlag", 5);
        QuestLog.SetQuestState(Spirit, QuestState.Active);
        QuestLog.SetQuestEntryState(Spirit, 6, QuestState.Active);

        var south = LoadTown("GYM_SOUTH", South);
        Engine.RunFor(0.5f); // past the statue's start

        Assert.False(south.fx_rain.activeSelf);
        Assert.False(south.RainSound.gameObject.activeSelf);
        Assert.Equal(0f, Metallic(south));
        Assert.True(south.EastGatePlank.colTrigger.enabled);
        Assert.True(south.EastZoneName.activeSelf);
        Assert.False(south.IntroRoot.activeSelf);
        Assert.True(south.westDoor_closed.gameObject.activeSelf);
        Assert.False(south.westDoor_opened.gameObject.activeSelf);
        Assert.Equal(800f, south.manager.musicYTreshold);
        Assert.True(PersistentScene.Global.pwr_ElectrickShock);
        Assert.Equal(QuestState.Success, QuestLog.GetQuestState(Spirit));
        Assert.Equal(QuestState.Failure, QuestLog.GetQuestEntryState(Spirit, 5));
        Assert.Equal(QuestState.Success, QuestLog.GetQuestEntryState(Spirit, 6));

        south.UnlockWestDoor();
        Assert.True(south.cutscene_westDoor.activeSelf);
        Assert.True(PersistentScene.Get<MousePlayerController>().OVERRIDEMOVEMENT);
        // Both happiness dialogues have to finish before the west-door cutscene ends and the
        // player moves again.
        south.NorthHappinessDialogueDone();
        south.WestHappinessReturnedDialogueDone();
        Assert.False(south.cutscene_westDoor.activeSelf);
        Assert.False(PersistentScene.Get<MousePlayerController>().OVERRIDEMOVEMENT);
        Assert.Equal("lilaLumionPos", PersistentScene.Global.lastCheckpoint);
        Assert.Equal(7, SavedInt("StoryFlag"));

        // A reload shows the door state comes from the saved flag 7: the west door is open.
        UnloadTown("GYM_SOUTH");
        south = LoadTown("GYM_SOUTH", South);
        Assert.False(south.westDoor_closed.gameObject.activeSelf);
        Assert.True(south.westDoor_opened.gameObject.activeSelf);
    }

    [Fact]
    public void South_NewGamePlaysTheIntroInTheRainAndItsEndIsSaved()
    {
        var south = LoadTown("GYM_SOUTH", South);
        var player = PersistentScene.Get<MousePlayerController>();

        Assert.True(south.cutscene_intro.activeSelf);
        Assert.True(player.OVERRIDEMOVEMENT);
        Assert.Equal(south.playerstartpos.position, player.transform.position);
        Assert.True(south.fx_rain.activeSelf);
        Assert.Equal(0.6f, Metallic(south));
        Assert.False(south.manager.AutoStartMusic);
        Assert.False(PersistentScene.Global.pwr_ElectrickShock);
        Assert.Equal("Checkpoint_intro", PersistentScene.Global.lastCheckpoint);

        // Set just before IntroCutsceneDone so the test shows the call clears it.
        PersistentScene.Global.isNewGame = true;
        south.IntroCutsceneDone();
        Assert.False(south.cutscene_intro.activeSelf);
        Assert.True(south.IntroVillagers.activeSelf);
        Assert.False(player.OVERRIDEMOVEMENT);
        Assert.False(PersistentScene.Global.isNewGame);
        Assert.Equal(1, SavedInt("South.IntroFlag"));
    }

    [Fact]
    public void South_IntroCheckpointsRestoreTheirStage()
    {
        DialogueLua.SetVariable("South.IntroFlag", 2);
        var south = LoadTown("GYM_SOUTH", South);
        var scarf = south.turnOffAfterScarf;
        // YTreshold is non-public, so it is read by reflection; if the field is renamed, GetField
        // returns null and this line throws instead of failing the assertion.
        Assert.Equal(-50f, typeof(MusicManager).GetField("YTreshold", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PersistentScene.Global.MUSIC)); // roof music all through the intro
        Assert.False(south.cutscene_intro.activeSelf);
        Assert.True(south.fx_rain.activeSelf);
        Assert.Equal(0.6f, Metallic(south));
        Assert.False(south.IntroVillagers.activeSelf);
        Assert.Equal(QuestState.Success, QuestLog.GetQuestState("000.intro"));
        Assert.False(PersistentScene.Global.pwr_ElectrickShock);

        UnloadTown("GYM_SOUTH");
        // IntroFlag 3 is the stage after the grilled mouse: rain gone, shock power granted.
        DialogueLua.SetVariable("South.IntroFlag", 3);
        south = LoadTown("GYM_SOUTH", South);
        Assert.False(south.fx_rain.activeSelf);
        Assert.Equal(0f, Metallic(south));
        Assert.True(PersistentScene.Global.pwr_ElectrickShock);
        Assert.True(south.PostGrilledMouseFlow.activeSelf);
        Assert.True(south.LumionShockTrigger.activeSelf);

        south.firstIntroAnchor.OnAnimExitEnd();
        Assert.True(south.firstIntroAnchor.IsLocked);
        Assert.False(south.firstExitWireCollider.enabled);
        Assert.False(south.PostGrilledMouseFlow.activeSelf);
    }

    [Fact]
    public void South_LightningGrillsTheMouseWhoGetsShockTheAchievementAndASave()
    {
        DialogueLua.SetVariable("South.IntroFlag", 2);
        var south = LoadTown("GYM_SOUTH", South);

        south.StartLightningStrike();
        Assert.True(south.cutscene_lightning.activeSelf);
        Assert.Equal(QuestState.Failure, QuestLog.GetQuestState("000.intro"));
        Assert.Equal(south.grilledMouse_playerPos.position, PersistentScene.Get<MousePlayerController>().transform.position);
        south.LightningStrikeDone();
        // The grilled-mouse cutscene only starts after both the strike end and the deactivation.
        south.DeactivateLightingStrikeCutscene();
        Assert.True(south.cutscene_grilledMouse.activeSelf);
        Assert.False(south.fx_rain.activeSelf);
        Assert.Equal(0f, Metallic(south));
        Assert.True(PersistentScene.Global.pwr_ElectrickShock);
        // Live value only; the slot is checked after the dialogue, by then at 2, with IntroFlag at
        // 3.
        Assert.Equal(1, DialogueLua.GetVariable("StoryFlag").AsInt);

        south.GrilledMouseDone();
        south.GrilledMouseDialogueDone();
        Assert.False(south.cutscene_grilledMouse.activeSelf);
        Assert.Equal(QuestState.Success, QuestLog.GetQuestEntryState(Spirit, 1));
        Assert.True(GalaxyManager.Instance.StatsAndAchievements.GetAchievement(PersistentScene.Get<AchievementsManager>().ach_grilledMouse));
        Assert.Equal("Checkpoint_grilled", PersistentScene.Global.lastCheckpoint);
        Assert.Equal(2, SavedInt("StoryFlag"));
        Assert.Equal(3, SavedInt("South.IntroFlag"));
    }

    [Fact]
    public void South_EndingWaitsForTheLastShockThenRollsTheCredits()
    {
        DialogueLua.SetVariable("StoryFlag", 7);
        var south = LoadTown("GYM_SOUTH", South);
        var player = PersistentScene.Get<MousePlayerController>();

        south.ReturnControlEndingShockPole();
        Assert.True(south.isInEnding);
        Assert.True(south.AfterReviveGameplay.activeSelf);
        Assert.True(PersistentScene.Get<UI_Manager>().blockAllMenus);
        south.OnPoleSocketShocked();
        Assert.Equal(south.lastShock_playerpos.position, player.transform.position);
        Assert.False(PersistentScene.Global.pwr_ElectrickShock);

        south.Maker_PoleReachedWait();
        // The wait after the pole is reached must end before the shock-end canvas shows and the
        // spline stops.
        Engine.RunFor(3.6f);
        Assert.False(player.EletrikSplineFollower.follow);
        Assert.True(south.Canvas_ShockEnd.activeSelf);
        Assert.False(south.cutscene_endEject.activeSelf);
        // One click dismisses the canvas and starts the eject cutscene.
        Engine.SetMouseButton(0, true);
        Engine.RunFor(0.1f);
        Engine.SetMouseButton(0, false);
        Assert.False(south.Canvas_ShockEnd.activeSelf);
        Assert.True(south.cutscene_endEject.activeSelf);

        south.TriggerEndCreditsSeq();
        Engine.RunFor(0.1f);
        Assert.True(SceneManager.GetSceneByName("UI_StaffRoll").isLoaded);
        Assert.True(PersistentScene.Global.hasCompletedGame);

        // Unloading the town lifts the menu block and lets the spline follow again.
        UnloadTown("GYM_SOUTH");
        Assert.False(PersistentScene.Get<UI_Manager>().blockAllMenus);
        Assert.True(player.EletrikSplineFollower.follow);
    }

    [Fact]
    public void J29_Credits_HoldingShockSpeedsUpTheSqueaksShowAndTheEndReturnsToTheTitle()
    {
        PersistentScene.Build();
        // Together with the "{0} squeaks" text below, this should read back as "42 squeaks".
        PersistentScene.Get<AchievementsManager>().current_stat_squeak = 42;
        QuataTro.UI_StaffRoll roll = null;
        Engine.SetSceneBuilder("UI_StaffRoll", () =>
        {
            roll = StoryTown.Add<QuataTro.UI_StaffRoll>(new GameObject("StaffRoll"));
            roll.credittable.SetFieldTextForLanguage("cred.squeaks", PersistentScene.Global.LANGUAGE_ID, "{0} squeaks");
        });
        PersistentScene.Global.LoadCreditScenes();
        Engine.RunFor(0.2f);
        Assert.Equal("UI_StaffRoll", SceneManager.GetActiveScene().name);
        Assert.Equal("42 squeaks", roll.squeakCount.text);

        // A held mouse button alone leaves the time scale at 1; only ActivateSpeedUp sets it to 3.
        Engine.SetMouseButton(0, true);
        Engine.RunFor(0.1f);
        Assert.Equal(1f, Time.timeScale);
        roll.ActivateSpeedUp();
        Engine.RunFor(0.1f);
        Assert.Equal(3f, Time.timeScale);
        Assert.True(roll.skipLabel.gameObject.activeSelf);

        roll.End();
        // Waits up to 5 s for the title scene; the time scale is back at 1 once there.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 5f));
        Engine.RunFor(0.1f);
        Assert.Equal(1f, Time.timeScale);
    }

    static West_StoryFlow West(GameObject root)
    {
        var w = root.AddComponent<West_StoryFlow>();
        w.RevealDone = "West.RevealDone"; w.WestStoryFlag = "West.StoryFlag"; w.Stars = "020.Stars";
        w.manager = StoryTown.Add<NeighborhoodManager>(root);
        w.manager.zone = TownZone.West;
        // This local function hides the quest-name constant Spirit inside West; each fragment's
        // team variable is "West." plus its name, e.g. "West.Kiread".
        SpiritFragment Spirit(string name)
        {
            var sf = StoryTown.Add<SpiritFragment>(root, name);
            sf.isWest = true;
            sf.WestTeamVar = "West." + name;
            sf._kibblinAnimationController = StoryTown.Add<KibblinAnimationController>(sf.gameObject, "Model");
            return sf;
        }
        MinigameActor Actor(string name)
        {
            var a = StoryTown.Add<MinigameActor>(root, name);
            a.kibblinAnimationController = StoryTown.Add<KibblinAnimationController>(a.gameObject, "Model");
            return a;
        }
        w.Kiread = Spirit("Kiread"); w.Kidive = Spirit("Kidive"); w.Kiglean = Spirit("Kiglean"); w.Kisprint = Spirit("Kisprint");
        w.Kirun = Spirit("Kirun"); w.Kicable = Spirit("Kicable"); w.Kiboss = Spirit("Kiboss"); w.Kiplanque = Spirit("Kiplanque");
        w.Kicoach = Actor("Kicoach"); w.Kifix = Actor("Kifix"); w.Kicache = Actor("Kicache"); w.Kitrouve = Actor("Kitrouve");
        // Only the eight spirit fragments belong in kibblins; the four minigame actors stay out.
        w.kibblins = new[] { w.Kiread, w.Kidive, w.Kiglean, w.Kisprint, w.Kirun, w.Kicable, w.Kiboss, w.Kiplanque };
        // The calibration minigame sits on Kicable's object, so it shares that fragment's
        // GameObject.
        var calib = w.calibMinigame = StoryTown.Add<MInigame_AntennaCalibration>(w.Kicable.gameObject);
        calib.top = StoryTown.Add<WestAntennaRotatingLevel>(root, "Top");
        calib.middle = StoryTown.Add<WestAntennaRotatingLevel>(root, "Middle");
        calib.bottom = StoryTown.Add<WestAntennaRotatingLevel>(root, "Bottom");
        calib.topTarget = StoryTown.Add<EletrickProjectileSwitch>(root, "TopSwitch");
        StoryTown.Fill(w);
        StoryTown.Off(w.cutscene_WestReveal, w.cutscene_WestStarFall_ConnectionLostStars, w.cutscene_KibblinExit,
            w.AntennaMaterials_root, w.AntennaConstruct_root, w.AntennaPower_root);
        return w;
    }

    [Fact]
    public void J27_WestStory_TownRestoresItsFlagAndAMinigameEndMovesItOnAndSaves()
    {
        PersistentScene.Build();
        DialogueLua.SetVariable("West.RevealDone", true);
        DialogueLua.SetVariable("West.StoryFlag", 3);
        var west = LoadTown("GYM_WEST", West);
        var player = PersistentScene.Get<MousePlayerController>();
        Assert.False(west.cutscene_WestReveal.activeSelf);
        Assert.False(west.kidive_bags.activeSelf);
        Assert.False(west.antenna_model.activeSelf);
        Assert.False(west.KidiveStatuesRoot.gameObject.activeSelf);

        west.StartKigleanMinigame();
        Assert.True(west.Barrieres_Kiglean.activeSelf);
        Assert.True(west.AntennaMaterials_root.activeSelf);
        Assert.Equal(west.pos_player_kiglean.position, player.transform.position);
        Assert.True(PersistentScene.Get<UI_PauseViewManager>().forceDisableUnstuckFeature);

        west.KigleanMinigameDone();
        Assert.False(west.Barrieres_Kiglean.activeSelf);
        Assert.False(west.AntennaMaterials_root.activeSelf);
        Assert.True(west.kidive_bags.activeSelf);
        Assert.Equal(west.pos_player_0.position, player.transform.position);
        Assert.False(PersistentScene.Get<UI_PauseViewManager>().forceDisableUnstuckFeature);
        Assert.Equal(4, SavedInt("West.StoryFlag"));

        // The reload shows flag 4 is restored: bags shown, antenna hidden.
        UnloadTown("GYM_WEST");
        west = LoadTown("GYM_WEST", West);
        Assert.True(west.kidive_bags.activeSelf);
        Assert.False(west.antenna_model.activeSelf);
    }

    [Fact]
    public void West_KirunMinigameEndIsSavedLikeTheOthers()
    {
        PersistentScene.Build();
        DialogueLua.SetVariable("West.RevealDone", true);
        DialogueLua.SetVariable("West.StoryFlag", 5);
        var west = LoadTown("GYM_WEST", West);
        var player = PersistentScene.Get<MousePlayerController>();
        Assert.True(west.antenna_model.activeSelf);

        west.StartKisprintMinigame();
        Assert.True(west.Barrieres_Kisprint.activeSelf);
        Assert.True(west.AntennaPower_root.activeSelf);
        // Speed and minigame override are changed first, so the test can show that
        // KirunMinigameDone resets them to initSpeed and 1.
        player.movementSpeed = player.initSpeed * 2;
        player.MINIGAMEOVERRIDECONTROL(2f);
        west.KirunMinigameDone();
        Assert.False(west.Barrieres_Kisprint.activeSelf);
        Assert.Equal(player.initSpeed, player.movementSpeed);
        Assert.Equal(1f, player.MinigameOverrideSpeed);
        Assert.Equal(6, SavedInt("West.StoryFlag"));
    }

    [Fact]
    public void West_LoadAfterTheStarsQuestResumesTheGathering()
    {
        PersistentScene.Build();
        DialogueLua.SetVariable("West.RevealDone", true);
        DialogueLua.SetVariable("West.StoryFlag", 2);
        // With the Stars quest's entry 5 already a success, loading at flag 2 moves the flag to 3,
        // puts the player in a cutscene and saves 3.
        QuestLog.SetQuestEntryState("020.Stars", 5, QuestState.Success);
        var west = LoadTown("GYM_WEST", West);

        Assert.Equal(3, DialogueLua.GetVariable("West.StoryFlag").AsInt);
        Assert.True(PersistentScene.Get<MousePlayerController>().OVERRIDEMOVEMENT);
        Assert.Equal(PlayerGlobalData.GameState.cutscene, PersistentScene.Global.GAMESTATE);
        Assert.False(west.KidiveStatuesRoot.gameObject.activeSelf);
        Assert.Equal(3, SavedInt("West.StoryFlag"));
    }

    [Fact]
    public void West_FirstVisitPlaysTheRevealAndWestOverHidesTheTeamAndIsSaved()
    {
        PersistentScene.Build();
        // Flag 8 without RevealDone still plays the reveal; WestOver then saves 9.
        DialogueLua.SetVariable("West.StoryFlag", 8);
        // "West.Kiread" is the team variable built in West, so Kiread starts visible until
        // WestOver hides the team.
        DialogueLua.SetVariable("West.Kiread", true);
        var west = LoadTown("GYM_WEST", West);
        var player = PersistentScene.Get<MousePlayerController>();
        Assert.True(west.cutscene_WestReveal.activeSelf);
        Assert.True(player.OVERRIDEMOVEMENT);
        Assert.Equal(west.manager.Checkpoint_default.position, player.transform.position);
        Assert.True(west.Kiread.gameObject.activeSelf);

        west.WestRevealDone();
        Assert.True(DialogueLua.GetVariable("West.RevealDone").AsBool);
        west.LumionWestDialogueOver();
        Assert.False(west.cutscene_WestReveal.activeSelf);
        Assert.False(player.OVERRIDEMOVEMENT);

        west.StartPowerLostCutscene();
        west.PowerLostCutsceneDone();
        west.StartKibblinExitCutscene();
        Assert.True(west.cutscene_KibblinExit.activeSelf);
        west.WestOver();
        Assert.False(west.cutscene_KibblinExit.activeSelf);
        Assert.False(west.Kiread.gameObject.activeSelf);
        Assert.False(west.antenna_model.activeSelf);
        Assert.Equal(9, SavedInt("West.StoryFlag"));

        UnloadTown("GYM_WEST");
        west = LoadTown("GYM_WEST", West);
        Assert.False(west.cutscene_WestReveal.activeSelf);
        Assert.False(west.HappinessRootDirector.playOnAwake);
        Assert.False(west.Kiread.gameObject.activeSelf);
    }

    static WestAntennaRotatingLevel Level(GameObject root, string name, WestAntennaRotatingLevel below)
    {
        var level = StoryTown.Add<WestAntennaRotatingLevel>(root, name);
        level.LightsOnOff = new[] { SceneData.Child(level.gameObject, "Bulb").AddComponent<MeshRenderer>() };
        level.Color_On = Color.green;
        level.Color_Off = Color.red;
        level.levelBelow = below;
        if (below != null) below.levelAbove = level;
        // Stores one rotation per state, 90 degrees apart: state 0 is 0°, 1 is 90°, 2 is 180°, 3
        // is 270°.
        for (int state = 0; state < 4; state++)
        {
            level.currentState = state;
            level.transform.localRotation = Quaternion.Euler(0, 90 * state, 0);
            level.StoreCurrentStateRot();
        }
        // Both the start and the current state are 2, the 180° pose that the flag-5 tower is
        // checked against.
        level.startState = level.currentState = 2;
        return level;
    }

    [Fact]
    public void West_AntennaLevelsRestoreFromTheFlagTurnAroundAndConnectAtTheTop()
    {
        PersistentScene.Build();
        WestAntennaRotatingLevel bottom = null, middle = null, top = null;
        void BuildTower(int flag)
        {
            DialogueLua.SetVariable("West.StoryFlag", flag);
            Engine.Build(() =>
            {
                var root = new GameObject("Antenna");
                bottom = Level(root, "Bottom", null);
                middle = Level(root, "Middle", bottom);
                top = Level(root, "Top", middle);
                bottom.isBottomLevel = true;
                top.isTopLevel = true;
            });
            Engine.RunFor(0.5f);
        }
        // Reads .material, the renderer's own material instance, which holds the colour set for
        // this bulb.
        Color Bulb(WestAntennaRotatingLevel l) => l.LightsOnOff[0].material.GetColor("_MainColor");

        // Flag 7 restores the tower as already solved: top at state 0, green bulb, cross hidden.
        BuildTower(7);
        Assert.Equal(0, top.currentState);
        Assert.Equal(Color.green, Bulb(top));
        Assert.False(top.CrossOff.activeSelf);

        // Flag 6 shows the top unsolved at state 2, with a red bulb and the cross showing.
        BuildTower(6);
        Assert.Equal(2, top.currentState);
        Assert.Equal(Color.red, Bulb(top));
        Assert.True(top.CrossOff.activeSelf);

        // Flag 5 leaves the bulb black and the top at its start pose of 180°.
        BuildTower(5);
        Assert.Equal(Color.black, Bulb(top));
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 180, 0), top.transform.localRotation) < 0.1f);
        int connected = 0;
        top.OnConnected.AddListener(() => connected++);
        // The top only connects when every level is at state 0, so the lower two are set there
        // first.
        bottom.currentState = middle.currentState = 0;
        // From state 2 a right turn goes to 3, and the next one wraps to 0, which completes the
        // connection.
        top.TurnRight();
        Engine.RunFor(0.2f);
        Assert.Equal(3, top.currentState);
        top.TurnRight(); // again, mid-turn: the tower connects once, when the ring is home
        Assert.Equal(0, connected);
        // Gives the turn time to finish, so the connection fires once, at state 0 and identity
        // rotation.
        Engine.RunFor(2f);
        Assert.Equal(0, top.currentState);
        Assert.Equal(1, connected);
        Assert.Equal(Color.green, Bulb(top));
        Assert.True(Quaternion.Angle(Quaternion.identity, top.transform.localRotation) < 0.1f);
    }

    static East_StoryFlow East(GameObject root)
    {
        var e = root.AddComponent<East_StoryFlow>();
        e.RevealDone = "East.RevealDone"; e.EastStoryFlag = "East.StoryFlag";
        e.manager = StoryTown.Add<NeighborhoodManager>(root);
        e.manager.zone = TownZone.East;
        e.QuestBubble = StoryTown.Add<UI_WorldToScreen>(root, "QuestBubble");
        StoryTown.Fill(e);
        StoryTown.Off(e.cutscene_EastReveal);
        return e;
    }

    [Fact]
    public void J26_EastStory_TownShowsItsStepAndTheIntrosMoveItOnAndSave()
    {
        PersistentScene.Build();
        DialogueLua.SetVariable("East.RevealDone", true);
        DialogueLua.SetVariable("East.StoryFlag", 3);
        QuestLog.SetQuestState(Spirit, QuestState.Active);
        var east = LoadTown("GYM_EAST", East);
        var player = PersistentScene.Get<MousePlayerController>();
        Assert.False(east.cutscene_EastReveal.activeSelf);
        Assert.True(east.WifiTLRoot.activeSelf);
        Assert.False(east.NorthIntroRoot.activeSelf);

        east.StartWifiIntro();
        // The flag moves to 4 when the intro starts; the conversation begins about 1.6 s later.
        Assert.Equal(4, DialogueLua.GetVariable("East.StoryFlag").AsInt);
        Engine.RunFor(1.6f);
        Assert.Equal(MousePlayerController.PlayerState.inConversation, player.currentPlayerState);
        Assert.True(player.VIZ_LumionCallFx.activeSelf);
        east.WifiIntroDone();
        Assert.False(east.WifiTLRoot.activeSelf);
        Assert.True(PersistentScene.Get<UI_Manager>().isTrackingQuest);
        Assert.Equal(4, SavedInt("East.StoryFlag"));

        UnloadTown("GYM_EAST");
        east = LoadTown("GYM_EAST", East);
        Assert.False(east.WifiTLRoot.activeSelf);
        Assert.True(east.NorthIntroRoot.activeSelf);
        east.StartNorthIntro();
        east.NorthIntroDone();
        Engine.Step();
        // A destroyed Unity object only compares equal to null through Unity's own == operator, so
        // Assert.Null would fail here; the extra Step lets the destroy take effect.
        Assert.True(east.NorthIntroRoot == null);
        Assert.Equal(5, DialogueLua.GetVariable("East.StoryFlag").AsInt);
    }

    [Fact]
    public void East_FirstVisitPlaysTheRevealAndTheFirstDialogueStartsTheQuestAndSaves()
    {
        PersistentScene.Build();
        var east = LoadTown("GYM_EAST", East);
        var player = PersistentScene.Get<MousePlayerController>();
        Assert.True(east.cutscene_EastReveal.activeSelf);
        Assert.True(player.OVERRIDEMOVEMENT);
        Assert.Equal(east.manager.Checkpoint_default.position, player.transform.position);

        east.SouthRevealDone();
        Assert.True(DialogueLua.GetVariable("East.RevealDone").AsBool);
        Assert.True(player.neighbIntroDone);
        east.FirstLumionDialogueOver();
        Assert.False(east.cutscene_EastReveal.activeSelf);
        Assert.False(player.OVERRIDEMOVEMENT);
        Assert.Equal(QuestState.Active, QuestLog.GetQuestEntryState(Spirit, 2));

        // The live values are cleared, so the load can only bring back the ones the first dialogue
        // saved.
        DialogueLua.SetVariable("East.RevealDone", false);
        QuestLog.SetQuestState(Spirit, QuestState.Unassigned);
        SaveSystem.LoadFromSlot(PersistentScene.Global.currentSaveSlot);
        Assert.True(DialogueLua.GetVariable("East.RevealDone").AsBool);
        Assert.Equal(QuestState.Active, QuestLog.GetQuestState(Spirit));
    }

    [Fact]
    public void East_CafeAndBoxDialoguesHoldTheirTriggersUntilExplained()
    {
        PersistentScene.Build();
        DialogueLua.SetVariable("East.RevealDone", true);
        var east = LoadTown("GYM_EAST", East);

        east.CafeFirstDialogueDone();
        Assert.False(east.CafeDialogueTrigger.enabled);
        Assert.Equal(1, DialogueLua.GetVariable("East.StoryFlag").AsInt);
        east.CafeExplanationDone();
        Assert.True(east.CafeDialogueTrigger.enabled);

        east.KibblinBoxReached();
        Assert.Equal(2, DialogueLua.GetVariable("East.StoryFlag").AsInt);
        east.KibblinBoxActivated();
        Assert.False(east.KibblinBoxTrigger.enabled);
        east.KibblinBoxExplanationOver();
        Assert.True(east.KibblinBoxTrigger.enabled);
        Assert.Equal(3, DialogueLua.GetVariable("East.StoryFlag").AsInt);

        var exit = SceneData.Child(east.gameObject, "ExitTrigger");
        // The first exit try hides the trigger and plays Lumion's call effect; a second try leaves
        // the trigger active.
        east.TryExit_AfterIntro(exit.transform);
        Assert.False(exit.activeSelf);
        Assert.True(PersistentScene.Get<MousePlayerController>().VIZ_LumionCallFx.activeSelf);
        exit.SetActive(true);
        east.TryExit_AfterIntro(exit.transform);
        Assert.True(exit.activeSelf);
    }

    [Fact]
    public void East_DemoIntroWaitsForSubmitThenStartsTheEastReveal()
    {
        PersistentScene.Build();
        DialogueLua.SetVariable("East.RevealDone", true);
        DemoIntro demo = null;
        var east = LoadTown("GYM_EAST", root =>
        {
            var e = East(root);
            demo = StoryTown.Add<DemoIntro>(root, "DemoIntro");
            demo.Eastflow = e;
            demo.manager = e.manager;
            demo.QuestBubble = e.QuestBubble;
            return e;
        });
        Assert.Equal(1f, demo.Container.alpha);
        Engine.SetKey(KeyCode.Space, true);
        Engine.RunFor(0.2f);
        Engine.SetKey(KeyCode.Space, false);
        Engine.RunFor(1.5f);
        // Compared to two decimal places, since the fade may stop just short of 1.
        Assert.Equal(1f, demo.ScreenLogo.alpha, 2);
        Assert.Equal(1f, demo.StartButton.alpha, 2);
        Assert.False(east.cutscene_EastReveal.activeSelf);

        Engine.SetKey(KeyCode.Space, true);
        Engine.RunFor(0.1f);
        Engine.SetKey(KeyCode.Space, false);
        Assert.True(east.cutscene_EastReveal.activeSelf);
        Assert.False(demo.camintro.activeSelf);
        Assert.Equal(0f, demo.StartButton.alpha);
        Engine.RunFor(3.2f);
        // Same Unity null comparison: after 3.2 s the demo intro has removed itself, while the
        // East reveal it started stays active.
        Assert.True(demo == null);
        Assert.True(east.cutscene_EastReveal.activeSelf);
    }

    [Fact]
    public void East_DemoControlPagesTurnLeftAndRightWithinTheirBounds()
    {
        PersistentScene.Build();
        Engine.RunFor(0.1f);
        DEMO_UI_ControlPageSwap pages = null;
        Engine.Build(() =>
        {
            var root = new GameObject("ControlPages");
            pages = StoryTown.Add<DEMO_UI_ControlPageSwap>(root);
            pages.root = root.AddComponent<CanvasGroup>();
            pages.Pages = Enumerable.Range(0, 3).Select(i => SceneData.Child(root, "Page" + i).AddComponent<CanvasGroup>()).ToArray();
            pages.nav = Enumerable.Range(0, 3).Select(i => SceneData.Child(root, "Nav" + i).AddComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>()).ToArray();
            pages.navDisabledColor = Color.gray;
            root.SetActive(false);
        });
        bool closed = false;
        pages.OnClosed += () => closed = true;
        // Holds the key 0.05 s, then waits 0.3 s for the page fade.
        void Press(KeyCode key) { Engine.SetKey(key, true); Engine.RunFor(0.05f); Engine.SetKey(key, false); Engine.RunFor(0.3f); }
        float[] Alphas() => pages.Pages.Select(p => p.alpha).ToArray();

        pages.Show();
        // The first E after Show still shows page 0.
        Press(KeyCode.E);
        Assert.Equal(new[] { 1f, 0f, 0f }, Alphas());
        Press(KeyCode.E);
        Assert.Equal(new[] { 0f, 1f, 0f }, Alphas());
        Assert.Equal(Color.gray, pages.nav[0].color);
        Assert.Equal(Color.white, pages.nav[1].color);
        // Two more presses from page 1 stop at the last page; Q then goes back one.
        Press(KeyCode.E);
        Press(KeyCode.E);
        Assert.Equal(new[] { 0f, 0f, 1f }, Alphas());
        Press(KeyCode.Q);
        Assert.Equal(new[] { 0f, 1f, 0f }, Alphas());
        Assert.Equal(Vector3.one, pages.nav[1].transform.localScale);

        pages.Hide();
        Assert.True(closed);
        // Showing again starts from page 0.
        pages.Show();
        Assert.Equal(new[] { 1f, 0f, 0f }, Alphas());
    }

    static North_StoryFlow North(GameObject root)
    {
        var n = root.AddComponent<North_StoryFlow>();
        n.RevealDone = "North.RevealDone";
        n.manager = StoryTown.Add<NeighborhoodManager>(root);
        n.manager.zone = TownZone.North;
        // The first visit drops the player at this spawn.
        n.manager.Checkpoint_default.position = new Vector3(3, 12, -4);
        StoryTown.Fill(n);
        StoryTown.Off(n.cutscene_NorthReveal);
        return n;
    }

    [Fact]
    public void J28_NorthStory_FirstVisitDropsThePlayerAtTheSpawnUntilTheRevealDialogueEnds()
    {
        PersistentScene.Build();
        var player = PersistentScene.Get<MousePlayerController>();
        // Set to Falling so the test shows the reveal grounds the player.
        player.currentControllerState = BasicWalkerController.ControllerState.Falling;
        var north = LoadTown("GYM_NORTH", North);
        Assert.True(north.cutscene_NorthReveal.activeSelf);
        Assert.True(player.OVERRIDEMOVEMENT);
        Assert.Equal(PlayerGlobalData.GameState.cutscene, PersistentScene.Global.GAMESTATE);
        Assert.Equal(new Vector3(3, 12, -4), player.transform.position);
        Assert.Equal(BasicWalkerController.ControllerState.Grounded, player.currentControllerState);

        north.NorthRevealDone();
        Assert.True(DialogueLua.GetVariable("North.RevealDone").AsBool);
        Assert.True(player.neighbIntroDone);
        Engine.RunFor(1.6f);
        Assert.Equal(MousePlayerController.PlayerState.inConversation, player.currentPlayerState);
        north.LumionNorthDialogueOver();
        Assert.False(north.cutscene_NorthReveal.activeSelf);
        Assert.False(player.OVERRIDEMOVEMENT);
        Assert.Equal(PlayerGlobalData.GameState.Game, PersistentScene.Global.GAMESTATE);

        UnloadTown("GYM_NORTH");
        north = LoadTown("GYM_NORTH", North);
        Assert.False(north.cutscene_NorthReveal.activeSelf);
        Assert.False(player.OVERRIDEMOVEMENT);
    }
}
