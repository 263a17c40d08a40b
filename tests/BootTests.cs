/*
 * Drives one boot of the game and checks what it leaves behind: scene load and unload events are
 * recorded in order, and the preload logo's alpha is sampled every step until build index 0 is
 * unloaded. The test then checks the save folder, the event order, the unload time and the logo's
 * fade.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests : EngineTest
{
    [Fact]
    public void J1_Boot_LoadsPersistentAndMenuThenUnloadsPreload()
    {
        var events = new List<string>();
        float unloadedAt = -1;
        SceneManager.sceneLoaded += (s, mode) => events.Add("load " + s.buildIndex + " " + mode);
        SceneManager.sceneUnloaded += s => { events.Add("unload " + s.buildIndex); unloadedAt = Time.realtimeSinceStartup; };

        Engine.Start();
        var logo = Object.FindObjectOfType<Preload>().TelrerixLogo;
        float maxAlpha = 0, lastAlpha = 0;
        Assert.True(Engine.RunUntil(() =>
        {
            // Unity's bool conversion is false once the logo is destroyed with its scene, so
            // sampling stops there and lastAlpha keeps the last value seen.
            if (logo) { maxAlpha = Mathf.Max(maxAlpha, logo.alpha); lastAlpha = logo.alpha; }
            return !SceneManager.GetSceneByBuildIndex(0).isLoaded;
        }, 20f));

        Assert.True(Directory.Exists(Application.persistentDataPath + "/saves"));
        Assert.Equal(new[] { "load 0 Single", "load 1 Additive", "load 2 Additive", "unload 0" }, events);
        Assert.True(unloadedAt >= 4f);
        Assert.Equal(1f, maxAlpha, 3);
        Assert.Equal(0f, lastAlpha, 2);
        Assert.Contains("Unloading Preload", Engine.Logs);
    }
}
