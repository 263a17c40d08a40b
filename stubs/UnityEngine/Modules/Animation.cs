// Stand-in for Unity's animation module (Animator, AnimationCurve, Gradient): plain stand-in. The Animator holds
// its parameters and current states without simulating; AnimationCurve and Gradient evaluate for real.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == shortNameHash || h == fullPathHash; }
    }

    public struct AnimatorTransitionInfo { }

    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly HashSet<int> triggers = new HashSet<int>();
        readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }

        public static int StringToHash(string name)
        {
            uint c = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320u & (uint)-(int)(c & 1));
            }
            int h = (int)~c;
            lock (names) names[h] = name;
            return h;
        }

        /// <summary>
        /// An unknown parameter is silently created here, and reading one gives false or 0, where
        /// Unity logs a warning that the parameter does not exist.
        /// </summary>
        public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => triggers.Contains(id) || (bools.TryGetValue(id, out var v) && v);
        public void SetTrigger(string name) => triggers.Add(StringToHash(name));
        public void SetTrigger(int id) => triggers.Add(id);
        public void ResetTrigger(string name) => triggers.Remove(StringToHash(name));
        public void ResetTrigger(int id) => triggers.Remove(id);

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        /// <summary>
        /// The new state shows in GetCurrentAnimatorStateInfo at once, whereas Unity applies Play
        /// on the animator's next update. The full path here always gets the "Base Layer." prefix,
        /// whatever layer is passed.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            string name = null;
            lock (names) names.TryGetValue(stateNameHash, out name);
            if (name != null && name.Contains(".")) name = name.Substring(name.LastIndexOf('.') + 1);
            int shortHash = name != null ? StringToHash(name) : stateNameHash;
            states[Math.Max(layer, 0)] = new AnimatorStateInfo
            {
                shortNameHash = shortHash,
                fullPathHash = name != null ? StringToHash("Base Layer." + name) : stateNameHash,
                normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime,
            };
        }
        /// <summary>
        /// The transition duration is ignored and the state switches at once, unlike Unity, which
        /// blends from the current state over that duration.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) => Play(stateName, layer, normalizedTimeOffset);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) => Play(stateHashName, layer, normalizedTimeOffset);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => states.TryGetValue(layerIndex, out var s) ? s : default;

        // States are held, not simulated: a manual update only advances the current states' normalized time (a 1 s clip).
        public void Update(float deltaTime)
        {
            foreach (var k in new List<int>(states.Keys)) { var s = states[k]; s.normalizedTime += deltaTime * speed; states[k] = s; }
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Keys = new Keyframe[0];
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public AnimationCurve() { }
        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set { m_Keys = (Keyframe[])(value ?? new Keyframe[0]).Clone(); Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time)); }
        }
        public int length => m_Keys.Length;
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float t = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, t), new Keyframe(timeEnd, valueEnd, t, 0f));
        }

        // Cubic Hermite between the surrounding keys with their tangents, clamped outside the keys; an infinite tangent holds the value (a step).
        public float Evaluate(float time)
        {
            var k = m_Keys;
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 0;
            while (time > k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            var ck = colorKeys;
            if (ck != null && ck.Length > 0)
            {
                int i = 0;
                while (i < ck.Length - 1 && time > ck[i + 1].time) i++;
                if (time <= ck[0].time) c = ck[0].color;
                else if (i >= ck.Length - 1) c = ck[ck.Length - 1].color;
                else c = Color.Lerp(ck[i].color, ck[i + 1].color, Mathf.InverseLerp(ck[i].time, ck[i + 1].time, time));
            }
            float alpha = 1f;
            var ak = alphaKeys;
            if (ak != null && ak.Length > 0)
            {
                int i = 0;
                while (i < ak.Length - 1 && time > ak[i + 1].time) i++;
                if (time <= ak[0].time) alpha = ak[0].alpha;
                else if (i >= ak.Length - 1) alpha = ak[ak.Length - 1].alpha;
                else alpha = Mathf.Lerp(ak[i].alpha, ak[i + 1].alpha, Mathf.InverseLerp(ak[i].time, ak[i + 1].time, time));
            }
            c.a = alpha;
            return c;
        }
    }
}
