using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using static SceneData;

// Town content for the collecting jobs (J16-J20), built as the South scene would hold it: a component's
// unset references to engine objects and assets become objects of their own, references to the persistent
// objects point at them; the tests set the references between town objects and the values the scene holds.
static class CollectingScene
{
    // Loads GYM_SOUTH over the persistent scene, as the game enters a town: its neighborhood manager with
    // the energy spawner and its pooled pickup (a prefab: inactive, outside the scene), the ground, the rest.
    public static NeighborhoodManager LoadSouth(Action<NeighborhoodManager> build = null)
    {
        NeighborhoodManager town = null;
        Engine.SetSceneBuilder("GYM_SOUTH", () =>
        {
            town = Add<NeighborhoodManager>("GYM_SOUTH");
            town.doFade = false;
            town.zone = TownZone.South;
            var prefab = new GameObject("EnergyCollectible");
            prefab.SetActive(false);
            var energy = On<EnergyCollectible>(prefab);
            energy.collision = prefab.AddComponent<SphereCollider>();
            energy.curve = energy.curveAttrack = AnimationCurve.Linear(0, 0, 1, 1);
            energy.curveScale = AnimationCurve.Linear(0, 1, 1, 1);
            energy.Trail.time = 0.2f;
            town.EnergySpawner = Add<EnergyCollectibleSpawner>("EnergySpawner", town.transform);
            town.EnergySpawner.EnergyPrefab = prefab;
            var ground = new GameObject("Ground").AddComponent<BoxCollider>();
            ground.center = new Vector3(0, -0.5f, 0);
            ground.size = new Vector3(200, 1, 200);
            build?.Invoke(town);
        });
        PersistentScene.Build();
        SceneManager.LoadScene("GYM_SOUTH", LoadSceneMode.Additive);
        Engine.Step();
        return town;
    }

    public static T Add<T>(string name, Transform parent = null, bool ui = false) where T : Component
    {
        var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return On<T>(go);
    }

    // Adds the component to an object of the scene and fills its unset references.
    public static T On<T>(GameObject go) where T : Component
    {
        var c = go.AddComponent<T>();
        Fill(c);
        return c;
    }

    static void Fill(Component c) => SceneData.Fill(c, AboveEngine, f =>
    {
        var ft = f.FieldType;
        bool ui = c.transform is RectTransform;
        if (ft == typeof(GameObject)) return Child(c, f.Name, ui);
        if (ft == typeof(Transform) || ft == typeof(RectTransform)) return Child(c, f.Name, ui || ft == typeof(RectTransform)).transform;
        if (typeof(ScriptableObject).IsAssignableFrom(ft) && !ft.IsAbstract) return ScriptableObject.CreateInstance(ft);
        if (!typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract || ft.IsInterface) return null;
        var v = PersistentScene.Singletons.Values.FirstOrDefault(s => ft.IsInstanceOfType(s));
        if (v == null && ft.Assembly != typeof(PlayerGlobalData).Assembly) v = Child(c, f.Name, ui).AddComponent(ft);
        return v;
    });
}
