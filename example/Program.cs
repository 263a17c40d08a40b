// The start: registers the build list, starts the engine on scene 0 and steps it until Preload has unloaded it.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main()
    {
        BuildList.Register();
        Engine.Start();
        bool done = Engine.RunUntil(() => !SceneManager.GetSceneByBuildIndex(0).isLoaded, 30f);
        return done && Engine.Exceptions.Count == 0 ? 0 : 1;
    }
}
