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
    static readonly Assembly GameAssembly = typeof(PlayerGlobalData).Assembly;

    public static PlayerGlobalData Global => PlayerGlobalData.Instance ?? Get<PlayerGlobalData>();
    public static T Get<T>() where T : Component => (T)Singletons[typeof(T)];

    public static void Register(int buildIndex = 1)
    {
        Engine.SetSceneBuilder(BuildList.Scenes[buildIndex], Build);
    }

    // Builds the persistent objects into the scene being built (or the active scene).
    public static void Build()
    {
        Singletons.Clear();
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
            Add<PlayerGlobalData>(root);
            Add<GameSettingsSaver>(root);
            Add<DialogueSystemController>(new GameObject("Dialogue Manager"));
            foreach (var t in new[] { typeof(LightbulbsSaver), typeof(AchievementProgressSaver), typeof(PlayerUpgradesSaver), typeof(HatsSaver) })
                Add(t, new GameObject(t.Name));
            var pending = new Queue<(Component, int)>(Singletons.Values.Select(c => (c, 0)));
            pending.Enqueue((cam.GetComponent<Camera>(), 0));
            while (pending.Count > 0) { var (c, d) = pending.Dequeue(); Wire(c, pending, d); }
            var global = Get<PlayerGlobalData>();
            global.cam = cam.GetComponent<Camera>();
            global.upgrades = new[] { global.upg_mapEast, global.upg_mapNorth, global.upg_mapWest, global.upg_mapSouth, global.upg_photo, global.upg_stamps,
                global.upg_radar, global.upg_teleport1, global.upg_teleport2, global.upg_sprint, global.upg_golden, global.upg_clue };
            saverKeys(global);
            Get<MousePlayerController>().VIZ_Electrik.AddComponent<Dreamteck.Splines.SplineFollower>();   // the wire ride
            var dial = Get<UI_NumberResponseMenu>();   // the number dial's digits, the player's zone detection trigger
            dial.defaultSelectors = Digits(dial, 4);
            dial.priceSelectors = Digits(dial, 3);
            var zone = Get<MousePlayerController>().zoneDetectionObject;
            zone.tag = "PlayerZoneCollider";
            var zoneTrigger = zone.gameObject.AddComponent<SphereCollider>();
            zoneTrigger.isTrigger = true;
            zoneTrigger.radius = 0.05f;
        });
    }

    static UI_NumberSelector[] Digits(UI_NumberResponseMenu dial, int n) => Enumerable.Range(0, n).Select(i =>
    {
        var s = Child(dial, "Digit" + i, true).AddComponent<UI_NumberSelector>();
        s.index = i;
        Wire(s, new Queue<(Component, int)>(), 4);
        return s;
    }).ToArray();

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
        if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
        {
            var so = ScriptableObject.CreateInstance(type);
            so.name = name;
            return so;
        }
        if (!typeof(Component).IsAssignableFrom(type)) return null;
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
