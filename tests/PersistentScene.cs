/*
 * Builds the persistent scene for the test engine. Register ties Build to a scene index. Build
 * clears the registry and creates the event system, the camera, the player, PlayerGlobalData, the
 * dialogue manager and the savers; Add records each of them by type in Singletons. A breadth-first
 * queue then wires every component: Wire passes each field through Fill to Make, which returns
 * child objects, new assets, shared singletons, or new game components that are registered and
 * queued in turn. After that pass, Build sets what the generic wiring cannot produce, runs the
 * optional data callback, and moves every new root object under "PERSISTENT". Get<T> works only
 * once Add or Make has registered T.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using static SceneData;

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

    /// <summary>
    /// One component per type. Add overwrites an existing entry of the same type. Make returns the
    /// first entry whose key can be assigned to the requested field type.
    /// </summary>
    public static readonly Dictionary<Type, Component> Singletons = new Dictionary<Type, Component>();
    /// <summary>
    /// Make creates this mixer on first request and reuses it afterwards; Build clears it. uiParts
    /// uses a separate local mixer for the snapshots.
    /// </summary>
    static UnityEngine.Audio.AudioMixer mixer; // the one mixer asset the scene's fields share
    /// <summary>
    /// Make creates and queues new components only for types from this assembly.
    /// </summary>
    static readonly Assembly GameAssembly = typeof(PlayerGlobalData).Assembly;

    /// <summary>
    /// Uses the live instance when Unity's boolean check finds one; otherwise uses the registered
    /// component.
    /// </summary>
    public static PlayerGlobalData Global => PlayerGlobalData.Instance ? PlayerGlobalData.Instance : Get<PlayerGlobalData>();
    /// <summary>
    /// Throws KeyNotFoundException when the exact type was never registered.
    /// </summary>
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
        // Snapshots the objects that already exist, so that only objects made by this build are
        // moved under the root at the end.
        var before = new HashSet<GameObject>(Engine.AllGameObjects);
        Engine.Build(() =>
        {
            var root = new GameObject("PERSISTENT");
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            // The player comes first, so its controller, camera controller and animation
            // controller are registered before any other component's fields are wired.
            Player(cam.GetComponent<Camera>());
            Add<PlayerGlobalData>(root);
            Add<GameSettingsSaver>(root);
            Add<DialogueSystemController>(new GameObject("Dialogue Manager"));
            foreach (var t in new[] { typeof(LightbulbsSaver), typeof(AchievementProgressSaver), typeof(PlayerUpgradesSaver), typeof(HatsSaver), typeof(GameSummarySaver) })
                Add(t, new GameObject(t.Name));
            // The queue is seeded with every component registered so far at depth 0, plus the
            // camera, which is not registered. Components created during wiring are queued by Make
            // itself.
            var pending = new Queue<(Component, int)>(Singletons.Values.Select(c => (c, 0)));
            pending.Enqueue((cam.GetComponent<Camera>(), 0));
            // Depth grows by one per level; past depth 3, Make returns null for game types, which
            // ends the chain.
            while (pending.Count > 0) { var (c, d) = pending.Dequeue(); Wire(c, pending, d); }
            var global = Get<PlayerGlobalData>();
            // Each settings key gets itself as its text for language 0.
            foreach (var k in new[] { "questjournal", "notes", "settings", "lang.en", "lang.fr", "lang.es", "lang.de", "lang.zhcn" })
                Get<UI_SettingViewManager>().tableSettings.SetFieldTextForLanguage(k, 0, k);
            // The pause view shares the settings view's table.
            Get<UI_PauseViewManager>().tableSettings = Get<UI_SettingViewManager>().tableSettings;
            Get<UI_SettingViewManager>().opt_language.values.AddRange(new[] { "lang.en", "lang.fr", "lang.es", "lang.de", "lang.zhcn" });
            Get<UI_SettingViewManager>().screenResOptions.DontLocalize = true;
            Get<HatsManager>().hatsPrefabs = Enumerable.Range(0, 6).Select(i => new GameObject("Hat" + i)).ToArray();
            global.cam = cam.GetComponent<Camera>();
            global.upgrades = new[] { global.upg_clue, global.upg_mapSouth, global.upg_mapEast, global.upg_photo, global.upg_teleport1, global.upg_mapNorth, // OnUpgradeApplied's order
                global.upg_stamps, global.upg_sprint, global.upg_mapWest, global.upg_radar, global.upg_golden, global.upg_teleport2 };
            saverKeys(global);
            // The selector gets a trigger sphere and a UsableIncontrol pointed back at it; Add
            // registers that component.
            var selector = Get<MousePlayerController>().selector;
            selector.gameObject.AddComponent<SphereCollider>().isTrigger = true;
            Add<UsableIncontrol>(selector.gameObject).selector = selector;
            Get<UI_MainQuestTracker>().targetTable = ScriptableObject.CreateInstance<TextTable>();
            var events = Get<DialogueSystemController>().gameObject.AddComponent<DialogueSystemEvents>().conversationEvents;
            // Conversation start and end switch the mouse controller in and out of conversation.
            events.onConversationStart.AddListener(_ => Get<MousePlayerController>().StartConversation());
            events.onConversationEnd.AddListener(_ => Get<MousePlayerController>().EndConversation());
            Get<GameSummarySaver>().key = "GameSummary";
            Get<DialogueSystemController>().initialDatabase = mainQuest();
            // The Save System's scene transition goes through the loading scene and calls the loading hooks.
            var transition = new GameObject("Save System", typeof(SaveSystem)).AddComponent<StandardSceneTransitionManager>();
            transition.loadingSceneName = "LoadingScreen";
            transition.leaveSceneTransition.onTransitionStart.AddListener(global.loadLeaveSceneSTART);
            transition.leaveSceneTransition.onTransitionEnd.AddListener(global.loadLeaveSceneEND);
            transition.enterSceneTransition.onTransitionStart.AddListener(global.loadEnterSceneSTART);
            transition.enterSceneTransition.onTransitionEnd.AddListener(global.loadEnterSceneEND);
            var dial = Get<UI_NumberResponseMenu>();   // the number dial's digits
            // The dial gets four default digits and three price digits, each on its own child.
            dial.defaultSelectors = Digits(dial, 4);
            dial.priceSelectors = Digits(dial, 3);
            // Runs after the wiring pass, because it reaches into views that the pass created.
            uiParts(Get<UI_Manager>(), global.cam);
            // Runs after all wiring, so values it sets replace the wired ones.
            data?.Invoke();
            // PlayerGlobalData keeps its root across scene loads; the scene holds the rest under it.
            foreach (var g in Engine.AllGameObjects.Where(g => g.transform.parent == null && g != root && !before.Contains(g)))
                g.transform.SetParent(root.transform, false);
        });
    }

    // The database always holds the game's quests: the main one (an id apart from the tests' own databases), trackable,
    // with the title, description and step the journal reads.
    static DialogueDatabase mainQuest()
    {
        // Quest item 100, with text fields, a boolean Trackable field and a numeric Entry Count of
        // 1.
        var db = ScriptableObject.CreateInstance<DialogueDatabase>();
        var q = new Item { id = 100, Name = "001.The Spirit" };
        foreach (var (f, v) in new[] { ("Display Name", "The Spirit"), ("Description", "Find the spirit"), ("State", "unassigned"), ("Entry 1", "Follow the spirit") })
            q.fields.Add(new Field(f, v));
        q.fields.Add(new Field("Trackable", "True", FieldType.Boolean));
        q.fields.Add(new Field("Entry Count", "1", FieldType.Number));
        db.items.Add(q);
        return db;
    }

    /// <summary>
    /// Each digit sits on its own child with its index. Wiring starts at depth 4, so Make returns
    /// no new game components for it; anything Make queues goes into a throwaway queue and is never
    /// wired.
    /// </summary>
    static UI_NumberSelector[] Digits(UI_NumberResponseMenu dial, int n) => Enumerable.Range(0, n).Select(i =>
    {
        var s = Child(dial, "Digit" + i, true).AddComponent<UI_NumberSelector>();
        s.index = i;
        Wire(s, new Queue<(Component, int)>(), 4);
        return s;
    }).ToArray();

    // The UI's scene data that the generic wiring does not make: the mixer snapshots, fields whose names read as
    // runtime state, the journal's texts, the objective marker on the HUD with the main camera, the journal's scrolled
    // list, one object per HUD notice, the map's parts and interaction handler, and the screens that start hidden.
    static void uiParts(UI_Manager ui, Camera cam)
    {
        mapParts(ui.mapController);
        // The four snapshots are private fields, set by reflection, and all point to one new
        // mixer.
        var mixer = new UnityEngine.Audio.AudioMixer();
        foreach (var n in new[] { "Snap_PauseMenu", "Snap_Dialogue", "Snap_Game", "Snap_Telepathy" })
            typeof(UI_Manager).GetField(n, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ui, new UnityEngine.Audio.AudioMixerSnapshot { name = n, audioMixer = mixer });
        var journal = ui.pauseView.questView;
        journal.GenericTextQuest.SetFieldTextForLanguage("Locked", 0, "Locked");
        foreach (var k in new[] { "track", "untrack" }) journal.tableSettings.SetFieldTextForLanguage(k, 0, k);
        // The objective marker moves under the UI root and gets a canvas group. targetCanvas and
        // the tracker's targetTable are set here because their names start with "target", which
        // LooksLikeRuntimeState leaves null.
        var marker = journal.ObjectiveMarker;
        marker.transform.SetParent(ui.transform, false);
        marker.targetCanvas = Child(marker, "targetCanvas", true).AddComponent<CanvasGroup>();
        marker.MainCam = cam;
        marker.cam = cam.transform;
        ui.gameView.mainQuestTracker.targetTable = ScriptableObject.CreateInstance<TextTable>();
        var notes = ui.pauseView.noteJournalView;
        // The notes journal lists its entries in the content of a scroll rect.
        var scroll = Child(notes, "Scroll", true).AddComponent<UnityEngine.UI.ScrollRect>();
        scroll.content = (RectTransform)Child(scroll, "Content", true).transform;
        notes.EntriesRoot = scroll.content;
        notes.scrollSnap = scroll.gameObject.AddComponent<ScrollRectFocusSelection>();
        ui.gameView.noteJournalNotification = Child(ui.gameView, "noteJournalNotification", true).AddComponent<UI_QuestNotification>();
        ui.gameView.lightbulbUpgradeNotification = Child(ui.gameView, "lightbulbUpgradeNotification", true).AddComponent<UI_QuestNotification>();
        // MapInteractions is registered and wired at depth 0, so it may get new game components,
        // but those go into a throwaway queue and are not wired themselves.
        Wire(Add<MapInteractions>(ui.mapController.gameObject), new Queue<(Component, int)>(), 0);
        // These screens start hidden.
        ui.mapController.gameObject.SetActive(false);
        ui.photoModeManager.gameObject.SetActive(false);
        ui.CanvasAutoSave.SetActive(false);
        ui.pauseView.settingsView.popup.gameObject.SetActive(false);
        ui.pauseView.settingsView.rebindController.gameObject.SetActive(false);
        ui.pauseView.settingsView.gameObject.SetActive(false);
        ui.pauseView.gameObject.SetActive(false);
        Get<TutorialPopUpManager>().popupRoot.gameObject.SetActive(false);
    }

    // One map: the zoom transform scales the map rect that pans, pins and zones sit on the map and only its graphics
    // are raycast; the cursor is the view's centre; a zone is its own image.
    static void mapParts(Map.MapController map)
    {
        // set writes a public or private instance field found on the runtime type; part reads one
        // of the map controller's fields. A missing name ends in a NullReferenceException.
        void set(object o, string field, object v) => o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, v);
        Component part(string field) => (Component)typeof(Map.MapController).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(map);
        var zoom = Child(map, "Zoom", true).transform;
        // The map rect is a RectTransform placed under the zoom transform.
        var rect = new GameObject("Map", typeof(RectTransform)).transform;
        rect.SetParent(zoom, false);
        set(part("_zoom"), "_zoomTransform", zoom);
        set(part("_pan"), "_mapRect", rect);
        // The pin and zone controllers share the map rect and take the cursor's transform.
        foreach (var c in new[] { part("_pinController"), part("_zoneController") }) { set(c, "_mapRect", rect); set(c, "_cursorRect", part("_cursor").transform); }
        set(part("_zoneController"), "_graphicRaycaster", rect.gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>());
        // The zone component must already be registered by the wiring pass, or the lookup throws.
        var zone = Singletons[typeof(Map.Zones.Zone)];
        set(zone, "_image", zone.gameObject.AddComponent<UnityEngine.UI.Image>());
        set(zone, "_rectTransform", zone.transform);
    }

    // The persistent player as the scene holds it: body (layer 11) with controller, mover, capsule and animation
    // controller; the model root turning toward the velocity with the rig (animator, footstep events, bones) under
    // it; the camera controls, the free-look cameras, the wire spark (VIZ_Electrik) with its spline follower, the
    // zone collider and the auto-shock trail prefab. Sizes are the mouse's; masks are the project's layers
    // (0 ground and walls, 7 electric walls, 11 player, 25 interactables, 26 conductive props).
    public const int ElectricWallLayer = 7, PlayerLayer = 11, InteractableLayer = 25, ConductiveLayer = 26;
    static void Player(Camera cam)
    {
        Engine.SetLayerName(PlayerLayer, "Player");
        Engine.SetLayerName(InteractableLayer, "Interactable");
        Engine.SetLayerName(ConductiveLayer, "Conductive");
        // The body is tagged Player on layer 11 and has a rigidbody and a small capsule of radius
        // 0.03 and height 0.1.
        var player = new GameObject("Player") { tag = "Player", layer = PlayerLayer };
        player.AddComponent<Rigidbody>();
        var capsule = player.AddComponent<CapsuleCollider>();
        capsule.radius = 0.03f; capsule.height = 0.1f; capsule.center = new Vector3(0, 0.05f, 0);
        player.AddComponent<Mover>().stepHeight = 0.2f;
        var p = Add<MousePlayerController>(player);
        p.capsuleCollider = capsule;
        p.movementSpeed = 1f; p.gravity = 10f; p.jumpSpeed = 0f; p.crouchSpeed = 0.5f;
        // Shock reaches layers 25 and 26: (1 << 25) | (1 << 26) = 100663296.
        p.ShockMeleeRadius = 0.3f; p.ShockablePropsLayers = (1 << InteractableLayer) | (1 << ConductiveLayer);
        // Mask 1 is layer 0. Ledges also include the electric walls: 1 | (1 << 7) = 129.
        p.AutoClimbLedgeLayer = 1 | (1 << ElectricWallLayer); p.ClimbingLayer = 1; p.FallDetectionLayers = 1;
        p.maxGrabHeight = 0.25f; p.minGrabHeight = 0.06f; p.AutoClimbWallMaxDistance = 0.1f; p.horizontalDistanceCheck = 0.1f;
        p.WallClimbDetection = 0.08f; p.VineClimbStartOffset = 0.04f; p.VineClimbOffsetY = 0.05f;
        p.finalClimbPosOffset = new Vector3(0, 0, -0.05f); p.AnimClimbOffset = new Vector3(0, 0.01f, -0.05f);
        p.FallCatchClimbOffset = new Vector3(0, 0.01f, -0.05f); p.FallCatchHeight = 0.3f; p.qj_animOffset = new Vector3(0, 0, 0.06f);
        p.fallHeight = 1f; p.smallFallHeight = 0.2f; p.KibblinFollowingVar = "KibblinFollowing";
        // Every public AnimationCurve field on the controller becomes a linear curve from 0 to 1.
        foreach (var f in typeof(MousePlayerController).GetFields().Where(f => f.FieldType == typeof(AnimationCurve)))
            f.SetValue(p, AnimationCurve.Linear(0, 0, 1, 1));
        p.modelRoot = Node("Model", player.transform);
        p._VelocityTurner = p.modelRoot.gameObject.AddComponent<TurnTowardControllerVelocity>();
        p.ForwardHelper = Node("ForwardHelper", player.transform).gameObject.AddComponent<TurnTowardControllerVelocity>();
        var rig = Node("Rig", p.modelRoot);
        var anim = player.AddComponent<MouseAnimationController>();
        // The animation controller is added directly and then registered; Add would create a
        // second component.
        Singletons[typeof(MouseAnimationController)] = anim;
        anim.animator = rig.gameObject.AddComponent<Animator>();
        anim.ModelRoot = p.modelRoot; anim.ModelRootTurnVelocity = p._VelocityTurner;
        anim.Spine2 = Node("Spine2", rig); anim.Spine3 = Node("Spine3", anim.Spine2); anim.Neck = Node("Neck", anim.Spine3);
        p.animControllerTEMP = anim;
        p.FootStepController = Add<MouseAnimationEvents>(rig.gameObject);
        // Every public string field of the footstep events is set to its own field name.
        foreach (var f in typeof(MouseAnimationEvents).GetFields().Where(f => f.FieldType == typeof(string)))
            f.SetValue(p.FootStepController, f.Name);
        typeof(MouseAnimationController).GetField("squeakSound", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(anim, "squeak");
        // The six private physic-material fields each get a material named after the field.
        foreach (var f in new[] { "phys_wood", "phys_metal", "phys_gravel", "phys_grass", "phys_cloth", "phys_water" })
            typeof(MousePlayerController).GetField(f, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(p, new PhysicMaterial { name = f });
        var look = Node("CameraControls", player.transform).gameObject.AddComponent<MouseCameraController>();
        look.tr = look.transform; look.cam = cam;
        Singletons[typeof(MouseCameraController)] = look;
        p.CamLookUp = Node("CamLookUp", player.transform);
        // Six free-look cameras follow the player. Five look at CamLookUp; the dialogue camera
        // looks at a separate object. Each one is stored in the controller's public field of the
        // same name.
        foreach (var f in new[] { "playerCam", "crouchCam", "tunnelCam", "vineClimbCam", "defaultDialogueCam", "sewerCam" })
        {
            var c = new GameObject(f).AddComponent<Cinemachine.CinemachineFreeLook>();
            c.m_LookAt = f == "defaultDialogueCam" ? new GameObject("DialogueLookAt").transform : p.CamLookUp;
            c.m_Follow = player.transform;
            c.gameObject.AddComponent<CinemachineFreeLook_InputSwapSpeed>();
            typeof(MousePlayerController).GetField(f).SetValue(p, c);
        }
        p.VIZ_Electrik = Node("VIZ_Electrik", player.transform).gameObject;
        p.VIZ_Electrik.AddComponent<Dreamteck.Splines.SplineFollower>();
        p.eletrickSource = p.VIZ_Electrik.AddComponent<AudioSource>();
        // The zone collider is a trigger sphere of radius 0.03, tagged for the zones to find.
        p.zoneDetectionObject = Node("ZoneDetection", player.transform);
        p.zoneDetectionObject.gameObject.tag = "PlayerZoneCollider";
        p.zoneDetectionObject.gameObject.AddComponent<SphereCollider>().isTrigger = true;
        p.zoneDetectionObject.GetComponent<SphereCollider>().radius = 0.03f;
        // The auto-shock trail is built inactive, with a trail renderer and particles, and is held
        // as the prefab.
        var trail = new GameObject("FX_AutoShockTrail");
        trail.SetActive(false);
        var fx = trail.AddComponent<FX_AutoShockTrail>();
        fx._trail = trail.AddComponent<TrailRenderer>(); fx._trail.time = 0.1f;
        fx._particles = trail.AddComponent<ParticleSystem>();
        fx.jumpMinMax = new Vector2(0.05f, 0.1f); fx.durationMinMax = new Vector2(0.1f, 0.2f);
        p.VFX_PrefabAutoshock = trail;
        p.MouseSkinnedMesh = Node("Body", rig).gameObject.AddComponent<SkinnedMeshRenderer>();
        // Two body and two powered-body materials, plus a fur pair; the mesh starts with the two
        // plain body materials.
        p.Mat_Body = new[] { new Material((Shader)null), new Material((Shader)null) };
        p.Mat_Pwr_Body = new[] { new Material((Shader)null), new Material((Shader)null) };
        p.Mat_Fur = new Material((Shader)null); p.Mat_Pwr_Fur = new Material((Shader)null);
        p.MouseSkinnedMesh.sharedMaterials = new[] { p.Mat_Body[0], p.Mat_Body[1] };
        anim.Lila_Body = p.MouseSkinnedMesh;
    }

    static Transform Node(string name, Transform parent)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        return t;
    }

    static void saverKeys(PlayerGlobalData g)
    {
        g.saver_lightbulbs.key = "lightbulbsData";
        g.saver_achievements.key = "achievementsProgress";
        g.saver_ugprades.key = "PlayerUpgrades";
        g.saver_hats.key = "Hats";
    }

    /// <summary>
    /// Adds the component and records it under its exact type, replacing any earlier entry.
    /// </summary>
    static Component Add(Type t, GameObject go)
    {
        var c = go.AddComponent(t);
        Singletons[t] = c;
        return c;
    }
    static T Add<T>(GameObject go) where T : Component => (T)Add(typeof(T), go);

    /// <summary>
    /// Strips leading underscores and lowercases the name before checking the prefixes. For
    /// example, "_currentIndex" becomes "currentindex" and matches. A field also counts as runtime
    /// state when it has HideInInspector or an attribute named ReadOnlyAttribute.
    /// </summary>
    static bool LooksLikeRuntimeState(FieldInfo f)
    {
        var n = f.Name.TrimStart('_').ToLowerInvariant();
        return n.StartsWith("current") || n.StartsWith("last") || n.StartsWith("selected") || n.StartsWith("target") || n.StartsWith("active")
            || f.GetCustomAttributes(true).Any(a => a is HideInInspector || a.GetType().Name == "ReadOnlyAttribute");
    }

    /// <summary>
    /// Fields judged to be runtime state get null; every other field gets whatever Make returns.
    /// </summary>
    static void Wire(Component c, Queue<(Component, int)> pending, int depth) =>
        Fill(c, AboveEngine, f => LooksLikeRuntimeState(f) ? null : Make(f.FieldType, c, f.Name, pending, depth));

    /// <summary>
    /// The order of the checks decides the result. GameObject, Transform and RectTransform fields
    /// get a child named after the field, and only the RectTransform case asks for a UI child.
    /// Snapshots and concrete ScriptableObjects are new and named after the field, while the mixer
    /// is shared. Non-component types get null.
    /// </summary>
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
        // A settings row is created for each field even when its type is already registered, and
        // it is queued one level deeper.
        if (typeof(SettingMenuOption).IsAssignableFrom(type)) // each settings row is its own object
        {
            var row = Child(owner, name, true).AddComponent(type);
            pending.Enqueue((row, depth + 1));
            return row;
        }
        // A registered component of a compatible type is reused, so all fields asking for one type
        // share one object.
        foreach (var kv in Singletons) if (type.IsAssignableFrom(kv.Key)) return kv.Value;
        if (type.Assembly == GameAssembly)
        {
            // Abstract types, town content and anything deeper than level 3 stay null. Otherwise
            // the new component is registered, so later fields reuse it, and it is queued for
            // wiring.
            if (type.IsAbstract || TownContent.Any(x => x.IsAssignableFrom(type)) || depth > 3) return null;
            // The child is a UI child when the owner is UI.
            var comp = Add(type, Child(owner, type.Name, IsUI(owner)));
            pending.Enqueue((comp, depth + 1));
            return comp;
        }
        if (type.IsAbstract || type.IsInterface) return null;
        // Other concrete library components go on a new UI child named after the field and are not
        // wired.
        return Child(owner, name, true).AddComponent(type);
    }

    /// <summary>
    /// A component counts as UI when its transform is a RectTransform or its type name starts with
    /// "UI_".
    /// </summary>
    static bool IsUI(Component c) => c.transform is RectTransform || c.GetType().Name.StartsWith("UI_");
}
