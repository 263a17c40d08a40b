// Stand-in for DOTween's SetEase(AnimationCurve) (DG.Tweening): working replacement, the curve is evaluated over 0..1.
using UnityEngine;

namespace DG.Tweening
{
    public static partial class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { if (t != null) t.curve = animCurve == null ? null : animCurve.Evaluate; return t; }
    }
}
