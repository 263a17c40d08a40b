using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using static SceneData;

// Town content for the story tests, built as its scene holds it: each unset GameObject, Transform, engine component
// or asset field of a town component gets an object of its own, a field of a persistent type gets the fixture's
// object, and the town's own parts are added by the tests (Add) and filled the same way.
public static class StoryTown
{
    public static T Add<T>(GameObject go) where T : Component => (T)Fill(go.AddComponent(typeof(T)));
    public static T Add<T>(GameObject parent, string name) where T : Component => Add<T>(Child(parent, name));

    public static Component Fill(Component c)
    {
        SceneData.Fill(c, GameType, f => Make(f.FieldType, c.gameObject, f.Name));
        return c;
    }

    static object Make(Type type, GameObject owner, string name)
    {
        if (type == typeof(GameObject)) return Child(owner, name);
        if (type == typeof(Transform)) return Child(owner, name).transform;
        if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) return ScriptableObject.CreateInstance(type);
        if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) return null;
        if (type.Assembly == Game) return PersistentScene.Singletons.Values.FirstOrDefault(type.IsInstanceOfType);
        return Child(owner, name).AddComponent(type);
    }

    // Objects the scene holds switched off, such as the timelines until their cutscene starts.
    public static void Off(params GameObject[] objects)
    {
        foreach (var o in objects) o.SetActive(false);
    }
}
