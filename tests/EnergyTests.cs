/*
 * Tests energy collection in the South town: spawned pickups home onto the player and go back to
 * the pool, a wind chime and a shocked chest add more, and a saved chest stays hidden after
 * loading. Each test loads the town through CollectingScene.LoadSouth, drives time with
 * Engine.RunFor or Step, and checks the totals with Collected.
 */
using System.Linq;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

public class EnergyTests : EngineTest
{
    /// <summary>
    /// The three places the total shows must agree: the global counter, the on-screen counter text
    /// and the dialogue Lua variable "Energy".
    /// </summary>
    static void Collected(int energy)
    {
        var g = PersistentScene.Global;
        Assert.Equal(energy, g.ENERGY);
        Assert.Equal(energy.ToString(), g.UIMANAGER.gameView.EnergyCounterText.text);
        Assert.Equal(energy, DialogueLua.GetVariable("Energy").asInt);
    }

    [Fact]
    public void J16_Energy_PickupsHomeOntoThePlayerAndAnOpenedChestStaysOpen()
    {
        SpawnEnergyEvent chime = null;
        EletrickTarget chest = null;
        var town = CollectingScene.LoadSouth(t =>
        {
            chime = CollectingScene.Add<SpawnEnergyEvent>("WindChimes");
            chime.visuals = new[] { new GameObject("ChimeMesh") { layer = 25 } };
            chest = ChestWithLoot();
        });
        var g = PersistentScene.Global;
        g.ENERGY = 0;
        var player = g.PLAYER.transform;
        player.position = new Vector3(3, 0, 0);

        // The spawner drops three pickups at the town's origin while the player stands at (3,0,0).
        town.EnergySpawner.SpawnEnergy(3, town.transform);
        var pickup = Object.FindObjectsOfType<EnergyCollectible>().First();
        Engine.RunFor(0.4f);
        // A pickup starts at the origin, 3 units from the player, so being under 3 after 0.4 s
        // shows it moved toward her.
        Assert.True(Vector3.Distance(pickup.transform.position, player.position) < Vector3.Distance(Vector3.zero, player.position));
        Engine.RunFor(0.5f);
        Collected(3);
        Engine.RunFor(0.3f);
        Assert.Empty(Object.FindObjectsOfType<EnergyCollectible>());
        // No pickup is left active, and the pool reports 5 inactive instances of the prefab.
        Assert.Equal(5, SimplePool.InactiveCount(town.EnergySpawner.EnergyPrefab));

        // A wind chime drops one or two energy a hit, twice, then goes quiet on the empty layer.
        for (int i = 0; i < 3; i++) { chime.SpawnEnergy(); Engine.RunFor(1.2f); }
        // Starting at 3, two hits of 1 or 2 each give 5 to 7; the third hit adds nothing.
        Assert.InRange(g.ENERGY, 5, 7);
        Assert.False(chime.dropEnergyOnHit);
        Assert.Equal(0, chime.visuals[0].layer);
        int afterChime = g.ENERGY;

        // Shocking the chest spills its loot, one pickup a frame, and hides the chest.
        chest.OnHit();
        Assert.False(chest.gameObject.activeSelf);
        Engine.RunFor(2f);
        Collected(afterChime + 4);

        // The stats flush every two seconds: all energy and the South district's.
        Assert.Equal(g.ENERGY, g.ACHIEVEMENTS.current_stat_energy);
        Assert.Equal(g.ENERGY, g.ACHIEVEMENTS.current_stat_southEnergy);

        // Saved and loaded again, the chest stays open.
        g.SaveData();
        // A fresh chest is active again, and LoadData hides it from the save under its key.
        Object.Destroy(chest.transform.parent.gameObject);
        Engine.Step();
        Engine.Build(() => chest = ChestWithLoot());
        Assert.True(chest.gameObject.activeSelf);
        g.LoadData();
        Assert.False(chest.gameObject.activeSelf);
        Collected(afterChime + 4);
    }

    [Fact]
    public void Energy_StopsAt999AndSpendingLowersNoStat()
    {
        CollectingScene.LoadSouth();
        var g = PersistentScene.Global;
        // Collecting 1 at 998 reaches 999, and a second 1 stays at 999; spending 100 then gives
        // 899.
        g.ENERGY = 998;
        g.CollectEnergy();
        g.CollectEnergy();
        Collected(999);
        g.CollectEnergy(-100);
        Collected(899);
        Engine.RunFor(2.1f);
        // The stat reads 2 after the flush: the two collect calls, not the 998 set directly and
        // not the 100 spent.
        Assert.Equal(2, g.ACHIEVEMENTS.current_stat_energy);
    }

    // A chest as the town holds it: its shock target spills the loot, records the chest and hides itself.
    static EletrickTarget ChestWithLoot()
    {
        var root = new GameObject("EnergyChest");
        var saver = root.AddComponent<EnergyChestSaver>();
        saver.key = "chest_south_01";
        var target = CollectingScene.Add<EletrickTarget>("ShockTarget", root.transform);
        saver.ShockTarget = target.gameObject;
        var loot = CollectingScene.Add<EnergyLoot>("Loot", target.transform);
        loot.EnergyToDrop = 4;
        // With spawnOnEnable off and the object inactive, the loot spills only when the shock
        // listener calls it.
        loot.spawnOnEnable = false;
        loot.gameObject.SetActive(false);
        // Delegate.Combine keeps the order listeners are added, so spilling and recording run
        // before the target hides.
        target.OnShocked.AddListener(loot.SpawnEnergyManual);
        target.OnShocked.AddListener(saver.OnCollectEnergyBall);
        target.OnShocked.AddListener(() => target.gameObject.SetActive(false));
        return target;
    }
}
