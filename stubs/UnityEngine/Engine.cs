// The engine stand-in's host API and player loop: not part of Unity's public API. The start (example/) and the
// tests use it to register scenes, start, step the virtual clock, set input and reset between tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Engine
    {
        public static event Action OnFrameUpdate, OnFixedStep, OnLateFrame, OnReset;
        public static float FrameTime = 1f / 60f;
        public static bool QuitRequested;
        public static bool EchoLogs = true;
        public static readonly List<string> Logs = new List<string>();
        public static readonly List<Exception> Exceptions = new List<Exception>();

        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour mb, string method, float due, float rate)> invokes = new List<(MonoBehaviour, string, float, float)>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static readonly List<GameObject> pendingWake = new List<GameObject>();
        static int suspendDepth;
        static float fixedAccumulator;
        internal static float levelLoadTime;

        public static IReadOnlyList<GameObject> AllGameObjects => gameObjects.Where(g => !g.destroyed).ToList();
        public static IReadOnlyList<MonoBehaviour> Behaviours => behaviours.Where(b => b.IsAlive).ToList();

        // ---------------- host API ----------------
        public static void RegisterScene(int buildIndex, string name, Action builder = null) => BuildList[buildIndex] = (name, builder);
        public static void SetSceneBuilder(string name, Action builder)
        {
            var e = BuildList.First(kv => kv.Value.name == name);
            BuildList[e.Key] = (name, builder);
        }

        // Runs a scene-building action with the lifecycle held, as a scene's data is all in place before Awake.
        public static void Build(Action build)
        {
            suspendDepth++;
            try { build(); }
            finally { suspendDepth--; if (suspendDepth == 0) WakePending(); }
        }

        public static void Start()
        {
            RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            if (BuildList.ContainsKey(0)) LoadNow(0, LoadSceneMode.Single);
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        public static void Step() => Step(FrameTime);
        public static void Step(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            // Unlike Unity, which clamps a frame's delta to Time.maximumDeltaTime, this stub uses
            // the step length whole. A long Step(dt) therefore advances the clocks by all of it
            // and runs as many fixed steps as that time holds.
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            RollInput();
            ProcessSceneOps();

            RunStarts();
            fixedAccumulator += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Time.inFixedTimeStep = true;
                foreach (var mb in Live()) if (mb.started) Call(mb, "FixedUpdate");
                Safe(OnFixedStep);
                Time.inFixedTimeStep = false;
                ResumeCoroutines(c => c.waitFor is WaitForFixedUpdate);
            }
            Time.deltaTime = frameDelta;

            RunStarts();
            foreach (var mb in Live()) if (mb.started) Call(mb, "Update");
            ResumeCoroutines(IsReady);
            RunInvokes();
            Safe(OnFrameUpdate);
            foreach (var mb in Live()) if (mb.started) Call(mb, "LateUpdate");
            Safe(OnLateFrame);
            ResumeCoroutines(c => c.waitFor is WaitForEndOfFrame);
            RunDestroyQueue();
        }

        public static void RunFor(float seconds)
        {
            float end = Time.unscaledTime + seconds - FrameTime * 0.5f;
            while (Time.unscaledTime < end && !QuitRequested) Step();
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds = 60f)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end || QuitRequested) return condition();
                Step();
            }
            return true;
        }

        public static void Reset()
        {
            foreach (var g in gameObjects) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            gameObjects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); pendingWake.Clear();
            suspendDepth = 0; fixedAccumulator = 0; levelLoadTime = 0;
            scenes.Clear(); loadedScenes.Clear(); sceneOps.Clear(); BuildList.Clear();
            activeScene = 0; nextSceneHandle = 1;
            Time.time = Time.unscaledTime = Time.fixedTime = Time.deltaTime = Time.unscaledDeltaTime = 0;
            Time.frameCount = 0; Time.timeScale = 1; Time.fixedDeltaTime = 0.02f;
            keys.Clear(); frameKeys.Clear(); lastFrameKeys.Clear(); buttons.Clear(); frameButtons.Clear(); lastFrameButtons.Clear();
            axes.Clear(); pad.Clear(); mousePosition = Vector3.zero; mouseScroll = Vector2.zero;
            QuitRequested = false; Logs.Clear(); Exceptions.Clear();
            PlayerPrefs.Unload();
            // Unity seeds Random from a varying value when the player starts. This stub resets it
            // to the same fixed seed on every Reset, so random sequences repeat from one test to
            // the next.
            Random.InitState(12345);
            SceneManager.ClearEvents();
            Application.ClearEvents();
            Cursor.visible = true; Cursor.lockState = CursorLockMode.None;
            OnReset?.Invoke();
        }

        // ---------------- input the host sets ----------------
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), frameKeys = new HashSet<KeyCode>(), lastFrameKeys = new HashSet<KeyCode>();
        static readonly HashSet<string> buttons = new HashSet<string>(), frameButtons = new HashSet<string>(), lastFrameButtons = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly Dictionary<string, float> pad = new Dictionary<string, float>();
        internal static Vector3 mousePosition;
        internal static Vector2 mouseScroll;
        public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        public static void SetButton(string name, bool down) { if (down) buttons.Add(name); else buttons.Remove(name); }
        public static void SetAxis(string name, float value) => axes[name] = value;
        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetMouseScroll(Vector2 delta) => mouseScroll = delta;
        public static void SetPadControl(string controlName, float value) => pad[controlName] = value;
        public static float GetPadControl(string controlName) => pad.TryGetValue(controlName, out var v) ? v : 0f;
        internal static bool KeyHeld(KeyCode k) => frameKeys.Contains(k);
        internal static bool KeyHeldLastFrame(KeyCode k) => lastFrameKeys.Contains(k);
        internal static bool ButtonHeld(string n, bool lastFrame) => (lastFrame ? lastFrameButtons : frameButtons).Contains(n);
        internal static float AxisValue(string n) => axes.TryGetValue(n, out var v) ? v : 0f;
        internal static bool AnyKeyHeld(bool lastFrame) => (lastFrame ? lastFrameKeys : frameKeys).Count > 0 || (lastFrame ? lastFrameButtons : frameButtons).Count > 0;
        internal static bool AnyKeyDown() => frameKeys.Any(k => !lastFrameKeys.Contains(k)) || frameButtons.Any(b => !lastFrameButtons.Contains(b));
        static void RollInput()
        {
            lastFrameKeys.Clear(); lastFrameKeys.UnionWith(frameKeys); frameKeys.Clear(); frameKeys.UnionWith(keys);
            lastFrameButtons.Clear(); lastFrameButtons.UnionWith(frameButtons); frameButtons.Clear(); frameButtons.UnionWith(buttons);
        }

        // ---------------- registry and lifecycle ----------------
        internal static int CreationScene
        {
            get
            {
                if (buildingScene != 0) return buildingScene;
                if (activeScene == 0) activeScene = NewScene("Untitled", -1).handle;
                return activeScene;
            }
        }

        internal static void Register(GameObject g)
        {
            gameObjects.Add(g);
            if (suspendDepth > 0) pendingWake.Add(g);
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            behaviours.Add(mb);
            if (suspendDepth > 0) { if (!pendingWake.Contains(c.gameObject)) pendingWake.Add(c.gameObject); return; }
            if (!c.gameObject.activeInHierarchy) return;
            Awaken(mb);
            if (mb.enabled && mb.IsAlive) CallEnable(mb);
        }

        static void WakePending()
        {
            var list = pendingWake.ToList();
            pendingWake.Clear();
            foreach (var g in list)
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (!mb.IsAlive) continue;
                    Awaken(mb);
                    if (mb.enabled && mb.IsAlive && g.activeInHierarchy) CallEnable(mb);
                }
            }
        }

        internal static void PropagateActive(GameObject g, bool active)
        {
            if (active)
            {
                if (suspendDepth > 0) { pendingWake.AddRange(g.SelfAndDescendants(false)); return; }
                foreach (var o in g.SelfAndDescendants(false).ToList())
                    foreach (var mb in o.components.OfType<MonoBehaviour>().ToList())
                    {
                        if (!mb.IsAlive || !o.activeInHierarchy) continue;
                        Awaken(mb);
                        if (mb.enabled && mb.IsAlive) CallEnable(mb);
                    }
            }
            else
            {
                foreach (var o in g.SelfAndDescendants(true).ToList())
                    foreach (var mb in o.components.OfType<MonoBehaviour>().ToList())
                    {
                        CallDisable(mb);
                        StopAllCoroutines(mb);
                    }
            }
        }

        static void Awaken(MonoBehaviour mb)
        {
            if (mb.awakened) return;
            mb.awakened = true;
            Call(mb, "Awake");
        }
        internal static void CallEnable(MonoBehaviour mb)
        {
            if (mb.onEnableCalled) return;
            mb.onEnableCalled = true;
            Call(mb, "OnEnable");
        }
        internal static void CallDisable(MonoBehaviour mb)
        {
            if (!mb.onEnableCalled) return;
            mb.onEnableCalled = false;
            Call(mb, "OnDisable");
        }

        static List<MonoBehaviour> Live() => behaviours.Where(b => b.IsAlive && b.onEnableCalled).ToList();

        static void RunStarts()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                var todo = behaviours.Where(b => b.IsAlive && b.onEnableCalled && !b.started).ToList();
                if (todo.Count == 0) return;
                foreach (var mb in todo)
                {
                    if (mb.started || !mb.IsAlive || !mb.onEnableCalled || DueForDestroy(mb)) continue;
                    mb.started = true;
                    var m = FindMethod(mb.GetType(), "Start", 0);
                    if (m == null) continue;
                    var r = Invoke(m, mb, null);
                    if (r is IEnumerator e) StartCoroutine(mb, e);
                }
            }
        }

        // As in Unity, a behaviour destroyed before its first frame (in Awake, say) is gone before it would start.
        static bool DueForDestroy(MonoBehaviour mb)
            => destroyQueue.Any(d => d.at <= Time.time && (ReferenceEquals(d.obj, mb) || d.obj is GameObject g && mb.transform.IsChildOf(g.transform)));

        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            if (methodCache.TryGetValue((type, name, paramCount), out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition);
            return methodCache[(type, name, paramCount)] = found;
        }

        static object Invoke(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        internal static void Call(MonoBehaviour mb, string name)
        {
            if (!mb.IsAlive && name != "OnDestroy" && name != "OnDisable") return;
            var m = FindMethod(mb.GetType(), name, 0);
            if (m == null) return;
            var r = Invoke(m, mb, null);
            if (r is IEnumerator e && mb.IsAlive) StartCoroutine(mb, e);
        }
        public static bool CallIfPresent(object target, string name)
        {
            var m = FindMethod(target.GetType(), name, 0);
            if (m == null) return false;
            Invoke(m, target, null);
            return true;
        }

        internal static bool SendMessageTo(GameObject g, string method, object value)
        {
            if (g == null || !g.activeInHierarchy) return false;
            bool any = false;
            foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
            {
                if (!mb.IsAlive) continue;
                var m = FindMethod(mb.GetType(), method, 1);
                if (m != null && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value))) { Invoke(m, mb, new[] { value }); any = true; continue; }
                m = FindMethod(mb.GetType(), method, 0);
                if (m != null) { var r = Invoke(m, mb, null); if (r is IEnumerator e) StartCoroutine(mb, e); any = true; }
            }
            return any;
        }

        static void Safe(Action a) => EachHandler(a, h => h());
        // As in Unity, a handler that throws is logged and the other handlers still run.
        internal static void EachHandler<T>(T handlers, Action<T> call) where T : Delegate
        {
            if (handlers == null) return;
            foreach (T h in handlers.GetInvocationList())
                try { call(h); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var g in gameObjects.ToList())
            {
                if (g.destroyed || (!includeInactive && !g.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(g)) { yield return g; continue; }
                foreach (var c in g.components.ToList()) if (c.IsAlive && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---------------- coroutines and invokes ----------------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.IsAlive || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { routine = routine, owner = owner };
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            co.child = null; co.waitFor = null;
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { co.done = true; coroutines.Remove(co); return; }
            var w = co.routine.Current;
            co.waitFor = w; co.yieldFrame = Time.frameCount;
            switch (w)
            {
                case WaitForSeconds ws: co.resumeAt = Time.time + ws.seconds; break;
                case IEnumerator e when !(w is CustomYieldInstruction): co.child = StartCoroutine(co.owner, e); break;
                case Coroutine c: co.child = c; break;
            }
        }

        static bool IsReady(Coroutine co)
        {
            switch (co.waitFor)
            {
                case WaitForEndOfFrame _: case WaitForFixedUpdate _: return false;
                case WaitForSeconds _: return Time.time >= co.resumeAt;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case AsyncOperation op: return op.isDone;
                case Coroutine _: case IEnumerator _: return co.child == null || co.child.done;
                default: return Time.frameCount > co.yieldFrame;
            }
        }

        static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done || !coroutines.Contains(co)) continue;
                if (!co.owner.IsAlive) { co.done = true; coroutines.Remove(co); continue; }
                if (ready(co)) Advance(co);
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co, IEnumerator routine, string method)
        {
            foreach (var c in coroutines.Where(c => c.owner == owner && (c == co || (routine != null && c.routine == routine) || (method != null && c.routine.GetType().Name.Contains("<" + method + ">")))).ToList())
            { c.done = true; coroutines.Remove(c); }
        }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.Where(c => ReferenceEquals(c.owner, owner)).ToList()) { c.done = true; coroutines.Remove(c); }
        }

        // As Unity: a method the behaviour lacks is an error at once; a pending call runs even while its object is inactive.
        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate)
        {
            if (FindMethod(mb.GetType(), method, 0) == null) { Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + method + " couldn't be called."); return; }
            invokes.Add((mb, method, Time.time + time, rate));
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method) => invokes.RemoveAll(i => ReferenceEquals(i.mb, mb) && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour mb, string method) => invokes.Any(i => ReferenceEquals(i.mb, mb) && (method == null || i.method == method));
        static void RunInvokes()
        {
            foreach (var inv in invokes.ToList())
            {
                if (!inv.mb.IsAlive) { invokes.Remove(inv); continue; }
                if (Time.time < inv.due) continue;
                int i = invokes.IndexOf(inv);
                if (i < 0) continue;
                if (inv.rate > 0) invokes[i] = (inv.mb, inv.method, inv.due + inv.rate, inv.rate); else invokes.RemoveAt(i);
                var m = FindMethod(inv.mb.GetType(), inv.method, 0);
                if (m != null) Invoke(m, inv.mb, null);
            }
        }

        // ---------------- destruction ----------------
        internal static void ScheduleDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.time + t));
        static void RunDestroyQueue()
        {
            foreach (var d in destroyQueue.Where(d => d.at <= Time.time).ToList())
            {
                destroyQueue.Remove(d);
                if (d.obj) DestroyNow(d.obj);
            }
            gameObjects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => !b.IsAlive);
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject g:
                    var all = g.SelfAndDescendants(true).ToList();
                    var mbs = all.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
                    foreach (var mb in mbs) CallDisable(mb);
                    foreach (var mb in mbs) { StopAllCoroutines(mb); CancelInvoke(mb, null); if (mb.awakened) Call(mb, "OnDestroy"); }
                    g.tr.parentTr?.children.Remove(g.tr);
                    g.tr.parentTr = null;
                    foreach (var o in all) { o.destroyed = true; foreach (var c in o.components) c.destroyed = true; }
                    break;
                // Destroying a Transform does nothing in this stub and logs nothing. Unity also
                // keeps the Transform, but it logs an error saying that only the whole GameObject
                // can be destroyed.
                case Transform _:
                    break;
                case Component c:
                    if (c is MonoBehaviour mb1)
                    {
                        CallDisable(mb1); StopAllCoroutines(mb1); CancelInvoke(mb1, null);
                        if (mb1.awakened) Call(mb1, "OnDestroy");
                    }
                    c.destroyed = true;
                    c.gameObject?.components.Remove(c);
                    break;
                default:
                    CallIfPresent(obj, "OnDisable");
                    CallIfPresent(obj, "OnDestroy");
                    obj.destroyed = true;
                    break;
            }
        }

        // ---------------- Instantiate ----------------
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (original is GameObject || original is Component)
            {
                var srcGo = original as GameObject ?? ((Component)original).gameObject;
                suspendDepth++;
                GameObject copy;
                try
                {
                    copy = CopyTree(srcGo, map);
                    foreach (var kv in map.ToList())
                        if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, kv.Value, map);
                        else if (kv.Key is RectTransform rt) CopyFields(rt, kv.Value, map);
                    copy.name = srcGo.name + "(Clone)";
                    if (parent != null) copy.tr.SetParent(parent, worldStays && pos == null);
                    if (pos != null) { copy.tr.position = pos.Value; copy.tr.rotation = rot.Value; }
                }
                finally { suspendDepth--; }
                if (suspendDepth == 0) WakePending();
                return (Object)map[original];
            }
            var clone = (Object)Activator.CreateInstance(original.GetType(), true);
            map[original] = clone;
            CopyFields(original, clone, map);
            clone.name = original.name + "(Clone)";
            return clone;
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var dst = new GameObject(src.name, src.tr is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            dst.tag = src.tag; dst.layer = src.layer;
            if (!src.activeSelf) dst.SetActive(false);
            map[src] = dst; map[src.tr] = dst.tr;
            dst.tr.localPosition = src.tr.localPosition; dst.tr.localRotation = src.tr.localRotation; dst.tr.localScale = src.tr.localScale;
            foreach (var c in src.components.Where(c => !(c is Transform) && c.IsAlive))
            {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.go = dst;
                dst.components.Add(nc);
                if (nc is Behaviour b) b.enabledValue = ((Behaviour)c).enabledValue;
                ComponentAdded(nc);
                map[c] = nc;
            }
            foreach (var child in src.tr.children.ToList())
            {
                var cc = CopyTree(child.gameObject, map);
                cc.tr.parentTr = dst.tr; dst.tr.children.Add(cc.tr);
                cc.tr.localPosition = child.localPosition; cc.tr.localRotation = child.localRotation; cc.tr.localScale = child.localScale;
            }
            return dst;
        }

        static readonly Assembly stubAssembly = typeof(Engine).Assembly;
        static readonly HashSet<Type> coreTypes = new HashSet<Type> { typeof(Object), typeof(GameObject), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject) };

        public static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
            if (f.IsPublic) return true;
            return f.GetCustomAttributes(true).Any(a => a.GetType().Name == "SerializeField" || a.GetType().Name == "SerializeFieldAttribute" || a.GetType().Name == "SerializeReference");
        }

        // As Unity's serializer does, a serialized field is never null: strings, arrays, lists and
        // [Serializable] classes start empty.
        internal static void InitSerializedFields(object o, int depth)
        {
            if (depth > 6) return;
            for (var t = o.GetType(); t != null && t != typeof(object) && !coreTypes.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerializedField(f) || f.GetValue(o) != null) continue;
                    var ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(o, "");
                    else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
                    else if (ft.IsClass && !ft.IsAbstract && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft)
                             && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        var v = Activator.CreateInstance(ft, true);
                        InitSerializedFields(v, depth + 1);
                        f.SetValue(o, v);
                    }
                }
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(object) && !coreTypes.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (t.Assembly != stubAssembly && !IsSerializedField(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, t.Assembly == stubAssembly));
                }
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool fromStub)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v.GetType().IsValueType) return v;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array arr)
            {
                var na = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                map[v] = na;
                for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), map, fromStub), i);
                return na;
            }
            var type = v.GetType();
            if (v is IList list && type.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(type);
                map[v] = nl;
                foreach (var e in list) nl.Add(CopyValue(e, map, fromStub));
                return nl;
            }
            if (v is IDictionary dict && type.IsGenericType)
            {
                var nd = (IDictionary)Activator.CreateInstance(type);
                map[v] = nd;
                foreach (DictionaryEntry e in dict) nd[CopyValue(e.Key, map, fromStub)] = CopyValue(e.Value, map, fromStub);
                return nd;
            }
            if (type.IsSerializable && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                var n = Activator.CreateInstance(type, true);
                map[v] = n;
                CopyFields(v, n, map);
                return n;
            }
            return v;
        }

        // ---------------- scenes ----------------
        public sealed class SceneData
        {
            public int handle; public string name; public int buildIndex; public bool loaded;
        }
        internal static readonly Dictionary<int, (string name, Action builder)> BuildList = new Dictionary<int, (string, Action)>();
        static readonly Dictionary<int, SceneData> scenes = new Dictionary<int, SceneData>();
        static readonly List<SceneData> loadedScenes = new List<SceneData>();
        static readonly List<(AsyncOperation op, int index, LoadSceneMode mode, bool sync, int unloadHandle, int frames)> sceneOps = new List<(AsyncOperation, int, LoadSceneMode, bool, int, int)>();
        static int activeScene, nextSceneHandle = 1, buildingScene;
        public const int DontDestroyScene = -1;
        internal static IReadOnlyList<SceneData> LoadedScenes => loadedScenes;
        internal static int ActiveSceneHandle { get { var _ = CreationScene; return activeScene; } }
        internal static SceneData SceneInfo(int handle)
        {
            if (handle == DontDestroyScene && !scenes.ContainsKey(handle)) scenes[handle] = new SceneData { handle = handle, name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
            return scenes.TryGetValue(handle, out var s) ? s : null;
        }
        internal static int BuildIndexOf(string name)
        {
            foreach (var kv in BuildList) if (kv.Value.name == name || Path.GetFileNameWithoutExtension(name) == kv.Value.name) return kv.Key;
            return -1;
        }

        static SceneData NewScene(string name, int index)
        {
            var s = new SceneData { handle = nextSceneHandle++, name = name, buildIndex = index, loaded = true };
            scenes[s.handle] = s; loadedScenes.Add(s);
            return s;
        }

        internal static bool SetActiveScene(int handle)
        {
            if (!loadedScenes.Any(s => s.handle == handle)) return false;
            var old = activeScene; activeScene = handle;
            if (old != handle) SceneManager.FireActiveChanged(new Scene(old), new Scene(handle));
            return true;
        }

        internal static AsyncOperation QueueLoad(int index, LoadSceneMode mode, bool sync)
        {
            if (!BuildList.ContainsKey(index))
            {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation();
            sceneOps.Add((op, index, mode, sync, 0, sync ? 0 : 1));
            return op;
        }

        internal static AsyncOperation QueueUnload(int handle)
        {
            if (!loadedScenes.Any(s => s.handle == handle)) { Debug.LogError("Scene to unload is invalid"); return null; }
            var op = new AsyncOperation();
            sceneOps.Add((op, -1, LoadSceneMode.Single, false, handle, 0));
            return op;
        }

        static void ProcessSceneOps()
        {
            foreach (var s in sceneOps.Where(o => o.sync).ToList()) { sceneOps.Remove(s); LoadNow(s.index, s.mode); s.op.Finish(); }
            if (sceneOps.Count == 0) return;
            var head = sceneOps[0];
            if (head.unloadHandle != 0) { sceneOps.RemoveAt(0); UnloadNow(head.unloadHandle); head.op.Finish(); return; }
            if (head.frames > 0 || !head.op.allowSceneActivation)
            {
                head.op.progressValue = 0.9f;
                sceneOps[0] = (head.op, head.index, head.mode, head.sync, 0, head.frames - 1);
                return;
            }
            sceneOps.RemoveAt(0);
            LoadNow(head.index, head.mode);
            head.op.Finish();
        }

        static void LoadNow(int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in loadedScenes.ToList()) UnloadNow(s.handle);
            var (name, builder) = BuildList[index];
            var sd = NewScene(name, index);
            if (mode == LoadSceneMode.Single || activeScene == 0 || !loadedScenes.Any(s => s.handle == activeScene)) SetActiveScene(sd.handle);
            levelLoadTime = Time.time;
            int prev = buildingScene;
            buildingScene = sd.handle;
            try { Build(() => builder?.Invoke()); }
            catch (Exception e) { Debug.LogException(e); }
            finally { buildingScene = prev; }
            SceneManager.FireLoaded(new Scene(sd.handle), mode);
        }

        static void UnloadNow(int handle)
        {
            var sd = loadedScenes.FirstOrDefault(s => s.handle == handle);
            if (sd == null) return;
            foreach (var g in gameObjects.Where(g => !g.destroyed && g.sceneHandle == handle && g.tr.parentTr == null).ToList()) DestroyNow(g);
            loadedScenes.Remove(sd);
            sd.loaded = false;
            if (activeScene == handle) activeScene = loadedScenes.FirstOrDefault()?.handle ?? 0;
            SceneManager.FireUnloaded(new Scene(handle));
        }

        static void RunInitializers(RuntimeInitializeLoadType when)
        {
            var dir = AppContext.BaseDirectory;
            foreach (var file in Directory.GetFiles(dir, "*.dll"))
            {
                var n = Path.GetFileNameWithoutExtension(file);
                if (n.StartsWith("System") || n.StartsWith("Microsoft") || n.StartsWith("xunit") || n.StartsWith("testhost") || n.StartsWith("Newtonsoft") || n.StartsWith("MoonSharp") || n.StartsWith("JetBrains")) continue;
                try { Assembly.Load(AssemblyName.GetAssemblyName(file)); } catch { }
            }
            var asms = AppDomain.CurrentDomain.GetAssemblies().Where(a => a == stubAssembly || a.GetReferencedAssemblies().Any(r => r.Name == stubAssembly.GetName().Name));
            foreach (var a in asms)
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        var at = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        // Unity runs its other load types, such as SubsystemRegistration,
                        // AfterAssembliesLoaded and BeforeSplashScreen, at their own points before
                        // the first scene. This stub runs every load type other than
                        // AfterSceneLoad together in the BeforeSceneLoad pass.
                        bool before = at != null && at.loadType != RuntimeInitializeLoadType.AfterSceneLoad;
                        if (at != null && before == (when != RuntimeInitializeLoadType.AfterSceneLoad)) Invoke(m, null, null);
                    }
            }
        }
    }
}
