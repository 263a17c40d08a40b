// Stand-in for DOTween's shortcuts (DG.Tweening): working replacement; Transform, CanvasGroup and
// RectTransform shortcuts and DOKill/DOComplete by target, read and write the real properties.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static partial class ShortcutExtensions
    {
        internal static Tweener On(object target, Tweener t) { t.target = target; return TweenManager.Add(t); }
        internal static Tweener Fx(object target, float duration, Action init, Action<float, float> apply) => On(target, new FxTweener(duration, init, apply));

        internal static Tweener Blendable(object target, Func<Color> get, Action<Color> set, Color endValue, float duration)
        {
            Color change = default, applied = default;
            return Fx(target, duration, () => { change = endValue - get(); applied = new Color(0, 0, 0, 0); },
                (t, e) => { var now = change * e; set(get() + (now - applied)); applied = now; });
        }

        public static int DOComplete(this Component target, bool withCallbacks = false) => DOTween.Complete(target, withCallbacks);
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => On(target, Plug.V3(() => target.position, v => target.position = Plug.Snap(v, snapping), endValue, duration));
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => On(target, Plug.Float(() => target.position.x, x => { var p = target.position; p.x = Plug.Snap(x, snapping); target.position = p; }, endValue, duration));
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => On(target, Plug.Float(() => target.position.y, y => { var p = target.position; p.y = Plug.Snap(y, snapping); target.position = p; }, endValue, duration));
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => On(target, Plug.Float(() => target.localPosition.y, y => { var p = target.localPosition; p.y = Plug.Snap(y, snapping); target.localPosition = p; }, endValue, duration));

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => On(target, mode == RotateMode.Fast
                ? Plug.Quat(() => target.rotation, q => target.rotation = q, Quaternion.Euler(endValue), duration)
                : Plug.V3(() => target.eulerAngles, v => target.eulerAngles = v, endValue, duration));
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => On(target, mode == RotateMode.Fast
                ? Plug.Quat(() => target.localRotation, q => target.localRotation = q, Quaternion.Euler(endValue), duration)
                : Plug.V3(() => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration));

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => On(target, Plug.V3(() => target.localScale, v => target.localScale = v, endValue, duration));
        public static Tweener DOScale(this Transform target, float endValue, float duration) => target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
            => On(target, Plug.Float(() => target.localScale.x, x => { var s = target.localScale; s.x = x; target.localScale = s; }, endValue, duration));

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 start = default;
            return Fx(target, duration, () => start = target.localScale, (t, e) => target.localScale = start + punch * Punch(t, vibrato, elasticity));
        }

        /// <summary>
        /// The randomness argument is ignored in this stub, so every waypoint gets a fully random
        /// direction. In DOTween, randomness limits how far each new shake direction turns from the
        /// last one, and 0 shakes along a single line.
        /// </summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            Quaternion start = default; Vector3[] pts = null;
            return Fx(target, duration, () => { start = target.localRotation; pts = ShakePoints(duration, strength, vibrato, fadeOut, false); },
                (t, e) => target.localRotation = start * Quaternion.Euler(Shake(pts, t)));
        }

        public static Tweener DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            Vector3 start = default;
            return Fx(target, duration, () => start = target.position, (t, e) => target.position = Plug.Snap(Jump(start, endValue, jumpPower, numJumps, t, e), snapping));
        }

        public static Tweener DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            Vector3 start = default;
            return Fx(target, duration, () => start = target.localPosition, (t, e) => target.localPosition = Plug.Snap(Jump(start, endValue, jumpPower, numJumps, t, e), snapping));
        }

        public static Tweener DOLookAt(this Transform target, Vector3 towards, float duration, AxisConstraint axisConstraint = AxisConstraint.None, Vector3? up = null)
        {
            Quaternion from = default, to = default;
            return Fx(target, duration, () =>
            {
                from = to = target.rotation;
                Vector3 dir = towards - target.position;
                if (dir.sqrMagnitude < 1e-10f) return;
                to = Quaternion.LookRotation(dir, up ?? Vector3.up);
                if (axisConstraint == AxisConstraint.None) return;
                Vector3 s = from.eulerAngles, d = to.eulerAngles;
                to = Quaternion.Euler((axisConstraint & AxisConstraint.X) != 0 ? d.x : s.x, (axisConstraint & AxisConstraint.Y) != 0 ? d.y : s.y, (axisConstraint & AxisConstraint.Z) != 0 ? d.z : s.z);
            }, (t, e) => target.rotation = Quaternion.SlerpUnclamped(from, to, e));
        }

        static Vector3 Jump(Vector3 start, Vector3 end, float power, int numJumps, float t, float e)
        {
            var p = start + (end - start) * e;
            float f = t * Math.Max(1, numJumps), frac = t >= 1f ? 0f : f - (float)Math.Floor(f);
            p.y += power * 4f * frac * (1f - frac);
            return p;
        }

        internal static float Punch(float t, int vibrato, float elasticity)
        {
            if (t >= 1f) return 0f;
            float s = Mathf.Sin(t * Mathf.PI * Math.Max(1, vibrato));
            if (s < 0f) s *= elasticity;
            return s * (1f - t);
        }

        /// <summary>
        /// Waypoints come from TweenManager.rng, which has a fixed seed and is reseeded on
        /// Engine.OnReset, so a run repeats the same shakes. DOTween uses Unity's random generator
        /// instead.
        /// </summary>
        internal static Vector3[] ShakePoints(float duration, float strength, int vibrato, bool fadeOut, bool planar)
        {
            int n = Math.Max(2, (int)Math.Round(vibrato * duration));
            var pts = new Vector3[n + 1];
            var rng = TweenManager.rng;
            for (int i = 1; i < n; i++)
            {
                var d = new Vector3((float)rng.NextDouble() * 2f - 1f, (float)rng.NextDouble() * 2f - 1f, planar ? 0f : (float)rng.NextDouble() * 2f - 1f);
                if (d.sqrMagnitude < 1e-6f) d = Vector3.up;
                pts[i] = d.normalized * strength * (fadeOut ? 1f - (float)i / n : 1f);
            }
            return pts;
        }

        internal static Vector3 Shake(Vector3[] pts, float t)
        {
            int n = pts.Length - 1;
            float f = Mathf.Clamp01(t) * n;
            int i = Math.Min((int)f, n - 1);
            return pts[i] + (pts[i + 1] - pts[i]) * (f - i);
        }
    }

    public static partial class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => ShortcutExtensions.On(target, Plug.Float(() => target.alpha, a => target.alpha = a, endValue, duration));

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => ShortcutExtensions.On(target, Plug.V2(() => target.anchoredPosition, v => target.anchoredPosition = Plug.Snap(v, snapping), endValue, duration));
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
            => ShortcutExtensions.On(target, Plug.Float(() => target.anchoredPosition.x, x => { var p = target.anchoredPosition; p.x = Plug.Snap(x, snapping); target.anchoredPosition = p; }, endValue, duration));
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
            => ShortcutExtensions.On(target, Plug.Float(() => target.anchoredPosition.y, y => { var p = target.anchoredPosition; p.y = Plug.Snap(y, snapping); target.anchoredPosition = p; }, endValue, duration));

        /// <summary>
        /// As in DOShakeRotation, randomness is ignored here.
        /// </summary>
        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            Vector2 start = default; Vector3[] pts = null;
            return ShortcutExtensions.Fx(target, duration, () => { start = target.anchoredPosition; pts = ShortcutExtensions.ShakePoints(duration, strength, vibrato, fadeOut, true); },
                (t, e) => target.anchoredPosition = Plug.Snap(start + (Vector2)ShortcutExtensions.Shake(pts, t), snapping));
        }
    }
}
