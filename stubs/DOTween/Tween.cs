// Stand-in for DOTween (DG.Tweening): working replacement, tweens run on the engine clock
// (Engine.OnFrameUpdate; unscaled time with SetUpdate(true)), cleared on Engine.OnReset.
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions { }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// This stub lacks DOTween's Flash, InFlash, OutFlash and InOutFlash eases and its
    /// INTERNAL_Zero and INTERNAL_Custom values.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }
    public enum LoopType { Restart, Yoyo, Incremental }
    /// <summary>
    /// This stub lacks DOTween's Manual update type, so a tween only runs on one of these three
    /// engine hooks.
    /// </summary>
    public enum UpdateType { Normal, Late, Fixed }
    /// <summary>
    /// This stub lacks DOTween's WorldAxisAdd and LocalAxisAdd modes. Any mode other than Fast
    /// tweens Euler angles.
    /// </summary>
    public enum RotateMode { Fast, FastBeyond360 }
    [Flags] public enum AxisConstraint { None = 0, X = 2, Y = 4, Z = 8, W = 16 }

    public abstract class Tween
    {
        public float timeScale = 1f;
        internal object target, id;
        internal float delay, duration, overshoot = 1.70158f, period;
        internal int loops = 1, completedLoops, createdFrame;
        internal LoopType loopType;
        internal Ease ease = Ease.Unset;
        internal Func<float, float> curve;
        internal UpdateType updateType;
        internal bool independent, autoKill = true, speedBased, relative;
        internal bool active = true, playing = true, startedUp, playedOnce, complete;
        internal float delayElapsed, position;
        internal TweenCallback onStart, onPlay, onUpdate, onStepComplete, onComplete, onKill;

        internal float TotalDuration => loops < 0 ? float.PositiveInfinity : duration * loops;
        internal bool TargetDestroyed() => target is UnityEngine.Object o && o == null;
        protected virtual void Startup() { }
        internal abstract void ApplyLoop(float loopPos, int loopIdx, bool fireInternal);

        internal void EnsureStarted()
        {
            if (startedUp) return;
            startedUp = true;
            Startup();
            if (loops < 0 && duration <= 0) loops = 1;
            onStart?.Invoke();
        }

        internal void Advance(float dt)
        {
            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return;
                dt = delayElapsed - delay; delayElapsed = delay;
            }
            EnsureStarted();
            if (!active) return;
            if (!playedOnce) { playedOnce = true; onPlay?.Invoke(); if (!active) return; }
            GotoPosition(position + dt, true);
        }

        internal void GotoPosition(float to, bool fireInternal)
        {
            if (!active) return;
            if (TargetDestroyed()) { KillSilently(); return; }
            EnsureStarted();
            if (!active) return;
            float total = TotalDuration;
            if (to > total) to = total;
            if (to < 0) to = 0;
            if (complete && to >= total) return;
            if (to < position || complete)
            {
                complete = false;
                completedLoops = duration > 0 ? Math.Min((int)(to / duration), loops < 0 ? int.MaxValue : loops - 1) : 0;
                if (completedLoops < 0) completedLoops = 0;
            }
            while (true)
            {
                float loopEnd = (completedLoops + 1) * duration;
                if (duration > 0 && to < loopEnd) { ApplyLoop(to - completedLoops * duration, completedLoops, fireInternal); break; }
                ApplyLoop(duration, completedLoops, fireInternal);
                if (!active) return;
                completedLoops++;
                onStepComplete?.Invoke();
                if (!active) return;
                if (loops >= 0 && completedLoops >= loops) { complete = true; break; }
            }
            position = to;
            onUpdate?.Invoke();
            if (complete && active)
            {
                onComplete?.Invoke();
                if (autoKill) DoKill(false);
            }
        }

        internal void DoComplete(bool withCallbacks)
        {
            if (!active || loops < 0) return;
            if (complete) { if (autoKill) DoKill(false); return; }
            GotoPosition(TotalDuration, withCallbacks);
        }

        internal void DoKill(bool completeFirst)
        {
            if (!active) return;
            if (completeFirst) { DoComplete(true); if (!active) return; }
            active = false;
            onKill?.Invoke();
        }

        internal void KillSilently() { active = false; }

        internal float Evaluate(float t)
        {
            if (curve != null) return curve(t);
            return EaseManager.Evaluate(ease, t, overshoot, period);
        }
    }

    public abstract class Tweener : Tween
    {
        internal abstract void Apply(float t, int loopIdx);
        internal override void ApplyLoop(float loopPos, int loopIdx, bool fireInternal)
        {
            float t = duration > 0 ? loopPos / duration : 1f;
            if (loopType == LoopType.Yoyo && (loopIdx & 1) == 1) t = 1f - t;
            Apply(t, loopIdx);
        }
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> getter; readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp; readonly Func<T, T, T> add; readonly Func<T, T, float> distance;
        T start, end;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T, float> distance)
        {
            this.getter = getter; this.setter = setter; end = endValue; this.duration = duration;
            this.lerp = lerp; this.add = add; this.distance = distance;
        }

        protected override void Startup()
        {
            start = getter();
            if (relative) end = add(start, end);
            if (speedBased) duration = duration > 0 ? distance(start, end) / duration : 0f;
        }

        internal override void Apply(float t, int loopIdx)
        {
            float e = Evaluate(t);
            if (loopType == LoopType.Incremental) e += loopIdx;
            setter(lerp(start, end, e));
        }
    }

    internal sealed class FxTweener : Tweener
    {
        readonly Action init; readonly Action<float, float> apply;
        internal FxTweener(float duration, Action init, Action<float, float> apply) { this.duration = duration; this.init = init; this.apply = apply; }
        protected override void Startup() => init?.Invoke();
        internal override void Apply(float t, int loopIdx) => apply(t, Evaluate(t));
    }

    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;
        internal static System.Random rng = new System.Random(12345);
        static readonly Action normal = () => Tick(UpdateType.Normal), late = () => Tick(UpdateType.Late),
            fixedStep = () => Tick(UpdateType.Fixed), reset = Reset;

        internal static T Add<T>(T t) where T : Tween
        {
            if (!hooked)
            {
                hooked = true;
                Engine.OnFrameUpdate += normal; Engine.OnLateFrame += late; Engine.OnFixedStep += fixedStep; Engine.OnReset += reset;
            }
            t.createdFrame = Time.frameCount;
            tweens.Add(t);
            return t;
        }

        internal static List<Tween> Snapshot() { tweens.RemoveAll(x => !x.active); return new List<Tween>(tweens); }

        internal static IEnumerable<Tween> Matching(object targetOrId)
        {
            foreach (var t in Snapshot())
                if (t.active && targetOrId != null && (ReferenceEquals(t.target, targetOrId) || Equals(t.id, targetOrId))) yield return t;
        }

        static void Tick(UpdateType type)
        {
            if (tweens.Count == 0) return;
            int frame = Time.frameCount;
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || t.updateType != type) continue;
                if (t.TargetDestroyed()) { t.KillSilently(); continue; }
                if (!t.playing || t.complete || t.createdFrame == frame) continue;
                // Only the tween's own timeScale scales dt here. The global DOTween.timeScale
                // factor that DOTween also applies does not exist in this stub.
                float dt = type == UpdateType.Fixed ? Time.fixedDeltaTime : t.independent ? Time.unscaledDeltaTime : Time.deltaTime;
                try { t.Advance(dt * t.timeScale); } catch (Exception e) { Debug.LogException(e); t.KillSilently(); } // safe mode: a failing tween is killed
            }
            tweens.RemoveAll(x => !x.active);
        }

        static void Reset()
        {
            foreach (var t in tweens) t.KillSilently();
            tweens.Clear();
            rng = new System.Random(12345);
            Engine.OnFrameUpdate -= normal; Engine.OnLateFrame -= late; Engine.OnFixedStep -= fixedStep; Engine.OnReset -= reset;
            hooked = false;
        }
    }

    internal static class Plug
    {
        internal static Tweener Float(DOGetter<float> g, DOSetter<float> s, float end, float d) => new ValueTweener<float>(g, s, end, d, (a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => Math.Abs(b - a));
        internal static Tweener V2(DOGetter<Vector2> g, DOSetter<Vector2> s, Vector2 end, float d) => new ValueTweener<Vector2>(g, s, end, d, (a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => (b - a).magnitude);
        internal static Tweener V3(DOGetter<Vector3> g, DOSetter<Vector3> s, Vector3 end, float d) => new ValueTweener<Vector3>(g, s, end, d, (a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => (b - a).magnitude);
        internal static Tweener Quat(DOGetter<Quaternion> g, DOSetter<Quaternion> s, Quaternion end, float d) => new ValueTweener<Quaternion>(g, s, end, d, Quaternion.SlerpUnclamped, (a, b) => a * b, (a, b) => Quaternion.Angle(a, b));
        internal static Tweener Col(DOGetter<Color> g, DOSetter<Color> s, Color end, float d) => new ValueTweener<Color>(g, s, end, d, LerpColor, (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a), (a, b) => Math.Abs(b.r - a.r) + Math.Abs(b.g - a.g) + Math.Abs(b.b - a.b) + Math.Abs(b.a - a.a));
        internal static Color LerpColor(Color a, Color b, float t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        internal static float Snap(float v, bool snap) => snap ? (float)Math.Round(v) : v;
        internal static Vector2 Snap(Vector2 v, bool snap) => snap ? new Vector2(Snap(v.x, true), Snap(v.y, true)) : v;
        internal static Vector3 Snap(Vector3 v, bool snap) => snap ? new Vector3(Snap(v.x, true), Snap(v.y, true), Snap(v.z, true)) : v;
    }

    internal static class EaseManager
    {
        const float PI = (float)Math.PI, HalfPI = PI / 2f, TwoPI = PI * 2f;

        internal static float Evaluate(Ease ease, float t, float s, float period)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * HalfPI);
                case Ease.OutSine: return Mathf.Sin(t * HalfPI);
                case Ease.InOutSine: return -0.5f * (Mathf.Cos(PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -0.5f * ((2f * t - 1f) * (2f * t - 3f) - 1f);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutCubic: { if (t < 0.5f) return 4f * t * t * t; float u = 2f * t - 2f; return 0.5f * (u * u * u + 2f); }
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: { float u = t - 1f; return 1f - u * u * u * u; }
                case Ease.InOutQuart: { if (t < 0.5f) return 8f * t * t * t * t; float u = 2f * t - 2f; return -0.5f * (u * u * u * u - 2f); }
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: { float u = t - 1f; return u * u * u * u * u + 1f; }
                case Ease.InOutQuint: { if (t < 0.5f) return 16f * t * t * t * t * t; float u = 2f * t - 2f; return 0.5f * (u * u * u * u * u + 2f); }
                case Ease.InExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t <= 0f) return 0f; if (t >= 1f) return 1f;
                    return t < 0.5f ? 0.5f * Mathf.Pow(2f, 10f * (2f * t - 1f)) : 0.5f * (2f - Mathf.Pow(2f, -10f * (2f * t - 1f)));
                case Ease.InCirc: return 1f - Mathf.Sqrt(Math.Max(0f, 1f - t * t));
                case Ease.OutCirc: { float u = t - 1f; return Mathf.Sqrt(Math.Max(0f, 1f - u * u)); }
                case Ease.InOutCirc:
                    { float u = 2f * t; if (u < 1f) return -0.5f * (Mathf.Sqrt(Math.Max(0f, 1f - u * u)) - 1f); u -= 2f; return 0.5f * (Mathf.Sqrt(Math.Max(0f, 1f - u * u)) + 1f); }
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
                case Ease.InOutBack:
                    { float s2 = s * 1.525f, u = 2f * t; if (u < 1f) return 0.5f * (u * u * ((s2 + 1f) * u - s2)); u -= 2f; return 0.5f * (u * u * ((s2 + 1f) * u + s2) + 2f); }
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) * 0.5f : OutBounce(2f * t - 1f) * 0.5f + 0.5f;
                case Ease.InElastic: return Elastic(t, s, period, 0.3f, 0);
                case Ease.OutElastic: return Elastic(t, s, period, 0.3f, 1);
                case Ease.InOutElastic: return Elastic(t, s, period, 0.45f, 2);
                default: return t;
            }
        }

        static float OutBounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
        }

        static float Elastic(float t, float a, float p, float defaultPeriod, int mode)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            if (p <= 0f) p = defaultPeriod;
            float s;
            if (a < 1f) { a = 1f; s = p / 4f; } else s = p / TwoPI * (float)Math.Asin(1f / a);
            if (mode == 0) { t -= 1f; return -(a * Mathf.Pow(2f, 10f * t) * Mathf.Sin((t - s) * TwoPI / p)); }
            if (mode == 1) return a * Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - s) * TwoPI / p) + 1f;
            t = t * 2f - 1f;
            if (t < 0f) return -0.5f * (a * Mathf.Pow(2f, 10f * t) * Mathf.Sin((t - s) * TwoPI / p));
            return a * Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - s) * TwoPI / p) * 0.5f + 1f;
        }
    }

    public static class DOTween
    {
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in TweenManager.Matching(targetOrId)) { t.DoKill(complete); n++; }
            return n;
        }

        public static int Complete(object targetOrId, bool withCallbacks = false)
        {
            int n = 0;
            foreach (var t in TweenManager.Matching(targetOrId)) { t.DoComplete(withCallbacks); n++; }
            return n;
        }
    }

    public static partial class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) { t.ease = ease; t.curve = null; } return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null) t.independent = isIndependentUpdate; return t; }
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween { if (t != null && !t.startedUp) t.speedBased = isSpeedBased; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        public static void Complete(this Tween t) { if (t != null) t.DoComplete(false); }
    }
}
