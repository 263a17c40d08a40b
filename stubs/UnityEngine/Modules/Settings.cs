// Stand-in for Unity's Screen, QualitySettings and Resources: plain stand-in. Settings are held; Resources.Load
// gives a blank placeholder of the asked type (no art here), FindObjectsOfTypeAll includes inactive objects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Screen loads its resolution and mode from PlayerPrefs when it is first touched and on
    /// Engine.OnReset, and SetResolution writes them back, so a reset restores the last ones set.
    /// </summary>
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        static Resolution current;
        static FullScreenMode mode;
        static Screen() { Reset(); Engine.OnReset += Reset; }
        // As the player does, a start comes back to the last resolution and mode.
        static void Reset()
        {
            current = new Resolution { width = PlayerPrefs.GetInt("Screenmanager Resolution Width", 1920), height = PlayerPrefs.GetInt("Screenmanager Resolution Height", 1080), refreshRate = 60 };
            mode = (FullScreenMode)PlayerPrefs.GetInt("Screenmanager Fullscreen mode", (int)FullScreenMode.FullScreenWindow);
            fullScreen = mode != FullScreenMode.Windowed;
        }
        public static int width => current.width;
        public static int height => current.height;
        public static Resolution currentResolution => current;
        /// <summary>
        /// This is a fixed list of four, while Unity lists the modes the display supports.
        /// </summary>
        public static Resolution[] resolutions => new[] { (1280, 720), (1600, 900), (1920, 1080), (2560, 1440) }
            .Select(r => new Resolution { width = r.Item1, height = r.Item2, refreshRate = 60 }).ToArray();
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get => mode; set { mode = value; PlayerPrefs.SetInt("Screenmanager Fullscreen mode", (int)value); } }
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
            => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, preferredRefreshRate);
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate = 0)
        {
            // The change takes effect at once, while Unity applies a resolution change when the
            // current frame ends.
            current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : current.refreshRate };
            PlayerPrefs.SetInt("Screenmanager Resolution Width", width);
            PlayerPrefs.SetInt("Screenmanager Resolution Height", height);
            fullScreenMode = fullscreenMode;
            fullScreen = fullscreenMode != FullScreenMode.Windowed;
        }
    }

    public static class QualitySettings
    {
        static QualitySettings() { Engine.OnReset += () => { renderPipeline = null; vSyncCount = 1; }; }
        public static RenderPipelineAsset renderPipeline { get; set; }
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();
        static Resources() { Engine.OnReset += () => loaded.Clear(); }

        // No assets here: a path gives a blank placeholder named after it (the same one each time); prefabs give null.
        public static T Load<T>(string path) where T : Object
        {
            var type = typeof(T);
            if (path == null || typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type)) return null;
            if (!loaded.TryGetValue((path, type), out var o) || o == null)
            {
                o = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
                o.name = path.Substring(path.LastIndexOf('/') + 1);
                loaded[(path, type)] = o;
            }
            return (T)o;
        }
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var found = Engine.FindObjects(type, true).ToList();
            var arr = (Object[])Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) arr[i] = found[i];
            return arr;
        }
        /// <summary>
        /// The operation is finished before it is returned, unlike Unity's, which runs over later
        /// frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }
    }
}
