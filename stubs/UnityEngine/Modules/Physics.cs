// Stand-in for Unity's physics module (Physics, colliders, Rigidbody, RaycastHit, LayerMask, Bounds, Ray, Plane):
// working replacement, plain. Colliders are axis-aligned boxes (rotated boxes give their enclosing box) or spheres;
// queries answer against them; bodies move by velocity each fixed step; trigger/collision messages are sent on overlap.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Physics.Hook runs from the static constructor and from each new Rigidbody or Collider, and
    /// subscribes Simulate to the engine's fixed step just once, along with a reset handler that
    /// restores gravity, the trigger setting, ignored layer pairs, contacts and layer names. Each
    /// step first moves live non-kinematic bodies by gravity and velocity, and pushes bodies under
    /// gravity out of solids. It then tests pairs of live colliders and compares the overlapping
    /// pairs with the last step's to send Enter, Stay or Exit messages. Queries filter live
    /// colliders by layer and by the trigger setting, and sort their hits by distance.
    /// </summary>
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    /// <summary>
    /// This holds no friction or bounciness, and the simulation here never reads a collider's
    /// material, so Unity's friction and bounce have no effect.
    /// </summary>
    public class PhysicMaterial : Object { }

    [Serializable]
    public struct LayerMask
    {
        [SerializeField] int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        internal static readonly string[] names = new string[32];
        static LayerMask() => ResetNames();
        internal static void ResetNames()
        {
            Array.Clear(names, 0, 32);
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
        }
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }

    public static partial class Engine
    {
        // Host: names a user layer (Unity keeps them in the project settings) so LayerMask.NameToLayer finds it.
        public static void SetLayerName(int layer, string name) => LayerMask.names[layer] = name;
    }

    [Serializable]
    public struct Bounds
    {
        [SerializeField] Vector3 m_Center, m_Extents;
        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 extents { get => m_Extents; set => m_Extents = value; }
        public Vector3 size { get => m_Extents * 2f; set => m_Extents = value * 0.5f; }
        public Vector3 min => m_Center - m_Extents;
        public Vector3 max => m_Center + m_Extents;
        public bool Intersects(Bounds o) { Vector3 a = min, b = max, c = o.min, d = o.max; return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z; }
        public Vector3 ClosestPoint(Vector3 p) { Vector3 a = min, b = max; return new Vector3(Mathf.Clamp(p.x, a.x, b.x), Mathf.Clamp(p.y, a.y, b.y), Mathf.Clamp(p.z, a.z, b.z)); }
        public override string ToString() => $"Center: {m_Center}, Extents: {m_Extents}";
    }

    public struct Ray
    {
        Vector3 m_Origin, m_Direction;
        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
        public Vector3 origin { get => m_Origin; set => m_Origin = value; }
        public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
    }

    public struct Plane
    {
        Vector3 m_Normal; float m_Distance;
        public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }
        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(m_Normal, point) + m_Distance;
        public Vector3 ClosestPointOnPlane(Vector3 point) => point - m_Normal * GetDistanceToPoint(point);
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public class Rigidbody : Component
    {
        public Rigidbody() { Physics.Hook(); }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;

        /// <summary>
        /// This changes velocity at once, whereas Unity applies added force during the next physics
        /// step. For example, a Force of (10,0,0) on mass 2 with a fixedDeltaTime of 0.02 adds 0.1
        /// to velocity.x immediately.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: velocity += force * (Time.fixedDeltaTime / mass); break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            explosionPosition.y -= upwardsModifier;
            var d = transform.position - explosionPosition;
            float dist = d.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float f = explosionRadius > 0f ? explosionForce * (1f - dist / explosionRadius) : explosionForce;
            AddForce((dist > 1e-5f ? d / dist : Vector3.up) * f, mode);
        }
    }

    public class Collider : Component
    {
        public Collider() { Physics.Hook(); }
        bool enabledValue = true;
        public bool enabled { get => enabledValue; set => enabledValue = value; }
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public Rigidbody attachedRigidbody => IsAlive ? gameObject.GetComponentInParent<Rigidbody>(true) : null;
        public Bounds bounds => WorldBounds();
        public Vector3 ClosestPoint(Vector3 position)
        {
            if (!IsSphere(out var c, out var r)) return bounds.ClosestPoint(position);
            var d = position - c;
            return d.magnitude <= r ? position : c + d.normalized * r;
        }

        internal bool Live => IsAlive && enabledValue && gameObject.activeInHierarchy && HasShape;
        internal virtual bool HasShape => false;
        internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);
        internal virtual bool IsSphere(out Vector3 center, out float radius) { center = default; radius = 0f; return false; }

        // The axis-aligned box enclosing a box of local centre and size under the transform's rotation and scale.
        internal Bounds BoxBounds(Vector3 localCenter, Vector3 localSize)
        {
            var t = transform;
            var s = Vector3.Scale(localSize, t.lossyScale) * 0.5f;
            var r = t.rotation;
            Vector3 ax = r * new Vector3(s.x, 0, 0), ay = r * new Vector3(0, s.y, 0), az = r * new Vector3(0, 0, s.z);
            var e = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(t.TransformPoint(localCenter), e * 2f);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override bool HasShape => true;
        internal override Bounds WorldBounds() => BoxBounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override bool HasShape => true;
        internal override bool IsSphere(out Vector3 c, out float r)
        {
            var s = transform.lossyScale;
            c = transform.TransformPoint(center);
            r = radius * Mathf.Max(Math.Abs(s.x), Mathf.Max(Math.Abs(s.y), Math.Abs(s.z)));
            return true;
        }
        internal override Bounds WorldBounds() { IsSphere(out var c, out var r); return new Bounds(c, Vector3.one * (2f * r)); }
    }

    // A capsule is taken as its enclosing box.
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override bool HasShape => true;
        internal override Bounds WorldBounds()
        {
            var size = Vector3.one * (2f * radius);
            size[Mathf.Clamp(direction, 0, 2)] = Mathf.Max(height, 2f * radius);
            return BoxBounds(center, size);
        }
    }

    // No meshes here: a mesh collider has no shape and answers no query.
    public class MeshCollider : Collider { }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = -5, AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        static readonly int[] ignoreMasks = new int[32];
        static readonly Dictionary<(Collider, Collider), bool> contacts = new Dictionary<(Collider, Collider), bool>();
        static bool hooked;
        static Physics() => Hook();

        internal static void Hook()
        {
            if (hooked) return;
            hooked = true;
            Engine.OnFixedStep += Simulate;
            Engine.OnReset += () =>
            {
                gravity = new Vector3(0f, -9.81f, 0f); queriesHitTriggers = true;
                Array.Clear(ignoreMasks, 0, 32); contacts.Clear(); LayerMask.ResetNames();
            };
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { ignoreMasks[layer1] |= 1 << layer2; ignoreMasks[layer2] |= 1 << layer1; }
            else { ignoreMasks[layer1] &= ~(1 << layer2); ignoreMasks[layer2] &= ~(1 << layer1); }
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (ignoreMasks[layer1 & 31] & (1 << layer2)) != 0;

        // ---------- queries ----------
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Cast(origin, direction, 0f, Vector3.zero, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        /// <summary>
        /// Results come back nearest first, whereas Unity leaves the order of these results
        /// undefined.
        /// </summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(Cast(origin, direction, 0f, Vector3.zero, maxDistance, layerMask, queryTriggerInteraction), results);
        /// <summary>
        /// Colliders that the sphere already overlaps at its start are left out. Unity lists them
        /// instead, with distance zero, point zero and a normal opposite to the sweep.
        /// </summary>
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(Cast(origin, direction, radius, Vector3.zero, maxDistance, layerMask, queryTriggerInteraction), results);
        // A capsule is swept as spheres along its segment; the first hit of any of them is the capsule's.
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Only five sample spheres stand for the capsule. For example, with points (0,0,0) and
            // (0,2,0) and a radius of 0.1, the samples sit 0.5 apart, so anything wholly between y
            // 0.1 and 0.4 is missed.
            var hits = new List<RaycastHit>();
            for (int i = 0; i <= 4; i++) hits.AddRange(Cast(Vector3.Lerp(point1, point2, i / 4f), direction, radius, Vector3.zero, maxDistance, layerMask, queryTriggerInteraction));
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return First(hits, out hitInfo);
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Candidates(layerMask, queryTriggerInteraction).Where(c => SphereTouches(c, position, radius)).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (var c in OverlapSphere(position, radius, layerMask, queryTriggerInteraction)) { if (n >= results.Length) break; results[n++] = c; }
            return n;
        }

        static List<Collider> LiveColliders() => Engine.FindObjects(typeof(Collider), false).Cast<Collider>().Where(c => c.Live).ToList();
        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            return LiveColliders().Where(c => ((1 << c.gameObject.layer) & layerMask) != 0 && (triggers || !c.isTrigger));
        }
        internal static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, Vector3 box, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f) return hits;
            foreach (var c in Candidates(layerMask, q))
                if (CastAgainst(c, origin, direction.normalized, radius, box, maxDistance, out var h)) hits.Add(h);
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }
        static bool First(List<RaycastHit> hits, out RaycastHit hit) { hit = hits.Count > 0 ? hits[0] : default; return hits.Count > 0; }
        static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        // Sweeps a point, a sphere (radius) or a box (half extents) along a ray against one collider. A shape that
        // starts inside the collider does not hit it, as in Unity.
        internal static bool CastAgainst(Collider c, Vector3 origin, Vector3 dir, float radius, Vector3 box, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            dir = dir.normalized;
            float t; Vector3 normal;
            if (c.IsSphere(out var center, out var r) && box == Vector3.zero)
            {
                float R = r + radius;
                var oc = origin - center;
                float b = Vector3.Dot(oc, dir), cc = oc.sqrMagnitude - R * R;
                if (cc < 0f) return false;
                float disc = b * b - cc;
                if (disc < 0f) return false;
                t = -b - Mathf.Sqrt(disc);
                if (t < 0f || t > maxDistance) return false;
                normal = (origin + dir * t - center).normalized;
                hit = new RaycastHit { point = center + normal * r, normal = normal, distance = t, collider = c };
                return true;
            }
            var bounds = c.bounds;
            var grown = new Bounds(bounds.center, (bounds.extents + box + Vector3.one * radius) * 2f);
            if (!RayBox(origin, dir, grown, out t, out normal) || t < 0f || t > maxDistance) return false;
            var touched = bounds.ClosestPoint(origin + dir * t);
            // A sphere meets a box's edge with its round side: the normal points from the touched point to its centre.
            if (radius > 0f && box == Vector3.zero && (origin + dir * t - touched).sqrMagnitude > 1e-12f) normal = (origin + dir * t - touched).normalized;
            hit = new RaycastHit { point = touched, normal = normal, distance = t, collider = c };
            return true;
        }

        // Slab test: entry distance (negative when the origin is inside) and the face normal entered.
        internal static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float t, out Vector3 normal)
        {
            Vector3 mn = b.min, mx = b.max;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < mn[i] || o[i] > mx[i]) { t = 0; normal = default; return false; }
                    continue;
                }
                float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
                if (t1 > t2) { var s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
            }
            normal = Vector3.zero;
            t = tmin;
            if (tmin > tmax || tmax < 0f || axis < 0) return false;
            normal[axis] = d[axis] > 0 ? -1f : 1f;
            return true;
        }

        static bool SphereTouches(Collider c, Vector3 p, float radius)
        {
            if (c.IsSphere(out var center, out var r)) return (center - p).sqrMagnitude <= (r + radius) * (r + radius);
            return (c.bounds.ClosestPoint(p) - p).sqrMagnitude <= radius * radius;
        }
        static bool Overlap(Collider a, Bounds ab, Collider b, Bounds bb)
        {
            if (a.IsSphere(out var ca, out var ra)) return SphereTouches(b, ca, ra);
            if (b.IsSphere(out var cb, out var rb)) return SphereTouches(a, cb, rb);
            return ab.Intersects(bb);
        }

        // ---------- the fixed step ----------
        static void Simulate()
        {
            float dt = Time.fixedDeltaTime;
            var cols = LiveColliders();
            foreach (Rigidbody rb in Engine.FindObjects(typeof(Rigidbody), false).ToList())
            {
                if (rb.isKinematic || !rb.IsAlive) continue;
                var t = rb.transform;
                // Velocities carry over with no drag at all, whereas Unity slows spinning bodies
                // through angularDrag, which is 0.05 by default.
                if (rb.useGravity) rb.velocity += gravity * dt;
                if (rb.velocity != Vector3.zero) t.position += rb.velocity * dt;
                var av = rb.angularVelocity;
                if (av.sqrMagnitude > 1e-10f) t.rotation = Quaternion.AngleAxis(av.magnitude * Mathf.Rad2Deg * dt, av.normalized) * t.rotation;
                if (rb.useGravity) PushOut(rb, cols);
            }

            var now = new Dictionary<(Collider, Collider), bool>();
            var bounds = cols.Select(c => c.bounds).ToList();
            var bodies = cols.Select(c => c.attachedRigidbody).ToList();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider a = cols[i], b = cols[j];
                    if (a.gameObject == b.gameObject || (bodies[i] != null && bodies[i] == bodies[j])) continue;
                    if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    // A trigger pair gets messages here even when neither collider has a
                    // Rigidbody, and a solid pair gets them whenever either side has one,
                    // kinematic or not. Unity sends trigger messages only when one side has a
                    // Rigidbody, and it sends no collision messages for a kinematic body against a
                    // collider without one.
                    if (!trigger && bodies[i] == null && bodies[j] == null) continue;
                    if (!Overlap(a, bounds[i], b, bounds[j])) continue;
                    now[a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a)] = trigger;
                }

            var before = contacts.ToList();
            contacts.Clear();
            foreach (var kv in now) contacts[kv.Key] = kv.Value;
            foreach (var kv in before)
                if (!now.ContainsKey(kv.Key) && kv.Key.Item1.Live && kv.Key.Item2.Live) Send(kv.Key.Item1, kv.Key.Item2, kv.Value, "Exit");
            var old = new HashSet<(Collider, Collider)>(before.Select(kv => kv.Key));
            foreach (var kv in now) Send(kv.Key.Item1, kv.Key.Item2, kv.Value, old.Contains(kv.Key) ? "Stay" : "Enter");
        }

        static void Send(Collider a, Collider b, bool trigger, string phase)
        {
            SendTo(a, b, trigger, phase);
            SendTo(b, a, trigger, phase);
        }
        static void SendTo(Collider self, Collider other, bool trigger, string phase)
        {
            if (!self.IsAlive || !other.IsAlive) return;
            object arg = other;
            if (!trigger)
            {
                Vector3 vs = self.attachedRigidbody?.velocity ?? Vector3.zero, vo = other.attachedRigidbody?.velocity ?? Vector3.zero;
                arg = new Collision { collider = other, relativeVelocity = vo - vs };
            }
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase;
            var go = self.gameObject;
            var bodyGo = self.attachedRigidbody?.gameObject;
            go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (bodyGo != null && bodyGo != go) bodyGo.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        // Only bodies under gravity are pushed out of solid colliders (along the axis of least overlap); bodies that
        // scripts drive by velocity without gravity (the character controller) keep the motion given them.
        static void PushOut(Rigidbody rb, List<Collider> cols)
        {
            foreach (var mine in cols.Where(c => !c.isTrigger && c.attachedRigidbody == rb).ToList())
                foreach (var other in cols)
                {
                    if (other.isTrigger || other.attachedRigidbody == rb || !mine.Live || !other.Live) continue;
                    if (GetIgnoreLayerCollision(mine.gameObject.layer, other.gameObject.layer)) continue;
                    Bounds a = mine.bounds, b = other.bounds;
                    if (!a.Intersects(b)) continue;
                    int axis = 0; float best = float.PositiveInfinity, sign = 1f;
                    for (int i = 0; i < 3; i++)
                    {
                        float up = b.max[i] - a.min[i], down = a.max[i] - b.min[i];
                        if (up < best) { best = up; axis = i; sign = 1f; }
                        if (down < best) { best = down; axis = i; sign = -1f; }
                    }
                    var move = Vector3.zero; move[axis] = best * sign;
                    rb.transform.position += move;
                    var v = rb.velocity;
                    if (v[axis] * sign < 0f) { v[axis] = 0f; rb.velocity = v; }
                }
        }
    }
}
