// Stand-in for the SimplePool script (static GameObject pool): working replacement. Spawn reuses an inactive clone
// from the prefab's pool or instantiates a new one; Despawn deactivates a clone and returns it to its pool.
using System.Collections.Generic;
using Object = UnityEngine.Object;
using UnityEngine;

public static class SimplePool
{
    class Pool
    {
        public GameObject prefab;
        public readonly Stack<GameObject> inactive = new Stack<GameObject>();
        public int created;
    }

    static readonly Dictionary<GameObject, Pool> pools = new Dictionary<GameObject, Pool>(ReferenceEqualityComparer.Instance);
    /// <summary>
    /// Each clone's pool is recorded in this reference-keyed dictionary, whereas the SimplePool
    /// script adds a PoolMember component to every clone; clones spawned here carry no extra
    /// component.
    /// </summary>
    static readonly Dictionary<GameObject, Pool> members = new Dictionary<GameObject, Pool>(ReferenceEqualityComparer.Instance);

    static SimplePool() { Engine.OnReset += () => { pools.Clear(); members.Clear(); }; }

    static Pool PoolOf(GameObject prefab)
    {
        if (!pools.TryGetValue(prefab, out var pool)) pools[prefab] = pool = new Pool { prefab = prefab };
        return pool;
    }

    public static void Preload(GameObject prefab, int qty = 1)
    {
        var spawned = new GameObject[qty];
        for (int i = 0; i < qty; i++) spawned[i] = Spawn(prefab, Vector3.zero, Quaternion.identity);
        for (int i = 0; i < qty; i++) Despawn(spawned[i]);
    }

    public static GameObject Spawn(GameObject prefab, Vector3 pos, Quaternion rot)
    {
        var pool = PoolOf(prefab);
        GameObject obj = null;
        while (pool.inactive.Count > 0 && obj == null)
        {
            obj = pool.inactive.Pop();
            if (obj == null) members.Remove(obj);
        }
        if (obj == null)
        {
            obj = Object.Instantiate(prefab, pos, rot);
            obj.name = prefab.name + " (" + pool.created++ + ")";
            members[obj] = pool;
        }
        else
        {
            obj.transform.position = pos;
            obj.transform.rotation = rot;
        }
        obj.SetActive(true);
        return obj;
    }

    public static void Despawn(GameObject obj)
    {
        if (obj == null) return;
        if (members.TryGetValue(obj, out var pool))
        {
            obj.SetActive(false);
            if (!pool.inactive.Contains(obj)) pool.inactive.Push(obj);
        }
        else
        {
            Debug.Log("Object '" + obj.name + "' wasn't spawned from a pool. Destroying it instead.");
            Object.Destroy(obj);
        }
    }

    // Host view: how many inactive clones wait in the prefab's pool.
    public static int InactiveCount(GameObject prefab) => pools.TryGetValue(prefab, out var p) ? p.inactive.Count : 0;
}
