// Stand-in for Dreamteck Splines (Dreamteck.Splines): working replacement. A Catmull-Rom curve through the points,
// percent measured by arc length; followers move along it at followSpeed units per second and fire their end events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dreamteck.Splines
{
    /// <summary>
    /// Only the Direction enum exists here; Dreamteck's Spline class also holds the control points
    /// and curve type and does the evaluation itself.
    /// </summary>
    public class Spline
    {
        public enum Direction { Forward = 1, Backward = -1 }
    }

    [Serializable]
    public struct SplinePoint
    {
        public Vector3 position;
        public Vector3 normal;

        public SplinePoint(Vector3 position, Vector3 normal) { this.position = position; this.normal = normal; }
    }

    public class SplineSample
    {
        public Vector3 position;
        public Vector3 up = Vector3.up;
        public Vector3 forward = Vector3.forward;
        public double percent;
    }

    public class SplineComputer : MonoBehaviour
    {
        public enum Space { World, Local }
        public enum UpdateMode { Update, FixedUpdate, LateUpdate, AllUpdate, None }

        public Space space = Space.World;
        public UpdateMode updateMode = UpdateMode.Update;

        const int SamplesPerSegment = 12;
        [SerializeField] List<SplinePoint> points = new List<SplinePoint>();
        Vector3[] samplePos = new Vector3[0], sampleUp = new Vector3[0];
        float[] sampleDist = new float[0];
        bool dirty = true;
        Vector3 builtPos, builtScale;
        Quaternion builtRot;

        public void SetPoints(SplinePoint[] newPoints, Space pointSpace = Space.World)
        {
            points.Clear();
            foreach (var p in newPoints) points.Add(ToStored(p, pointSpace));
            dirty = true;
        }

        public SplinePoint[] GetPoints(Space pointSpace = Space.World)
        {
            var result = new SplinePoint[points.Count];
            for (int i = 0; i < result.Length; i++) result[i] = FromStored(points[i], pointSpace);
            return result;
        }

        public void SetPoint(int index, SplinePoint point, Space pointSpace = Space.World)
        {
            while (points.Count <= index) points.Add(new SplinePoint(points.Count > 0 ? points[points.Count - 1].position : Vector3.zero, Vector3.up));
            points[index] = ToStored(point, pointSpace);
            dirty = true;
        }

        SplinePoint ToStored(SplinePoint p, Space from)
        {
            if (space == Space.Local && from == Space.World) { p.position = transform.InverseTransformPoint(p.position); p.normal = transform.InverseTransformDirection(p.normal); }
            return p;
        }

        SplinePoint FromStored(SplinePoint p, Space to)
        {
            if (space == Space.Local && to == Space.World) { p.position = transform.TransformPoint(p.position); p.normal = transform.TransformDirection(p.normal); }
            return p;
        }

        public float CalculateLength(double from = 0.0, double to = 1.0)
        {
            Rebuild();
            float total = sampleDist.Length == 0 ? 0f : sampleDist[sampleDist.Length - 1];
            return total * (float)(Clamp01(to) - Clamp01(from));
        }

        public Vector3 EvaluatePosition(double percent) => Evaluate(percent).position;

        public SplineSample Evaluate(double percent)
        {
            Rebuild();
            percent = Clamp01(percent);
            var s = new SplineSample { percent = percent };
            int n = samplePos.Length;
            if (n == 0) { s.position = transform.position; s.forward = transform.forward; s.up = transform.up; return s; }
            if (n == 1) { s.position = samplePos[0]; s.up = sampleUp[0]; return s; }
            float total = sampleDist[n - 1];
            float d = (float)percent * total;
            int i = FindSegment(d);
            float seg = sampleDist[i + 1] - sampleDist[i];
            float t = seg > 1e-6f ? (d - sampleDist[i]) / seg : 0f;
            s.position = Vector3.LerpUnclamped(samplePos[i], samplePos[i + 1], t);
            s.forward = TangentAt(i);
            Vector3 up = Vector3.LerpUnclamped(sampleUp[i], sampleUp[i + 1], t);
            up = Vector3.ProjectOnPlane(up, s.forward);
            s.up = up.sqrMagnitude > 1e-8f ? up.normalized : Vector3.up;
            return s;
        }

        public SplineSample Project(Vector3 point)
        {
            Rebuild();
            int n = samplePos.Length;
            if (n < 2) return Evaluate(0.0);
            float total = sampleDist[n - 1];
            float best = float.MaxValue, bestDist = 0f;
            for (int i = 0; i < n - 1; i++)
            {
                Vector3 a = samplePos[i], ab = samplePos[i + 1] - a;
                float len2 = ab.sqrMagnitude;
                float t = len2 > 1e-12f ? Mathf.Clamp01(Vector3.Dot(point - a, ab) / len2) : 0f;
                float sq = (a + ab * t - point).sqrMagnitude;
                if (sq < best) { best = sq; bestDist = sampleDist[i] + (sampleDist[i + 1] - sampleDist[i]) * t; }
            }
            return Evaluate(total > 1e-6f ? bestDist / total : 0.0);
        }

        int FindSegment(float d)
        {
            int lo = 0, hi = sampleDist.Length - 2;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (sampleDist[mid] <= d) lo = mid; else hi = mid - 1;
            }
            return lo;
        }

        Vector3 TangentAt(int i)
        {
            for (int k = i; k < samplePos.Length - 1; k++) { var v = samplePos[k + 1] - samplePos[k]; if (v.sqrMagnitude > 1e-12f) return v.normalized; }
            for (int k = i; k > 0; k--) { var v = samplePos[k] - samplePos[k - 1]; if (v.sqrMagnitude > 1e-12f) return v.normalized; }
            return Vector3.forward;
        }

        void Rebuild()
        {
            if (space == Space.Local && (transform.position != builtPos || transform.rotation != builtRot || transform.lossyScale != builtScale)) dirty = true;
            if (!dirty) return;
            dirty = false;
            builtPos = transform.position; builtRot = transform.rotation; builtScale = transform.lossyScale;
            int count = points.Count;
            var world = GetPoints(Space.World);
            if (count <= 1)
            {
                samplePos = new Vector3[count]; sampleUp = new Vector3[count]; sampleDist = new float[count];
                if (count == 1) { samplePos[0] = world[0].position; sampleUp[0] = Normal(world[0]); }
                return;
            }
            int n = (count - 1) * SamplesPerSegment + 1;
            samplePos = new Vector3[n]; sampleUp = new Vector3[n]; sampleDist = new float[n];
            for (int seg = 0; seg < count - 1; seg++)
            {
                Vector3 p0 = world[Math.Max(seg - 1, 0)].position, p1 = world[seg].position, p2 = world[seg + 1].position, p3 = world[Math.Min(seg + 2, count - 1)].position;
                if (seg == 0) p0 = p1 + (p1 - p2);
                if (seg + 2 > count - 1) p3 = p2 + (p2 - p1);
                for (int k = 0; k < SamplesPerSegment; k++)
                {
                    float t = (float)k / SamplesPerSegment;
                    int idx = seg * SamplesPerSegment + k;
                    samplePos[idx] = CatmullRom(p0, p1, p2, p3, t);
                    sampleUp[idx] = Vector3.LerpUnclamped(Normal(world[seg]), Normal(world[seg + 1]), t);
                }
            }
            samplePos[n - 1] = world[count - 1].position;
            sampleUp[n - 1] = Normal(world[count - 1]);
            for (int i = 1; i < n; i++) sampleDist[i] = sampleDist[i - 1] + Vector3.Distance(samplePos[i - 1], samplePos[i]);
        }

        static Vector3 Normal(SplinePoint p) => p.normal.sqrMagnitude > 1e-8f ? p.normal.normalized : Vector3.up;

        static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t, t3 = t2 * t;
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }

        static double Clamp01(double v) => v < 0.0 ? 0.0 : v > 1.0 ? 1.0 : v;
    }

    public class SplineUser : MonoBehaviour
    {
        [SerializeField] SplineComputer _spline;

        public SplineComputer spline
        {
            get => _spline;
            set { if (value == _spline) return; _spline = value; OnSplineChanged(); }
        }

        protected virtual void OnSplineChanged() { }
    }

    // Applies a sample to a transform. Its direction is also the tracer's travel direction (one value, two names).
    [Serializable]
    public class TransformModule
    {
        public bool applyPosition = true;
        public bool applyRotation = true;
        public Spline.Direction direction = Spline.Direction.Forward;

        internal void Apply(Transform target, SplineSample sample)
        {
            if (applyPosition) target.position = sample.position;
            if (applyRotation && sample.forward.sqrMagnitude > 1e-10f)
                target.rotation = Quaternion.LookRotation(direction == Spline.Direction.Backward ? -sample.forward : sample.forward, sample.up);
        }
    }

    public class SplineTracer : SplineUser
    {
        [SerializeField] TransformModule _motion = new TransformModule();
        public event Action<double> onEndReached;
        public event Action<double> onBeginningReached;

        public TransformModule motion => _motion;
        public Spline.Direction direction { get => _motion.direction; set => _motion.direction = value; }
        public SplineSample result { get; protected set; } = new SplineSample();

        protected void ApplyResult()
        {
            if (spline == null) return;
            result = spline.Evaluate(result.percent);
            motion.Apply(transform, result);
        }

        protected void FireEndReached(double percent) => onEndReached?.Invoke(percent);
        protected void FireBeginningReached(double percent) => onBeginningReached?.Invoke(percent);
    }

    public class SplineFollower : SplineTracer
    {
        public enum Wrap { Default, Loop, PingPong }

        public bool follow = true;
        public float followSpeed = 1f;
        public Wrap wrapMode = Wrap.Default;
        public bool autoStartPosition;

        public void SetPercent(double percent, bool checkTriggers = false, bool handleJumps = false)
        {
            // checkTriggers and handleJumps are ignored, so no triggers or jumps are processed;
            // Dreamteck's SetPercent uses these flags to check triggers and handle jumps when
            // setting the percent.
            result = new SplineSample { percent = percent < 0.0 ? 0.0 : percent > 1.0 ? 1.0 : percent };
            ApplyResult();
        }

        protected override void OnSplineChanged()
        {
            if (spline == null) return;
            if (autoStartPosition) SetPercent(spline.Project(transform.position).percent);
            else ApplyResult();
        }

        void Start()
        {
            if (autoStartPosition && spline != null) SetPercent(spline.Project(transform.position).percent);
        }

        void Update()
        {
            if (!follow || spline == null) return;
            Move(followSpeed * Time.deltaTime);
        }

        // Travels a distance in the current direction (a negative distance goes the other way), wrapping at the ends.
        void Move(float distance)
        {
            if (spline == null || distance == 0f) return;
            float length = spline.CalculateLength();
            double p = result.percent;
            if (length < 1e-6f) { ApplyResult(); return; }
            double step = distance / length * (int)direction;
            double next = p + step;
            if (next >= 1.0 && step > 0)
            {
                if (wrapMode == Wrap.Loop) next -= Math.Floor(next);
                else if (wrapMode == Wrap.PingPong) { next = 2.0 - next; if (next < 0.0) next = 0.0; direction = Spline.Direction.Backward; }
                else next = 1.0;
                bool arrived = p < 1.0 || wrapMode != Wrap.Default;
                result = new SplineSample { percent = next };
                ApplyResult();
                if (arrived) FireEndReached(1.0);
                return;
            }
            if (next <= 0.0 && step < 0)
            {
                if (wrapMode == Wrap.Loop) next -= Math.Floor(next);
                else if (wrapMode == Wrap.PingPong) { next = -next; if (next > 1.0) next = 1.0; direction = Spline.Direction.Forward; }
                else next = 0.0;
                bool arrived = p > 0.0 || wrapMode != Wrap.Default;
                result = new SplineSample { percent = next };
                ApplyResult();
                if (arrived) FireBeginningReached(0.0);
                return;
            }
            result = new SplineSample { percent = next };
            ApplyResult();
        }
    }

    /// <summary>
    /// The body is empty here; Dreamteck's ObjectController spawns and places objects along its
    /// spline.
    /// </summary>
    public class ObjectController : SplineUser { }
}
