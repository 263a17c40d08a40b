using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;

// The shared fixture: the persistent scene (build index 1) as its data would hold it. PlayerGlobalData, the
// player and every manager and view they reach are one object each; the scene references between them are
// wired as the scene wires them, and each UI leaf (texts, images, groups, children) is an object of its own.
public static class PersistentScene
{
    // Scene content that belongs to the towns or is runtime state, not to the persistent scene.
    static readonly Type[] TownContent =
    {
        typeof(Minigame), typeof(NeighborhoodManager), typeof(SpiritBox), typeof(SpiritFragment), typeof(WireAnchor),
        typeof(South_StoryFlow), typeof(East_StoryFlow), typeof(West_StoryFlow), typeof(North_StoryFlow),
    };

    public static readonly Dictionary<Type, Component> Singletons = new Dictionary<Type, Component>();
    static UnityEngine.Audio.AudioMixer mixer; // the one mixer asset the scene's fields share
    static readonly Assembly GameAssembly = typeof(PlayerGlobalData).Assembly;

    public static PlayerGlobalData Global => PlayerGlobalData.Instance ? PlayerGlobalData.Instance : Get<PlayerGlobalData>();
    public static T Get<T>() where T : Component => (T)Singletons[typeof(T)];

    public static void Register(int buildIndex = 1)
    {
        Engine.SetSceneBuilder(BuildList.Scenes[buildIndex], Build);
    }

    // Builds the persistent objects into the scene being built (or the active scene); data, when given, sets the
    // scene's data on them before they wake.
    public static void Build() => Build(null);
    public static void Build(Action data)
    {
        Singletons.Clear();
        mixer = null;
        var before = new HashSet<GameObject>(Engine.AllGameObjects);
        Engine.Build(() =>
        {
            var root = new GameObject("PERSISTENT");
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            var player = new GameObject("Player") { tag = "Player" };
            player.AddComponent<Rigidbody>();
            player.AddComponent<CapsuleCollider>();
            player.AddComponent<Animator>();
            Add<MousePlayerController>(player);
            Add<MouseAnimationController>(player);
            Add<MouseCameraController>(Child(player.GetComponent<MousePlayerController>(), "Camera Controls", false));
            Add<PlayerGlobalData>(root);
            Add<GameSettingsSaver>(root);
            Add<DialogueSystemController>(new GameObject("Dialogue Manager"));
            foreach (var t in new[] { typeof(LightbulbsSaver), typeof(AchievementProgressSaver), typeof(PlayerUpgradesSaver), typeof(HatsSaver), typeof(GameSummarySaver) })
                Add(t, new GameObject(t.Name));
            var pending = new Queue<(Component, int)>(Singletons.Values.Select(c => (c, 0)));
            pending.Enqueue((cam.GetComponent<Camera>(), 0));
            while (pending.Count > 0) { var (c, d) = pending.Dequeue(); Wire(c, pending, d); }
            Get<MousePlayerController>().VIZ_Electrik.AddComponent<Dreamteck.Splines.SplineFollower>();
            var global = Get<PlayerGlobalData>();
            foreach (var k in new[] { "questjournal", "notes", "settings", "lang.en", "lang.fr", "lang.es", "lang.de", "lang.zhcn" })
                Get<UI_SettingViewManager>().tableSettings.SetFieldTextForLanguage(k, 0, k);
            Get<UI_PauseViewManager>().tableSettings = Get<UI_SettingViewManager>().tableSettings;
            Get<UI_SettingViewManager>().opt_language.values.AddRange(new[] { "lang.en", "lang.fr", "lang.es", "lang.de", "lang.zhcn" });
            Get<UI_SettingViewManager>().screenResOptions.DontLocalize = true;
            Get<HatsManager>().hatsPrefabs = Enumerable.Range(0, 6).Select(i => new GameObject("Hat" + i)).ToArray();
            global.cam = cam.GetComponent<Camera>();
            global.upgrades = new[] { global.upg_clue, global.upg_mapSouth, global.upg_mapEast, global.upg_photo, global.upg_teleport1, global.upg_mapNorth, // OnUpgradeApplied's order
                global.upg_stamps, global.upg_sprint, global.upg_mapWest, global.upg_radar, global.upg_golden, global.upg_teleport2 };
            var zoneCollider = Get<MousePlayerController>().zoneDetectionObject.gameObject; // what zones and kibblin boxes detect
            zoneCollider.tag = "PlayerZoneCollider";
            zoneCollider.AddComponent<SphereCollider>().isTrigger = true;
            saverKeys(global);
            Get<MousePlayerController>().defaultDialogueCam.m_LookAt = Child(Get<MousePlayerController>(), "DialogueLookAt", false).transform;
            var selector = Get<MousePlayerController>().selector;
            selector.gameObject.AddComponent<SphereCollider>().isTrigger = true;
            Add<UsableIncontrol>(selector.gameObject).selector = selector;
            Get<UI_MainQuestTracker>().targetTable = ScriptableObject.CreateInstance<TextTable>();
            var events = Get<DialogueSystemController>().gameObject.AddComponent<DialogueSystemEvents>().conversationEvents;
            events.onConversationStart.AddListener(_ => Get<MousePlayerController>().StartConversation());
            events.onConversationEnd.AddListener(_ => Get<MousePlayerController>().EndConversation());
            Get<GameSummarySaver>().key = "GameSummary";
            // The Save System's scene transition goes through the loading scene and calls the loading hooks.
            var transition = new GameObject("Save System", typeof(SaveSystem)).AddComponent<StandardSceneTransitionManager>();
            transition.loadingSceneName = "LoadingScreen";
            transition.leaveSceneTransition.onTransitionStart.AddListener(global.loadLeaveSceneSTART);
            transition.leaveSceneTransition.onTransitionEnd.AddListener(global.loadLeaveSceneEND);
            transition.enterSceneTransition.onTransitionStart.AddListener(global.loadEnterSceneSTART);
            transition.enterSceneTransition.onTransitionEnd.AddListener(global.loadEnterSceneEND);
            uiParts(Get<UI_Manager>(), global.cam);
            data?.Invoke();
            // PlayerGlobalData keeps its root across scene loads; the scene holds the rest under it.
            foreach (var g in Engine.AllGameObjects.Where(g => g.transform.parent == null && g != root && !before.Contains(g)))
                g.transform.SetParent(root.transform, false);
        });
    }

