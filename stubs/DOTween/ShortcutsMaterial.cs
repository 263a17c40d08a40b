// Stand-in for DOTween's Material shortcuts (DG.Tweening): working replacement, tweens the material's properties.
using UnityEngine;

namespace DG.Tweening
{
    public static partial class ShortcutExtensions
    {
        public static int DOComplete(this Material target, bool withCallbacks = false) => DOTween.Complete(target, withCallbacks);

        public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
            => On(target, Plug.Col(() => target.GetColor(property), c => target.SetColor(property, c), endValue, duration));
        public static Tweener DOColor(this Material target, Color endValue, int propertyID, float duration)
            => On(target, Plug.Col(() => target.GetColor(propertyID), c => target.SetColor(propertyID, c), endValue, duration));
        public static Tweener DOFloat(this Material target, float endValue, int propertyID, float duration)
            => On(target, Plug.Float(() => target.GetFloat(propertyID), f => target.SetFloat(propertyID, f), endValue, duration));
        public static Tweener DOBlendableColor(this Material target, Color endValue, int propertyID, float duration)
            => Blendable(target, () => target.GetColor(propertyID), c => target.SetColor(propertyID, c), endValue, duration);
    }
}
