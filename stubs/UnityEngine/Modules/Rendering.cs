// Stand-in for Unity's rendering types (Camera, Light, renderers, particles, Material, Shader globals, textures,
// sprites, Gizmos, RenderSettings): plain stand-in, holds values only and draws nothing. Camera projection is plain math.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Materials keep their properties in a dictionary keyed by the ids Shader.PropertyToID hands
    /// out, counting up from 1 in the order names are first asked for, and Shader keeps its globals
    /// the same way. Engine.OnReset clears the globals and puts RenderSettings back to its
    /// defaults, but ids once given stay. Renderers hold shared materials and make copies of their
    /// own on demand, and Camera maps points through its transform and the Screen size.
    /// </summary>
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { }
    public class MeshFilter : Component { }
    public sealed class GraphicsBuffer { }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
        static Shader() { Engine.OnReset += () => globals.Clear(); }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
        public static void SetGlobalFloat(string name, float value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalVector(string name, Vector4 value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalVector(int nameID, Vector4 value) => globals[nameID] = value;
        public static float GetGlobalFloat(string name) => globals.TryGetValue(PropertyToID(name), out var v) && v is float f ? f : 0f;
    }

    public class Material : Object
    {
        internal readonly Dictionary<int, object> props = new Dictionary<int, object>();
        Material() { }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            if (source is null) return;
            shader = source.shader; renderQueue = source.renderQueue; name = source.name;
            foreach (var kv in source.props) props[kv.Key] = kv.Value;
            foreach (var kv in source.offsets) offsets[kv.Key] = kv.Value;
        }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        T Get<T>(int id, T fallback) => props.TryGetValue(id, out var v) && v is T t ? t : fallback;
        public void SetFloat(string name, float value) => props[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => props[nameID] = value;
        public float GetFloat(string name) => Get(Shader.PropertyToID(name), 0f);
        public float GetFloat(int nameID) => Get(nameID, 0f);
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetColor(string name, Color value) => props[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => props[nameID] = value;
        public Color GetColor(string name) => Get(Shader.PropertyToID(name), Color.white);
        public Color GetColor(int nameID) => Get(nameID, Color.white);
        public void SetVector(string name, Vector4 value) => props[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => props[nameID] = value;
        public void SetTexture(int nameID, Texture value) => props[nameID] = value;
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name), null);
        internal readonly Dictionary<int, Vector2> offsets = new Dictionary<int, Vector2>();
        public void SetTextureOffset(int nameID, Vector2 value) => offsets[nameID] = value;

        // Floats and colours are interpolated between the two materials; other properties are taken from end.
        public void Lerp(Material start, Material end, float t)
        {
            foreach (var kv in end.props.ToList())
            {
                start.props.TryGetValue(kv.Key, out var a);
                if (kv.Value is float fb) props[kv.Key] = a is float fa ? Mathf.Lerp(fa, fb, t) : fb;
                else if (kv.Value is Color cb) props[kv.Key] = a is Color ca ? Color.Lerp(ca, cb, t) : cb;
                else props[kv.Key] = kv.Value;
            }
        }
    }

    public class Renderer : Component
    {
        bool enabledValue = true;
        Material[] shared = new Material[0];
        HashSet<Material> instances = new HashSet<Material>();
        int instancedFor;
        public bool enabled { get => enabledValue; set => enabledValue = value; }
        /// <summary>
        /// Unlike Unity, where isVisible says whether any camera renders the object, here it is
        /// true whenever the renderer is alive, enabled and active in the hierarchy.
        /// </summary>
        public bool isVisible => IsAlive && enabledValue && gameObject.activeInHierarchy;
        public Material sharedMaterial { get => shared.Length > 0 ? shared[0] : null; set => shared = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set => shared = value ?? new Material[0]; }
        public Material material { get => materials[0]; set => sharedMaterial = value; }
        // As in Unity, reading material(s) gives this renderer its own copies, which become its shared materials;
        // its own copies assigned back stay its own. A renderer without materials gets a blank one.
        public Material[] materials
        {
            get
            {
                // When the recorded instance id is not this renderer's own, the set of its own
                // copies starts over, so materials that were kept under any other id are copied
                // again.
                if (instancedFor != GetInstanceID()) { instances = new HashSet<Material>(); instancedFor = GetInstanceID(); }
                shared = (shared.Length > 0 ? shared : new Material[] { null }).Select(m => instances.Contains(m) ? m : Instance(m)).ToArray();
                return (Material[])shared.Clone();
            }
            set => shared = value ?? new Material[0];
        }
        Material Instance(Material m)
        {
            var copy = m != null ? new Material(m) { name = m.name + " (Instance)" } : new Material((Shader)null);
            instances.Add(copy);
            return copy;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> blendShapes = new Dictionary<int, float>();
        public void SetBlendShapeWeight(int index, float value) => blendShapes[index] = value;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public void Clear() { }
    }

    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public LightShadows shadows { get; set; }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        MinMaxGradient startColor = Color.white;
        public bool isPlaying { get; private set; }
        public void Play(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.isPlaying = true; }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { foreach (var p in Systems(withChildren)) p.isPlaying = false; }
        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value; }
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public Gradient gradient { get; set; }
            public MinMaxGradient(Color color) { this.color = color; gradient = null; }
            public MinMaxGradient(Gradient gradient) { color = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }
    }

    public class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye { Left, Right, Mono }
        public static Camera main => Engine.FindObjects(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public bool allowMSAA { get; set; } = true;
        /// <summary>
        /// This is always the screen size here, while Unity gives the size of the camera's pixel
        /// rect.
        /// </summary>
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        // Viewport (0..1 across the view, z = depth along the camera's forward).
        public Vector3 WorldToViewportPoint(Vector3 position, MonoOrStereoscopicEye eye = MonoOrStereoscopicEye.Mono)
        {
            // The eye argument is ignored, so stereo cameras get the mono result, unlike in Unity.
            var t = transform;
            var p = Quaternion.Inverse(t.rotation) * (position - t.position);
            float halfH = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * p.z;
            return new Vector3(0.5f + p.x / (2f * halfH * aspect), 0.5f + p.y / (2f * halfH), p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position, MonoOrStereoscopicEye eye = MonoOrStereoscopicEye.Mono)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public static class ColorUtility
    {
        static readonly Dictionary<string, string> named = new Dictionary<string, string>
        {
            ["red"] = "#FF0000", ["cyan"] = "#00FFFF", ["blue"] = "#0000FF", ["darkblue"] = "#0000A0", ["lightblue"] = "#ADD8E6",
            ["purple"] = "#800080", ["yellow"] = "#FFFF00", ["lime"] = "#00FF00", ["fuchsia"] = "#FF00FF", ["white"] = "#FFFFFF",
            ["silver"] = "#C0C0C0", ["grey"] = "#808080", ["black"] = "#000000", ["orange"] = "#FFA500", ["brown"] = "#A52A2A",
            ["maroon"] = "#800000", ["green"] = "#008000", ["olive"] = "#808000", ["navy"] = "#000080", ["teal"] = "#008080",
            ["aqua"] = "#00FFFF", ["magenta"] = "#FF00FF",
        };
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            if (string.IsNullOrEmpty(htmlString)) return false;
            var s = htmlString.Trim();
            if (!s.StartsWith("#") && !named.TryGetValue(s.ToLowerInvariant(), out s)) return false;
            s = s.Substring(1);
            if (s.Length == 3 || s.Length == 4) s = string.Concat(s.Select(ch => new string(ch, 2)));
            if ((s.Length != 6 && s.Length != 8) || !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
            if (s.Length == 6) v = (v << 8) | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }

    public static class RenderSettings
    {
        static RenderSettings() { Engine.OnReset += () => { fogColor = Color.gray; fogStartDistance = 0f; fogEndDistance = 300f; }; }
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }
}
