// Stand-in for DOTween's audio module (DG.Tweening): working replacement, tweens AudioSource.volume and AudioMixer floats.
using UnityEngine;
using UnityEngine.Audio;

namespace DG.Tweening
{
    public static class DOTweenModuleAudio
    {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
            => ShortcutExtensions.On(target, Plug.Float(() => target.volume, v => target.volume = v, Mathf.Clamp01(endValue), duration));
        public static Tweener DOSetFloat(this AudioMixer target, string floatName, float endValue, float duration)
            => ShortcutExtensions.On(target, Plug.Float(() => { target.GetFloat(floatName, out float v); return v; }, v => target.SetFloat(floatName, v), endValue, duration));
    }
}