    // The UI's scene data that the generic wiring does not make: the mixer snapshots, fields whose names read as
    // runtime state, the objective marker on the HUD with the main camera, the journal's scrolled list, one object
    // per HUD notice, the map's parts and interaction handler, and the screens that start hidden.
    static void uiParts(UI_Manager ui, Camera cam)
    {
        mapParts(ui.mapController);
        var mixer = new UnityEngine.Audio.AudioMixer();
        foreach (var n in new[] { "Snap_PauseMenu", "Snap_Dialogue", "Snap_Game", "Snap_Telepathy" })
            typeof(UI_Manager).GetField(n, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ui, new UnityEngine.Audio.AudioMixerSnapshot { name = n, audioMixer = mixer });
        var marker = ui.pauseView.questView.ObjectiveMarker;
        marker.transform.SetParent(ui.transform, false);
        marker.targetCanvas = Child(marker, "targetCanvas", true).AddComponent<CanvasGroup>();
        marker.MainCam = cam;
        marker.cam = cam.transform;
        ui.gameView.mainQuestTracker.targetTable = ScriptableObject.CreateInstance<TextTable>();
        var notes = ui.pauseView.noteJournalView;
        var scroll = Child(notes, "Scroll", true).AddComponent<UnityEngine.UI.ScrollRect>();
        scroll.content = (RectTransform)Child(scroll, "Content", true).transform;
        notes.EntriesRoot = scroll.content;
        notes.scrollSnap = scroll.gameObject.AddComponent<ScrollRectFocusSelection>();
        ui.gameView.noteJournalNotification = Child(ui.gameView, "noteJournalNotification", true).AddComponent<UI_QuestNotification>();
        ui.gameView.lightbulbUpgradeNotification = Child(ui.gameView, "lightbulbUpgradeNotification", true).AddComponent<UI_QuestNotification>();
        Wire(Add<MapInteractions>(ui.mapController.gameObject), new Queue<(Component, int)>(), 0);
        ui.mapController.gameObject.SetActive(false);
        ui.photoModeManager.gameObject.SetActive(false);
        ui.CanvasAutoSave.SetActive(false);
        ui.pauseView.settingsView.popup.gameObject.SetActive(false);
        Get<TutorialPopUpManager>().popupRoot.gameObject.SetActive(false);
    }

