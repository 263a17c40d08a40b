// Stand-in for UnityEngine.Rendering and UnityEngine.Rendering.Universal (volumes, their overrides, pipeline assets):
// plain stand-in, holds values only.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Volume.profile creates an empty profile on first read when none is set.
    /// </summary>
    public class RenderPipelineAsset : ScriptableObject { }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public class VolumeParameter<T>
    {
        public bool overrideState;
        public T value;
        public VolumeParameter(T value, bool overrideState = false) { this.value = value; this.overrideState = overrideState; }
        public void Override(T x) { overrideState = true; value = x; }
    }

    public class Vector4Parameter : VolumeParameter<Vector4>
    {
        public Vector4Parameter(Vector4 value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
        /// <summary>
        /// This ignores overrides and accepts a repeated type, while URP overrides every parameter
        /// when it is true and throws on a repeat.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            var c = CreateInstance<T>();
            components.Add(c);
            return c;
        }
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components) if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile sharedProfile;
        public VolumeProfile profile
        {
            get => sharedProfile != null ? sharedProfile : (sharedProfile = ScriptableObject.CreateInstance<VolumeProfile>());
            set => sharedProfile = value;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset { }

    public sealed class LiftGammaGain : VolumeComponent
    {
        public Vector4Parameter gamma = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
        public Vector4Parameter gain = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
    }
}
