/*
 * Builds scene content for the title menu and town scenes, then drives the title flow with
 * simulated input and checks the resulting game state. SceneContent fills each empty serialized
 * field of a component through SceneData.Fill, working breadth-first from a set of roots. It
 * reuses the scene's registered parts, leaves the persistent managers' types empty, and makes new
 * children for the rest. TitleScene and TownScene register builders with Engine.SetSceneBuilder,
 * and a builder runs only when its scene is loaded, so registration must come before the load. The
 * tests Boot the persistent scene (build index 1) and the title (build index 2), press keys or
 * call menu methods, and then assert on the screen state, the save files, PlayerGlobalData and Lua
 * variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;

// Content of a scene as its data holds it: each serialized reference left empty gets the scene's one object of that type
// (or a new child leaf); the persistent managers are reached through PlayerGlobalData, never referenced by the scene.
public class SceneContent
{
    /// <summary>
    /// Holds one component per type. Make hands this instance to every matching field, so separate
    /// references in the scene resolve to the same object.
    /// </summary>
    public readonly Dictionary<Type, Component> Parts = new Dictionary<Type, Component>();
    /// <summary>
    /// The dictionary indexer throws if no part of exactly this type was registered, whether by Add
    /// or by Make.
    /// </summary>
    public T Get<T>() where T : Component => (T)Parts[typeof(T)];

    /// <summary>
    /// Collects the types of PlayerGlobalData's public fields that are MonoBehaviours from the
    /// game's assembly, plus PlayerGlobalData itself. Make returns null for fields of these types,
    /// so the scene never holds its own copy of a persistent manager.
    /// </summary>
    static readonly HashSet<Type> Persistent = new HashSet<Type>(typeof(PlayerGlobalData).GetFields()
        .Select(f => f.FieldType).Where(t => t.Assembly == typeof(PlayerGlobalData).Assembly && typeof(MonoBehaviour).IsAssignableFrom(t))
        .Append(typeof(PlayerGlobalData)));

    public static GameObject Child(Component owner, string name) => SceneData.Child(owner, name, true);

    /// <summary>
    /// With part false the component is created but not registered. This lets several of one type
    /// coexist, such as the three save slots and the menu buttons, without the last one replacing
    /// the type's entry. Make then never hands them to other fields.
    /// </summary>
    public T Add<T>(GameObject go, bool part = true) where T : Component
    {
        var c = go.AddComponent<T>();
        if (part) Parts[typeof(T)] = c;
        return c;
    }

    /// <summary>
    /// Runs breadth-first. Roots start at depth 0, and each game component that Make creates is
    /// queued one level deeper so that its own empty fields get filled in turn.
    /// </summary>
    public void Wire(IEnumerable<Component> roots)
    {
        var pending = new Queue<(Component c, int depth)>(roots.Select(c => (c, 0)));
        // The loop stops once nothing new is queued. Make creates no game component for an owner
        // deeper than 2. A chain therefore ends at a component of depth 3 (root 0, then 1, 2, 3),
        // and a component at depth 3 adds nothing to the queue.
        while (pending.Count > 0) { var (c, d) = pending.Dequeue(); Wire(c, pending, d); }
    }

    /// <summary>
    /// The callback returns the value for each field it is given. A null return is used for every
    /// field it skips.
    /// </summary>
    void Wire(Component c, Queue<(Component, int)> pending, int depth) => SceneData.Fill(c, SceneData.AboveEngine, f =>
    {
        // Strips leading underscores and lowers the case, so "_CurrentIndex" is compared as
        // "currentindex".
        var n = f.Name.TrimStart('_').ToLowerInvariant();
        // Because && binds tighter than ||, the "manager" field is skipped only on a
        // SettingMenuOption. Fields starting with "current" or "selected" are skipped on every
        // component.
        if (n == "manager" && c is SettingMenuOption || n.StartsWith("current") || n.StartsWith("selected")) return null;
        return Make(f.FieldType, c, f.Name, pending, depth);
    });

    /// <summary>
    /// The checks run in order. Object and transform fields, then assets, then non-components, then
    /// registered parts, then persistent types, then engine types, and last, game types within the
    /// depth cap.
    /// </summary>
    object Make(Type type, Component owner, string name, Queue<(Component, int)> pending, int depth)
    {
        if (type == typeof(GameObject)) return Child(owner, name);
        // A GameObject, Transform or RectTransform field each gets a new child named after the
        // field.
        if (type == typeof(Transform) || type == typeof(RectTransform)) return Child(owner, name).transform;
        // Each concrete ScriptableObject field gets an instance of its own.
        if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) return ScriptableObject.CreateInstance(type);
        if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface) return null;
        // A field typed as a base class receives the first registered part whose type derives from
        // it. SettingMenuOption fields skip this search, so each row gets a new object.
        if (!typeof(SettingMenuOption).IsAssignableFrom(type)) // each settings row is its own object
            foreach (var kv in Parts) if (type.IsAssignableFrom(kv.Key)) return kv.Value;
        if (Persistent.Contains(type)) return null;
        // Engine and library components get a new child per field. They are not queued, so their
        // own fields are not filled.
        if (type.Assembly != typeof(PlayerGlobalData).Assembly) return Child(owner, name).AddComponent(type);
        if (depth > 2) return null;
        // Named after the type rather than the field, since later fields of this type will reuse
        // it.
        var comp = Child(owner, type.Name).AddComponent(type);
        // Registering it means any later field of this type resolves to this same component.
        if (!typeof(SettingMenuOption).IsAssignableFrom(type)) Parts[type] = comp;
        pending.Enqueue((comp, depth + 1));
        return comp;
    }
}

// The title scene (MainMenu, build index 2) as its data would hold it.
public static class TitleScene
{
    /// <summary>
    /// Set only by Build. Get throws a NullReferenceException before the title scene has been
    /// loaded once.
    /// </summary>
    static SceneContent scene;
    public static T Get<T>() where T : Component => scene.Get<T>();
    /// <summary>
    /// Index i is slot number i, which matches the slotNum given in Build.
    /// </summary>
    public static UI_SaveSlot[] Slots;
    public static SettingMenuOption[] MenuButtons;

    /// <summary>
    /// Must be called before SceneManager.LoadScene(2), because the builder runs on the "MainMenu"
    /// load.
    /// </summary>
    public static void Register() => Engine.SetSceneBuilder("MainMenu", Build);

    static void Build()
    {
        scene = new SceneContent();
        var title = scene.Add<UI_TitleScreenManager>(new GameObject("TitleScreen"));
        var main = scene.Add<UI_MainMenu>(SceneContent.Child(title, "MainMenu"));
        var select = scene.Add<UI_SaveSelection>(SceneContent.Child(title, "SaveSelect"));
        scene.Add<UI_OptionMenu>(SceneContent.Child(title, "Options"));
        scene.Add<UI_DebugMenuTitle>(SceneContent.Child(title, "Debug"));
        var settings = scene.Add<UI_SettingViewManager>(SceneContent.Child(title, "MenuSettings"));
        // Set before Wire, so the wiring sees the settings manager already marked as the main
        // menu's.
        settings.isMainMenuSettings = true;
        // The slots are not registered as parts. The selection screen reaches them only through
        // saveSlots.
        Slots = Enumerable.Range(0, 3).Select(i => scene.Add<UI_SaveSlot>(SceneContent.Child(select, "Slot" + i), false)).ToArray();
        for (int i = 0; i < 3; i++)
        {
            var slot = Slots[i];
            slot.slotNum = i;
            // Slot 0 sits at 0, slot 1 at -100 and slot 2 at -200.
            slot.YAnchorPosition = -100 * i;
            // The cast throws unless Child gave the slot a RectTransform.
            slot.rect = (RectTransform)slot.transform;
            slot.button = slot.gameObject.AddComponent<Button>();
            var pointer = slot.gameObject.AddComponent<EventTrigger>();
            // `slot` is declared inside the loop, so each trigger's lambda captures its own slot.
            // Entering slot 1 therefore selects 1, not the last slot.
            pointer.triggers.Add(Entry(EventTriggerType.PointerEnter, _ => select.SelectSlotMouse(slot.slotNum)));
            pointer.triggers.Add(Entry(EventTriggerType.PointerExit, _ => select.DeselectSlots()));
        }
        select.saveSlots = Slots;
        // The order is Play, Options, Quit, and main.currentIndex counts in that order. The tests
        // press S once to reach Options (index 1) and twice to reach Quit (index 2).
        MenuButtons = new[] { "Play", "Options", "Quit" }.Select(n => scene.Add<SettingMenuOption>(SceneContent.Child(main, n), false)).ToArray();
        foreach (var b in MenuButtons) b.Type = SettingMenuOption.btnType.button;
        main.buttons = MenuButtons;
        var top = scene.Add<UI_SettingsSubview>(SceneContent.Child(settings, "TopLevel"));
        top.options = new[] { scene.Add<SettingMenuOption>(SceneContent.Child(top, "Controls"), false) };
        top.options[0].Type = SettingMenuOption.btnType.button;
        // Runs after every part and list exists, so fields resolve to these objects. The
        // unregistered slots and buttons are passed as roots so that their own fields get filled
        // too.
        scene.Wire(scene.Parts.Values.Concat(Slots).Concat(MenuButtons).Concat(top.options).ToList());
        MenuButtons[0].callbackEvent.AddListener(main.ToSaveSelect);
        MenuButtons[1].callbackEvent.AddListener(main.ToOptions);
        MenuButtons[2].callbackEvent.AddListener(main.ToQuit);
        // The lines from here on use objects that Wire created. They would throw if they ran
        // before it.
        settings.rebindController.gameObject.SetActive(false);
        settings.screenResOptions.DontLocalize = true;
        top.ViewTitle = "settings";
        // The subview shares the settings table, so the title text set on the next line is seen by
        // both.
        top.tableSettings = settings.tableSettings;
        top.tableSettings.SetFieldTextForLanguage("settings", 0, "Settings");
        // With playOnAwake off, starting the cutscene is left to code. J2 still finds it Playing
        // after Boot.
        title.introCutscene.playOnAwake = false;
        title.introCutscene.duration = 60;
        // Hidden at build time. TitleScreen_StarsShowWhenAnySlotHoldsAFinishedGame expects it
        // turned on after load when a slot holds a finished game.
        title.FX_Stars.SetActive(false);
        title.cutsceneShaderControl.dontDestroy = true;
        title.LogoRoot.SetActive(false);
        select.StartConfirmGroupPopup.gameObject.SetActive(false);
        select.deletePopUp.gameObject.SetActive(false);
    }

    static EventTrigger.Entry Entry(EventTriggerType id, UnityEngine.Events.UnityAction<BaseEventData> call)
    {
        var e = new EventTrigger.Entry { eventID = id };
        e.callback.AddListener(call);
        return e;
    }
}

// A town scene as its data would hold it for these jobs: its neighborhood manager and a spawn point.
public static class TownScene
{
    /// <summary>
    /// `more` runs before the town's objects are made. The ground box is 1 high and centred 0.5
    /// below `at`, so its top is exactly at `at`. For (40, 2, -7) the top is at y = 2.
    /// </summary>
    public static void Register(string scene, TownZone zone, string spawn, Vector3 at, Action more = null) => Engine.SetSceneBuilder(scene, () =>
    {
        more?.Invoke();
        var n = new GameObject("Neighborhood").AddComponent<NeighborhoodManager>();
        n.zone = zone;
        n.doFade = false;
        n.AutoStartMusic = false;
        n.fadeRoot = new GameObject("fade");
        n.TrackVisualPrefab = new GameObject("trackVisual");
        n.zoneEnterCanvas = new GameObject("zoneEnter", typeof(RectTransform)).AddComponent<CanvasGroup>();
        n.lineAnim = new GameObject("line").AddComponent<Animator>();
        n.particles = new GameObject("particles").AddComponent<ParticleSystem>();
        // A bare object carrying the spawn name at `at`. The tests expect the player at this
        // position when the slot or debug menu names this checkpoint.
        new GameObject(spawn).transform.position = at;
        // The default checkpoint is left at the origin, so a player placed there would not match
        // any test's expected spawn.
        n.Checkpoint_default = new GameObject("defaultSpawn").transform;
        var ground = new GameObject("Ground").AddComponent<BoxCollider>();
        ground.size = new Vector3(500, 1, 500);
        ground.transform.position = at - new Vector3(0, 0.5f, 0);
    });
}

public class TitleMenuTests : EngineTest
{
    static void Press(KeyCode key)
    {
        // Held two frames: the first key after another device is cleared by the prompt swap.
        Engine.SetKey(key, true);
        // Two frames of hold, then 0.5 s released, so each Press lets the menu react before the
        // next one.
        Engine.RunFor(2 * Engine.FrameTime);
        Engine.SetKey(key, false);
        Engine.RunFor(0.5f);
    }

    // The persistent scene and the title scene, loaded as Preload loads them (without its splash wait).
    static void Boot(Action beforeTitle = null)
    {
        // Both builders are registered before their loads. Scenes 1 and 2 are loaded additively
        // into the same world.
        PersistentScene.Register();
        TitleScene.Register();
        SceneManager.LoadScene(1, LoadSceneMode.Additive);
        // One step lets the persistent scene come up first. `beforeTitle` then runs before the
        // title loads, which lets a test write save data that the title reads at load.
        Engine.Step();
        beforeTitle?.Invoke();
        SceneManager.LoadScene(2, LoadSceneMode.Additive);
        Engine.RunFor(1.2f);
        // Sets "neigh.<town>" names for language 0. The slot summary test expects "east side" from
        // here.
        foreach (var town in new[] { "south", "north", "east", "west" })
            PersistentScene.Global.GlobalTextTable.SetFieldTextForLanguage("neigh." + town, 0, town + " side");
    }

    [Fact]
    public void J2_TitleScreen_AnyButtonOpensMainMenuThatReachesSavesOptionsAndQuit()
    {
        Boot();
        var title = TitleScene.Get<UI_TitleScreenManager>();
        var global = PersistentScene.Global;
        Assert.Equal(PlayerGlobalData.GameState.Pause, global.GAMESTATE);
        Assert.Equal(UI_TitleScreenManager.ScreenState.Opening, title.currentScreen);
        Assert.Equal(PlayState.Playing, title.introCutscene.state);
        Assert.Equal(0.4f, title.titleMusic.volume, 3);
        Assert.False(title.FX_Stars.activeSelf);
        Assert.True(global.PLAYER.OVERRIDEMOVEMENT);
        Assert.Equal(new Vector3(6.1443f, -12.13f, 4.838f), global.PLAYER.transform.position);
        Assert.Equal("en", PlayerPrefs.GetString("Language"));
        Assert.False(TitleScene.Get<UI_MainMenu>().gameObject.activeSelf);

        // The first Return shows the logo. After 0.3 s the second Return opens the main menu and
        // hides the logo again.
        Press(KeyCode.Return);
        Assert.True(title.LogoRoot.activeSelf);
        Engine.RunFor(0.3f);
        Press(KeyCode.Return);
        Engine.RunFor(0.5f);
        var main = TitleScene.Get<UI_MainMenu>();
        Assert.True(main.gameObject.activeSelf);
        Assert.False(title.LogoRoot.activeSelf);
        Assert.Equal(UI_TitleScreenManager.ScreenState.MainMenu, title.currentScreen);

        // S moves from Play to Options, and Space submits it. X returns to the main menu.
        Press(KeyCode.S);
        Assert.Equal(1, main.currentIndex);
        Press(KeyCode.Space);
        Assert.Equal(UI_TitleScreenManager.ScreenState.Options, title.currentScreen);
        Assert.True(TitleScene.Get<UI_OptionMenu>().gameObject.activeSelf);
        Press(KeyCode.X);
        Assert.True(main.gameObject.activeSelf);
        Assert.Equal(UI_TitleScreenManager.ScreenState.MainMenu, title.currentScreen);

        // Space opens the save selection here, so the menu is back on Play after returning from
        // Options.
        Press(KeyCode.Space);
        Assert.Equal(UI_TitleScreenManager.ScreenState.SaveSelect, title.currentScreen);
        Assert.True(TitleScene.Get<UI_SaveSelection>().gameObject.activeSelf);
        Press(KeyCode.X);
        Assert.Equal(UI_TitleScreenManager.ScreenState.MainMenu, title.currentScreen);

        // Two presses move from 0 to 2, which is Quit. Its listener is main.ToQuit.
        Press(KeyCode.S);
        Press(KeyCode.S);
        Assert.Equal(2, main.currentIndex);
        Press(KeyCode.Space);
        Assert.True(Engine.QuitRequested);
    }

    // The build indexes PlayerGlobalData routes by (2 menu, 3-6 towns, 7 loading) are the build list's.
    [Fact]
    public void DebugMenuTitle_LoadsATownAtItsDebugCheckpointThroughTheLoadingScene()
    {
        Boot();
        TownScene.Register("GYM_EAST", TownZone.East, "debug_checkponts", new Vector3(40, 2, -7));
        var global = PersistentScene.Global;
        int started = 0;
        bool loadingSeen = false;
        global.GameStarted += () => started++;
        // True only if the LoadingScreen scene loads while the game is still flagged as both
        // loading and in the menu.
        SceneManager.sceneLoaded += (s, m) => loadingSeen |= s.name == "LoadingScreen" && global.isInLoading && global.inMenuScene;
        var title = TitleScene.Get<UI_TitleScreenManager>();
        title.ToggeDebugMenu();
        Assert.Equal(UI_TitleScreenManager.ScreenState.Debug, title.currentScreen);

        TitleScene.Get<UI_DebugMenuTitle>().TownEast();
        Engine.RunFor(1f);
        Assert.Equal("GYM_EAST", SceneManager.GetActiveScene().name);
        Assert.True(loadingSeen);
        Assert.Equal(new Vector3(40, 2, -7), global.PLAYER.transform.position);
        // GameStarted has fired once, the zone is East, and the state is Game.
        Assert.Equal((1, TownZone.East, PlayerGlobalData.GameState.Game), (started, global.CurrentZone, global.GAMESTATE));
        Assert.False(global.inMenuScene || global.isInLoading || global.PLAYER.OVERRIDEMOVEMENT);

        // Returns to the title through the Dialogue System's LoadLevel sequence command.
        DialogueManager.PlaySequence("LoadLevel(MainMenu)");
        Engine.RunFor(1.5f);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.True(global.inMenuScene);
        Assert.False(global.hasStarted);
        // A second debug load fires GameStarted again, so `started` reaches 2.
        TitleScene.Get<UI_DebugMenuTitle>().TownEast();
        Engine.RunFor(1f);
        Assert.Equal(2, started);
    }

    // From the title: a button shows the logo, another opens the main menu, Submit on its first button opens the slots.
    static UI_SaveSelection OpenSaveSelect()
    {
        // Space submits the first main menu button, Play. The assert fails if the menu opens on
        // another index.
        Press(KeyCode.Return);
        Press(KeyCode.Return);
        Engine.RunFor(0.5f);
        Press(KeyCode.Space);
        Assert.Equal(UI_TitleScreenManager.ScreenState.SaveSelect, TitleScene.Get<UI_TitleScreenManager>().currentScreen);
        return TitleScene.Get<UI_SaveSelection>();
    }

    // A game left in a slot by the game's own save (PlayerGlobalData.SaveData), then the title's state back.
    static void SaveGameInSlot(int slot, TownZone zone, string checkpoint, int energy, int happiness, float playTime)
    {
        var g = PersistentScene.Global;
        g.currentSaveSlot = slot;
        g.CurrentZone = zone;
        g.lastCheckpoint = checkpoint;
        g.playTime = playTime;
        // The assignment sets g.ENERGY and the Lua variable to the same value.
        DialogueLua.SetVariable("Energy", g.ENERGY = energy);
        DialogueLua.SetVariable("Happiness", g.HAPPINESS = happiness);
        g.LIGHTBULBS.east_found = 4;
        g.SaveData();
        // Clears the values after the save. A later load must then restore them from the slot file
        // for the asserts to pass.
        DialogueLua.SetVariable("Energy", g.ENERGY = 0);
        DialogueLua.SetVariable("Happiness", g.HAPPINESS = 0);
        g.LIGHTBULBS.east_found = 0;
        g.playTime = 0;
        g.lastCheckpoint = "";
    }

    [Fact]
    public void J3_SaveSlots_ShowTheirSummaryAndContinueAUsedSlotAtItsCheckpoint()
    {
        Boot();
        TownScene.Register("GYM_EAST", TownZone.East, "cp_market", new Vector3(12, 3, 4));
        var note = ScriptableObject.CreateInstance<NoteJournalEntryData>();
        (note.ID, note.savedClueVariable) = (5, "Note5");
        PersistentScene.Global.NOTES.JournalEntries.Add(5, note);
        DialogueLua.SetVariable("Note5", 1); // the slot's game holds a note
        SaveGameInSlot(1, TownZone.East, "cp_market", 42, 7, 3723);
        DialogueLua.SetVariable("Note5", 0);

        var select = OpenSaveSelect();
        var slot = TitleScene.Slots[1];
        Assert.True(TitleScene.Slots[0].NewSave.activeSelf && TitleScene.Slots[2].NewSave.activeSelf);
        Assert.True(slot.ExistingSave.activeSelf);
        Assert.False(slot.NewSave.activeSelf);
        // 3723 s is 1 h 2 min 3 s, which gives "01:02:03". Happiness is 7, the four east
        // lightbulbs show as 4, and energy is 42.
        Assert.Equal(new[] { "east side", "<sprite=1> 7", "<sprite=4> 4", "<sprite=0> 42", "01:02:03" },
            new[] { slot.TMP_location.text, slot.TMP_happiness.text, slot.TMP_lighbulbs.text, slot.TMP_energy.text, slot.TMP_playtime.text });
        Assert.NotEmpty(slot.TMP_date.text);

        // S moves to slot 1. The first Space opens the start confirmation and the second one
        // confirms.
        Press(KeyCode.S);
        Press(KeyCode.Space);
        Engine.RunFor(0.5f);
        Assert.True(select.isInStartConfirmation);
        Press(KeyCode.Space);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "GYM_EAST", 5f));
        Engine.RunFor(0.5f);
        var global = PersistentScene.Global;
        Assert.Equal(new Vector3(12, 3, 4), global.PLAYER.transform.position);
        Assert.Equal((1, 42, 7, "cp_market"), (global.currentSaveSlot, global.ENERGY, global.HAPPINESS, global.lastCheckpoint));
        // Allows up to one second, since play time resumes counting after the load.
        Assert.InRange(global.playTime, 3723f, 3724f); // restored, and counting again
        Assert.True(global.UIMANAGER.gameView.noteJournalPersistentNotif.gameObject.activeSelf);
        Assert.Equal(PlayerGlobalData.GameState.Game, global.GAMESTATE);
        Assert.False(global.PLAYER.OVERRIDEMOVEMENT);
    }

    [Fact]
    public void SaveSlots_NewGameOnAnEmptySlotStartsTheIntroInTheSouth()
    {
        Boot();
        TownScene.Register("GYM_SOUTH", TownZone.South, "introSpawn", new Vector3(-5, 1, 8));
        var global = PersistentScene.Global;
        // Leftovers from an earlier game. The asserts below check that a new game resets each one.
        global.upg_radar.purchased = true;
        DialogueLua.SetVariable("Energy", global.ENERGY = 30);
        global.playTime = 600; // an earlier game's, as the credits leave it

        OpenSaveSelect();
        // Slot 0 is empty, so a single Space starts a new game with no confirmation step.
        Press(KeyCode.Space);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "GYM_SOUTH", 5f));
        Engine.RunFor(0.5f);
        Assert.Equal(new Vector3(-5, 1, 8), global.PLAYER.transform.position);
        Assert.True(global.isNewGame);
        Assert.Equal((0, 0, 0), (global.currentSaveSlot, global.ENERGY, DialogueLua.GetVariable("Energy").AsInt));
        Assert.False(global.upg_radar.purchased);
        Assert.InRange(global.playTime, 0f, 1f);
        Assert.Equal(TownZone.South, global.CurrentZone);
    }

    [Fact]
    public void SaveSlots_EraseThroughThePopupAndARefusedEraseKeepsTheSlot()
    {
        Boot();
        // Gives the delete popup a text to show.
        PersistentScene.Global.SETTINGS.tableSettings.SetFieldTextForLanguage("menu.deletefile", 0, "Erase?");
        SaveGameInSlot(1, TownZone.North, "cp", 1, 1, 10);
        var select = OpenSaveSelect();
        Press(KeyCode.S);
        Press(KeyCode.Space);
        Engine.RunFor(0.5f);

        // Q opens the delete popup from the start confirmation. X refuses, and the slot keeps its
        // save.
        Press(KeyCode.Q);
        Assert.True(select.deletePopUp.gameObject.activeSelf && PersistentScene.Global.UIMANAGER.isInPopup);
        Press(KeyCode.X);
        Assert.False(select.deletePopUp.gameObject.activeSelf);
        Assert.True(SaveSystem.HasSavedGameInSlot(1));
        Assert.True(TitleScene.Slots[1].ExistingSave.activeSelf);

        // This time Space confirms the erase. After 1.5 s the slot shows as new and the
        // confirmation is closed.
        Press(KeyCode.Q);
        Press(KeyCode.Space);
        Engine.RunFor(1.5f);
        Assert.False(SaveSystem.HasSavedGameInSlot(1));
        Assert.True(TitleScene.Slots[1].NewSave.activeSelf);
        Assert.False(TitleScene.Slots[1].ExistingSave.activeSelf);
        Assert.False(select.isInStartConfirmation);
    }

    [Fact]
    public void TitleScreen_StarsShowWhenAnySlotHoldsAFinishedGame()
    {
        Boot(() =>
        {
            // Slot 0 holds an unfinished game and slot 2 a finished one. The finished one alone is
            // enough for the stars.
            foreach (var (slot, complete) in new[] { (0, false), (2, true) })
            {
                var data = new SavedGameData();
                data.SetData("GameSummary", SaveSystem.Serialize(new GameSummarySaver.Data { gameComplete = complete }));
                SaveSystem.storer.StoreSavedGameData(slot, data);
            }
        });
        Assert.True(TitleScene.Get<UI_TitleScreenManager>().FX_Stars.activeSelf);
        Assert.Equal(1f, Shader.GetGlobalFloat("GUARDIAN_MODE"));
    }

    [Fact]
    public void SaveSlots_PointerBackOnTheSelectedSlotLetsItsClickLaunchIt()
    {
        Boot();
        var select = OpenSaveSelect();
        Press(KeyCode.S);
        var slot = TitleScene.Slots[1].gameObject;
        // Exit calls DeselectSlots, and entering calls SelectSlotMouse(1) to select the slot again
        // before the click.
        Engine.PointerExit(slot);
        Engine.PointerEnter(slot);
        Engine.Click(slot);
        Assert.True(select.isLoading);
        Assert.Equal(1, PersistentScene.Global.currentSaveSlot);
    }

    // Seconds after a quest starts, the player leaves for the title through the pause menu's settings page, then starts a
    // new game: the pending quest notice neither saves over another slot nor stays up, and the new game tracks its quest.
    [Fact]
    public void ExitToTitle_DropsThePendingQuestNoticeAndTheTrackedQuest()
    {
        Boot();
        var g = PersistentScene.Global;
        var quests = g.UIMANAGER.pauseView.questView;
        quests.savedTrackedQuest = "TrackedQuest";
        quests.ObjectiveMarker.Quests = new[] { new QuestMakers { quest = "001.The Spirit", entriesMarkers = new[] { new QuestEntryObjectiveMarkers() } } };
        g.UIMANAGER.gameView.mainQuestTracker.targetTable.SetFieldTextForLanguage("001.The Spirit.1", 0, "Follow");
        g.UIMANAGER.gameView.questStartEndNotification.table.SetFieldTextForLanguage("queststarted", 0, "New quest");
        SettingsScreen.TopLevelPage(g.SETTINGS);
        TownScene.Register("GYM_EAST", TownZone.East, "cp_market", new Vector3(12, 3, 4));
        TownScene.Register("GYM_SOUTH", TownZone.South, "introSpawn", new Vector3(-5, 1, 8));
        SaveGameInSlot(0, TownZone.North, "cp", 7, 1, 10); // another player's game
        SaveGameInSlot(1, TownZone.East, "cp_market", 42, 7, 3723);
        // Keeps slot 0's file text, so any later write to that slot shows up as a change.
        var slot0 = System.IO.Path.Combine(Application.persistentDataPath, "saves", "save0.dat");
        var other = System.IO.File.ReadAllText(slot0);

        OpenSaveSelect();
        Press(KeyCode.S);
        Press(KeyCode.Space);
        Engine.RunFor(0.5f);
        Press(KeyCode.Space);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "GYM_EAST", 5f));
        Lua.Run("ActivateQuest('001.The Spirit')");
        Engine.RunFor(1.5f); // the banner is up, its notice (and save) 5 s away
        // Escape opens the pause menu, and the two E presses move on to its settings page.
        Press(KeyCode.Escape);
        Press(KeyCode.E);
        Press(KeyCode.E);
        g.SETTINGS.OnExitToTitle();
        SettingsScreen.Answer(true);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 5f));
        // Waits 8 s, past the 5 s notice delay, so a notice still pending would have fired by now.
        Engine.RunFor(8f);
        Assert.Equal(other, System.IO.File.ReadAllText(slot0));
        Assert.False(g.UIMANAGER.gameView.questStartEndNotification.gameObject.activeSelf);

        OpenSaveSelect();
        Press(KeyCode.S);
        Press(KeyCode.S);
        // S twice moves to slot 2.
        Press(KeyCode.Space); // slot 2 is empty: a new game
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "GYM_SOUTH", 5f));
        Lua.Run("ActivateQuest('001.The Spirit')");
        // 7 s is past the quest notice's 5 s delay.
        Engine.RunFor(7f);
        Assert.Equal(("001.The Spirit", "001.The Spirit"), (quests._currentTrackedQuest, DialogueLua.GetVariable("TrackedQuest").AsString));
    }
}
