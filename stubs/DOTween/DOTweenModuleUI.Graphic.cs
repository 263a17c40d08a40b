// Stand-in for DOTween's UI module (DG.Tweening): working replacement, Graphic color and alpha tweens
// (Image and TMP_Text are Graphics).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static partial class DOTweenModuleUI
    {
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => ShortcutExtensions.On(target, Plug.Float(() => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration));
        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
            => ShortcutExtensions.On(target, Plug.Col(() => target.color, c => target.color = c, endValue, duration));
        public static Tweener DOBlendableColor(this Graphic target, Color endValue, float duration)
            => ShortcutExtensions.Blendable(target, () => target.color, c => target.color = c, endValue, duration);
    }
}
