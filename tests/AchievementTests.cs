using Galaxy.Api;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

public class AchievementTests : EngineTest
{
    [Fact]
    public void J20_Achievements_StatsAndUnlocksReachGalaxyAndTheSaveKeepsTheCounters()
    {
        SleepKboxAchievement box = null;
        UpdateAchievement plush = null;
        CollectingScene.LoadSouth(t =>
        {
            box = CollectingScene.Add<SleepKboxAchievement>("KibblinBox");
            box.transform.position = new Vector3(0, 0, -30);
            box.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            plush = CollectingScene.Add<UpdateAchievement>("Plush");
        });
        var g = PersistentScene.Global;
        var ach = g.ACHIEVEMENTS;
        var galaxy = GalaxyInstance.Stats();

        // Stats: the local count rises, Galaxy takes it, the thresholds passed unlock, stored the next frame.
        ach.AddIntStat(ach.stat_energy, 60);
        ach.IncrementIntStat(ach.stat_lightulbs);
        Engine.Step();
        Assert.Equal(60, ach.current_stat_energy);
        Assert.Equal(60, galaxy.StoredStatsInt["energy"]);
        Assert.Equal(1, galaxy.StoredStatsInt["lightbulbs"]);
        Assert.Equal(new[] { "energy050", "lightbulbs1" }, galaxy.StoredAchievements);

        // Story unlocks: from a conversation's Lua, from a scene hook, from sleeping in a kibblin box.
        Lua.Run("Achievement(\"gadx\")");
        plush.UnlockAchievement(ach.ach_plush);
        Engine.Step();
        Assert.Contains("gadx", galaxy.StoredAchievements);
        Assert.Contains("plush", galaxy.StoredAchievements);
        g.PLAYER.transform.position = box.transform.position;
        for (int i = 0; i < 32 && !galaxy.StoredAchievements.Contains("sleepkb"); i++) Engine.Step(1f); // idle: she falls asleep after 30 s
        Assert.True(g.PLAYER.animControllerTEMP.sleeping);
        Assert.Contains("sleepkb", galaxy.StoredAchievements);

        // Signed out, the counters still rise here; Galaxy hears nothing.
        GalaxyManager.Instance.signedIn = false;
        ach.AddIntStat(ach.stat_energy, 200);
        Engine.Step();
        Assert.Equal(260, ach.current_stat_energy);
        Assert.Equal(60, galaxy.StoredStatsInt["energy"]);
        Assert.DoesNotContain("energy250", galaxy.Achievements);

        // The next session continues the slot with the counters as saved.
        g.SaveData();
        NewSession();
        CollectingScene.LoadSouth();
        PersistentScene.Global.LoadData();
        ach = PersistentScene.Global.ACHIEVEMENTS;
        Assert.Equal(260, ach.current_stat_energy);
        Assert.Equal(1, ach.current_stat_lightulbs);
    }

    [Fact]
    public void Stats_NeverLowerGalaxyAndUnknownKeysAreRefused()
    {
        CollectingScene.LoadSouth();
        var ach = PersistentScene.Global.ACHIEVEMENTS;
        var galaxy = GalaxyInstance.Stats();
        galaxy.StatsInt["squeak"] = 150; // reached on another machine

        ach.IncrementIntStat(ach.stat_squeak);
        ach.AddIntStat("coins", 5);
        ach.UnlockUniqueAchievement("kibblinbox.all");
        Engine.Step();
        Assert.Equal(1, ach.current_stat_squeak);
        Assert.Equal(150, galaxy.StoredStatsInt["squeak"]);
        Assert.DoesNotContain("squeak100", galaxy.Achievements);
        Assert.Contains(Engine.Logs, l => l.Contains("stat: coins cannot be found"));
        Assert.Equal(new[] { "kibblinboxall" }, galaxy.StoredAchievements);
    }
}
