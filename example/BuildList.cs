// The Unity player's part: the build list with the indexes and names the game's code uses, and scene 0 as
// the scene would hold it. Scenes are engine data and are not written: a scene without a builder loads empty.
using UnityEngine;

public static class BuildList
{
    public static readonly string[] Scenes =
        { "Preload", "Persistent", "MainMenu", "GYM_SOUTH", "GYM_NORTH", "GYM_EAST", "GYM_WEST", "LoadingScreen", "UI_StaffRoll" };

    public static void Register()
    {
        for (int i = 0; i < Scenes.Length; i++) Engine.RegisterScene(i, Scenes[i]);
        Engine.SetSceneBuilder("Preload", BuildPreload);
    }

    static void BuildPreload()
    {
        var root = new GameObject("Preload");
        var preload = root.AddComponent<Preload>();
        preload.Background = new GameObject("Background", typeof(RectTransform)).AddComponent<CanvasGroup>();
        preload.TelrerixLogo = new GameObject("TelrerixLogo", typeof(RectTransform)).AddComponent<CanvasGroup>();
        preload.Background.transform.SetParent(root.transform);
        preload.TelrerixLogo.transform.SetParent(root.transform);
    }
}
