// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject): working replacement. Lifecycle calls are made by Engine.cs, as Unity does, by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Object equality treats a destroyed object as equal to null, as the bool conversion does, and
    /// a Component counts as dead once its GameObject is destroyed. GameObject puts its Transform
    /// in its component list first and registers itself with Engine on construction. AddComponent
    /// adds any RequireComponent types first, then fills serialized fields and reports the new
    /// component to Engine. Lookups in children and parents skip dead components and, unless
    /// includeInactive is set, inactive objects. Destroying, instantiating, finding, activation,
    /// messages, coroutines and invokes are handed to Engine.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public partial class Object
    {
        static int nextId;
        internal bool destroyed;
        readonly int instanceId = ++nextId;
        string objectName;
        public virtual string name { get => objectName; set => objectName = value; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => (name ?? "") + " (" + GetType().Name + ")";
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        internal virtual bool IsAlive => !destroyed;
        static bool IsNull(Object o) => o is null || !o.IsAlive;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) Engine.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored here, while Unity refuses to destroy an asset unless it
        /// is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (!IsNull(obj)) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.MoveToScene(Engine.DontDestroyScene);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Engine.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Engine.Clone(original, parent, true, position, rotation);
        public static Object Instantiate(Object original) => Engine.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Engine.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Clone(original, null, true, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => Engine.FindObjects(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjects(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Engine.FindObjects(typeof(T), includeInactive).Cast<T>().ToArray();
    }

    public partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal int sceneHandle;
        bool activeSelfValue = true;
        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in the tag
        /// list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            tr = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            tr.go = this;
            this.components.Add(tr);
            sceneHandle = Engine.CreationScene;
            Engine.Register(this);
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            bool now = activeInHierarchy;
            if (was != now) Engine.PropagateActive(this, now);
        }

        internal void MoveToScene(int handle)
        {
            sceneHandle = handle;
            foreach (Transform c in tr) c.gameObject.MoveToScene(handle);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(tr is RectTransform)) tr = Transform.Replace(tr, new RectTransform());
                return tr;
            }
            foreach (var req in type.GetCustomAttributes<RequireComponent>(true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = (Component)Activator.CreateInstance(type, true);
            Engine.InitSerializedFields(c, 0);
            c.go = this;
            components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t && c.IsAlive) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c) && c.IsAlive) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !(component is Object o && o == null); }
        public T[] GetComponents<T>() => components.Where(c => c.IsAlive).OfType<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform c in tr)
                foreach (var g in c.gameObject.SelfAndDescendants(includeInactive)) yield return g;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var g in SelfAndDescendants(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            foreach (var g in SelfAndDescendants(includeInactive)) { var c = g.GetComponent(type); if (c != null) return c; }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = tr; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>(); if (c != null) return c;
            }
            return default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = tr; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Engine.SendMessageTo(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored and nothing is logged when no object receives the
            // message, unlike Unity with RequireReceiver.
            foreach (var g in SelfAndDescendants(false).ToList()) Engine.SendMessageTo(g, methodName, value);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var root in Engine.AllGameObjects.Where(g => g.tr.parent == null && g.activeInHierarchy && g.name == parts[0]))
                {
                    var t = root.tr.Find(string.Join("/", parts.Skip(1)));
                    if (parts.Length == 1) return root;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Engine.AllGameObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => Engine.AllGameObjects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
    }

    public partial class Component : Object
    {
        internal GameObject go;
        internal override bool IsAlive => !destroyed && go != null && !go.destroyed;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name; set { if (go != null) go.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.tag == t;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => go.GetComponents(results);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => go.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => go.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => go.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.BroadcastMessage(methodName, value, options);
    }

    public partial class Behaviour : Component
    {
        internal bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (this is MonoBehaviour mb && IsAlive && go.activeInHierarchy && mb.awakened)
                {
                    if (value) Engine.CallEnable(mb); else Engine.CallDisable(mb);
                }
            }
        }
        public bool isActiveAndEnabled => IsAlive && enabledValue && go.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool awakened, started, onEnableCalled;
        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return StartCoroutine((IEnumerator)m.Invoke(this, value == null ? null : new[] { value }));
        }
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(this, routine, null, null);
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutine(this, null, routine, null);
        public void StopCoroutine(string methodName) => Engine.StopCoroutine(this, null, null, methodName);
        public void StopAllCoroutines() => Engine.StopAllCoroutines(this);

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Engine.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.InitSerializedFields(so, 0);
            so.name = "";
            Engine.CallIfPresent(so, "Awake");
            Engine.CallIfPresent(so, "OnEnable");
            return so;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
