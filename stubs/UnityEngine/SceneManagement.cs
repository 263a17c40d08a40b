// Stand-in for UnityEngine.SceneManagement: working replacement over the build list the host registers
// (Engine.RegisterScene); a scene is built by its registered builder, or loads empty.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        readonly int h;
        internal Scene(int handle) { h = handle; }
        internal Engine.SceneData Data => Engine.SceneInfo(h);
        public int handle => h;
        public string name => Data?.name;
        /// <summary>
        /// Unity gives the scene's real asset path; here it is always built as
        /// Assets/Scenes/&lt;name&gt;.unity from the name alone.
        /// </summary>
        public string path => Data == null ? null : "Assets/Scenes/" + Data.name + ".unity";
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data?.loaded ?? false;
        public GameObject[] GetRootGameObjects() { var hh = h; return Engine.AllGameObjects.Where(g => g.tr.parentTr == null && g.sceneHandle == hh).ToArray(); }
        public static bool operator ==(Scene a, Scene b) => a.h == b.h;
        public static bool operator !=(Scene a, Scene b) => a.h != b.h;
        public bool Equals(Scene o) => h == o.h;
        public override bool Equals(object o) => o is Scene s && s.h == h;
        public override int GetHashCode() => h;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;
        internal static void FireLoaded(Scene s, LoadSceneMode m) => Engine.EachHandler(sceneLoaded, h => h(s, m));
        internal static void FireUnloaded(Scene s) => Engine.EachHandler(sceneUnloaded, h => h(s));
        internal static void FireActiveChanged(Scene a, Scene b) => Engine.EachHandler(activeSceneChanged, h => h(a, b));
        internal static void ClearEvents() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }

        public static Scene GetActiveScene() => new Scene(Engine.ActiveSceneHandle);
        public static bool SetActiveScene(Scene scene) => Engine.SetActiveScene(scene.handle);
        /// <summary>
        /// Only an exact name match is found here; Unity also accepts a scene's path as listed in
        /// the build settings.
        /// </summary>
        public static Scene GetSceneByName(string name) => new Scene(Engine.LoadedScenes.FirstOrDefault(s => s.name == name)?.handle ?? 0);
        public static Scene GetSceneByBuildIndex(int index) => new Scene(Engine.LoadedScenes.FirstOrDefault(s => s.buildIndex == index)?.handle ?? 0);
        public static void LoadScene(int index) => LoadScene(index, LoadSceneMode.Single);
        public static void LoadScene(int index, LoadSceneMode mode) => Engine.QueueLoad(index, mode, true);
        public static void LoadScene(string name) => LoadScene(name, LoadSceneMode.Single);
        public static void LoadScene(string name, LoadSceneMode mode) => Engine.QueueLoad(Engine.BuildIndexOf(name), mode, true);
        public static AsyncOperation LoadSceneAsync(int index) => LoadSceneAsync(index, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int index, LoadSceneMode mode) => Engine.QueueLoad(index, mode, false);
        public static AsyncOperation LoadSceneAsync(string name) => LoadSceneAsync(name, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode) => Engine.QueueLoad(Engine.BuildIndexOf(name), mode, false);
        public static AsyncOperation UnloadSceneAsync(int index) => Engine.QueueUnload(GetSceneByBuildIndex(index).handle);
        public static AsyncOperation UnloadSceneAsync(string name) => Engine.QueueUnload(GetSceneByName(name).handle);
        public static AsyncOperation UnloadSceneAsync(Scene scene) => Engine.QueueUnload(scene.handle);
    }
}
