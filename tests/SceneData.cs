using System;
using System.Reflection;
using UnityEngine;

// What a scene's data gives its objects, shared by the fixture and the scene builders: each serialized reference
// the inspector shows empty is filled with what that scene holds there, and the scene's child objects.
public static class SceneData
{
    // Calls make for each serialized field of c that is still empty, from c's own type up through the base types
    // `within` accepts, and sets what it returns; null leaves the field empty.
    public static void Fill(Component c, Func<Type, bool> within, Func<FieldInfo, object> make)
    {
        for (var t = c.GetType(); t != null && within(t); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!Engine.IsSerializedField(f) || f.GetValue(c) is UnityEngine.Object o && o) continue;
                var v = make(f);
                if (v != null) f.SetValue(c, v);
            }
    }

    // The game's types and the library types they derive from, up to the engine's own.
    public static bool AboveEngine(Type t) => t.Assembly != typeof(Component).Assembly;
    public static readonly Assembly Game = typeof(PlayerGlobalData).Assembly;
    public static bool GameType(Type t) => t.Assembly == Game;

    public static GameObject Child(Component owner, string name, bool ui)
    {
        var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(owner.transform, false);
        return go;
    }
    public static GameObject Child(GameObject parent, string name) => Child(parent.transform, name, false);
}