    // One map: the zoom transform scales the map rect that pans, pins and zones sit on the map and only its graphics
    // are raycast; the cursor is the view's centre; a zone is its own image.
    static void mapParts(Map.MapController map)
    {
        void set(object o, string field, object v) => o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, v);
        Component part(string field) => (Component)typeof(Map.MapController).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(map);
        var zoom = Child(map, "Zoom", true).transform;
        var rect = new GameObject("Map", typeof(RectTransform)).transform;
        rect.SetParent(zoom, false);
        set(part("_zoom"), "_zoomTransform", zoom);
        set(part("_pan"), "_mapRect", rect);
        foreach (var c in new[] { part("_pinController"), part("_zoneController") }) { set(c, "_mapRect", rect); set(c, "_cursorRect", part("_cursor").transform); }
        set(part("_zoneController"), "_graphicRaycaster", rect.gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>());
        var zone = Singletons[typeof(Map.Zones.Zone)];
        set(zone, "_image", zone.gameObject.AddComponent<UnityEngine.UI.Image>());
        set(zone, "_rectTransform", zone.transform);
    }

    static void saverKeys(PlayerGlobalData g)
    {
        g.saver_lightbulbs.key = "lightbulbsData";
        g.saver_achievements.key = "achievementsProgress";
        g.saver_ugprades.key = "PlayerUpgrades";
        g.saver_hats.key = "Hats";
    }

    static Component Add(Type t, GameObject go)
    {
        var c = go.AddComponent(t);
        Singletons[t] = c;
        return c;
    }
    static T Add<T>(GameObject go) where T : Component => (T)Add(typeof(T), go);

    static bool LooksLikeRuntimeState(FieldInfo f)
    {
        var n = f.Name.TrimStart('_').ToLowerInvariant();
        return n.StartsWith("current") || n.StartsWith("last") || n.StartsWith("selected") || n.StartsWith("target") || n.StartsWith("active")
            || f.GetCustomAttributes(true).Any(a => a is HideInInspector || a.GetType().Name == "ReadOnlyAttribute");
    }

    static void Wire(Component c, Queue<(Component, int)> pending, int depth)
    {
        for (var t = c.GetType(); t != null && t.Assembly != typeof(Component).Assembly; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!Engine.IsSerializedField(f) || LooksLikeRuntimeState(f)) continue;
                if (f.GetValue(c) is UnityEngine.Object o && o) continue;
                var v = Make(f.FieldType, c, f.Name, pending, depth);
                if (v != null) f.SetValue(c, v);
            }
    }

    static object Make(Type type, Component owner, string name, Queue<(Component, int)> pending, int depth)
    {
        if (type == typeof(GameObject)) return Child(owner, name, false);
        if (type == typeof(Transform)) return Child(owner, name, false).transform;
        if (type == typeof(RectTransform)) return Child(owner, name, true).transform;
        if (type == typeof(UnityEngine.Audio.AudioMixerSnapshot)) return new UnityEngine.Audio.AudioMixerSnapshot { name = name };
        if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
        {
            var so = ScriptableObject.CreateInstance(type);
            so.name = name;
            return so;
        }
        if (type == typeof(UnityEngine.Audio.AudioMixer)) return mixer ?? (mixer = new UnityEngine.Audio.AudioMixer { name = name });
        if (!typeof(Component).IsAssignableFrom(type)) return null;
        if (typeof(SettingMenuOption).IsAssignableFrom(type)) // each settings row is its own object
        {
            var row = Child(owner, name, true).AddComponent(type);
            pending.Enqueue((row, depth + 1));
            return row;
        }
        foreach (var kv in Singletons) if (type.IsAssignableFrom(kv.Key)) return kv.Value;
        if (type.Assembly == GameAssembly)
        {
            if (type.IsAbstract || TownContent.Any(x => x.IsAssignableFrom(type)) || depth > 3) return null;
            var comp = Add(type, Child(owner, type.Name, IsUI(owner)));
            pending.Enqueue((comp, depth + 1));
            return comp;
        }
        if (type.IsAbstract || type.IsInterface) return null;
        return Child(owner, name, true).AddComponent(type);
    }

    static bool IsUI(Component c) => c.transform is RectTransform || c.GetType().Name.StartsWith("UI_");

    static GameObject Child(Component owner, string name, bool ui)
    {
        var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(owner.transform, false);
        return go;
    }
}
