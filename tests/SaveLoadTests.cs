/*
 * Saves a whole game state to a slot and checks in a new session that each saver brings its piece
 * back, and that a hats save sized for another hat count falls back to the initial unlocks.
 * StartSession registers the persistent scene and the GYM_WEST builder, loads scene 1 additively,
 * steps once and only then fills the lightbulb arrays. EnterWest loads the town through the save
 * system and waits up to 5 s for it to become active.
 */
using System.Collections.Generic;
using System.Linq;
using Map.Pins;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SaveLoadTests : EngineTest
{
    /// <summary>
    /// Scene name and spawn point joined by '@', as SaveSystem.LoadScene takes them.
    /// </summary>
    const string Town = "GYM_WEST@cp_bridge";

    // GYM_WEST as its data holds the saved puzzle pieces: a bridge, a switch, a pushable cart on three waypoints
    // (the last a dead end) and an energy chest, each with its saver and the key the editor gave it.
    static void RegisterWest()
    {
        // Registers GYM_WEST for the West zone with the cp_bridge spawn point at (3, 0, 3); the
        // lambda builds the scene's content.
        TownScene.Register("GYM_WEST", TownZone.West, "cp_bridge", new Vector3(3, 0, 3), () =>
        {
            var scene = new SceneContent();
            var bridge = scene.Add<EletrickProjectileBridge>(new GameObject("Bridge01"));
            bridge.FallenRotation = Quaternion.Euler(90, 0, 0);
            bridge.gameObject.AddComponent<ITCBridgeSaver>().town = TownZone.West;
            var sw = scene.Add<EletrickProjectileSwitch>(new GameObject("Switch01"));
            sw.gameObject.AddComponent<ITCSwitchSaver>().town = TownZone.West;
            var cart = scene.Add<InteractablePushable>(new GameObject("Cart01"));
            cart.waypoints = Enumerable.Range(0, 3).Select(i => new GameObject("Waypoint" + i).AddComponent<PushableWaypoint>()).ToArray();
            // Waypoints stand at x = 10, 14 and 18, chained to the right, with the third a dead
            // end; the cart starts on the first.
            for (int i = 0; i < 3; i++) cart.waypoints[i].transform.position = new Vector3(10 + 4 * i, 0, 0);
            cart.waypoints[0].rightTarget = cart.waypoints[1];
            cart.waypoints[1].rightTarget = cart.waypoints[2];
            cart.waypoints[2].DeadEnd = true;
            cart._currentWaypoint = cart.waypoints[0];
            var cartSaver = cart.gameObject.AddComponent<ITCPushableSaver>();
            cartSaver.pushable = cart;
            // The cart and chest savers get fixed keys, while the bridge and switch savers call
            // GenerateName only after Wire has run.
            cartSaver.key = "West_Cart01";
            var chest = new GameObject("Chest01").AddComponent<EnergyChestSaver>();
            chest.key = "West_Chest01";
            // The chest's target object, which must be inactive after loading once the chest has
            // been collected.
            chest.ShockTarget = new GameObject("ChestTarget");
            scene.Wire(new Component[] { bridge, sw, cart });
            bridge.GetComponent<ITCBridgeSaver>().GenerateName();
            sw.GetComponent<ITCSwitchSaver>().GenerateName();
        });
    }

    // The lightbulb manager's data: three bulbs and their pins per district.
    static void LightbulbData(LightbulbsManager m)
    {
        // Each call returns new arrays, so no two districts share one.
        bool[] B() => new bool[3];
        PinData[] P() => Enumerable.Range(0, 3).Select(_ => ScriptableObject.CreateInstance<PinData>()).ToArray();
        (m.LightbulbsEast, m.LightbulbsEast_track, m.LightbulbsEast_pins) = (B(), B(), P());
        (m.LightbulbsWest, m.LightbulbsWest_track, m.LightbulbsWest_pins) = (B(), B(), P());
        (m.LightbulbsNorth, m.LightbulbsNorth_track, m.LightbulbsNorth_pins) = (B(), B(), P());
        (m.LightbulbsSouth, m.LightbulbsSouth_track, m.LightbulbsSouth_pins) = (B(), B(), P());
    }

    static PlayerGlobalData StartSession()
    {
        PersistentScene.Register();
        RegisterWest();
        SceneManager.LoadScene(1, LoadSceneMode.Additive);
        Engine.Step();
        // The lightbulb arrays are filled after one step, once the loaded scene's global data
        // exists.
        LightbulbData(PersistentScene.Global.LIGHTBULBS);
        return PersistentScene.Global;
    }

    static void EnterWest()
    {
        SaveSystem.LoadScene(Town);
        // RunUntil returns false on timeout, which fails the assertion.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "GYM_WEST", 5f));
        Engine.RunFor(0.5f);
    }

    [Fact]
    public void J4_SaveAndLoad_TheSaversRoundTripTheGameThroughTheSlot()
    {
        var global = StartSession();
        global.NewGameResetValues();
        EnterWest();
        global.CollectEnergy(12);
        Engine.RunFor(2.5f);
        global.LIGHTBULBS.LightbulbsEast[1] = global.LIGHTBULBS.LightbulbsNorth_track[0] = true;
        global.upg_radar.purchased = global.upg_radar.equipped = true;
        global.HATS.UnlockHats(new[] { 5 });
        global.HATS.SpawnHat(5, global.HATS.HatRootPlayer);
        Object.FindObjectOfType<EnergyChestSaver>().OnCollectEnergyBall();
        Object.FindObjectOfType<EletrickProjectileBridge>().done = true;
        Object.FindObjectOfType<EletrickProjectileSwitch>().isON = false;
        var cart = Object.FindObjectOfType<InteractablePushable>();
        // Pushes the cart from waypoint 0 to 1 and then to the dead end at 2, giving each move 1
        // s.
        cart.TryMove(cart.waypoints[0], cart.waypoints[1]);
        Engine.RunFor(1f);
        cart.TryMove(cart.waypoints[1], cart.waypoints[2]);
        Engine.RunFor(1f);
        global.hasCompletedGame = true;
        global.playTime = 500;
        // FORCESave writes to slot 2.
        global.currentSaveSlot = 2;
        global.FORCESave();

        NewSession();
        global = StartSession();
        global.currentSaveSlot = 2;
        // The data is loaded before entering the town, so the scene savers apply it when it loads.
        global.LoadData();
        EnterWest();
        Assert.Equal((12, 12), (global.ENERGY, DialogueLua.GetVariable("Energy").AsInt));
        Assert.Equal((12, 12), (global.ACHIEVEMENTS.current_stat_energy, global.ACHIEVEMENTS.current_stat_westEnergy));
        Assert.True(global.LIGHTBULBS.LightbulbsEast[1] && global.LIGHTBULBS.LightbulbsNorth_track[0]);
        // Only LightbulbsEast[1] counts toward the total of 1; the north track entry does not.
        Assert.Equal(1, global.LIGHTBULBS.TotalLightbulbsFound());
        Assert.True(global.upg_radar.purchased && global.upg_radar.equipped);
        Assert.True(global.HATS.currentHatData.Unlocked[5]);
        Assert.Equal(5, global.HATS.currentHatData.currentEquipped);
        Assert.NotNull(global.HATS.currentSpawnedHat);
        Assert.False(Object.FindObjectOfType<EnergyChestSaver>().ShockTarget.activeSelf);
        var bridge = Object.FindObjectOfType<EletrickProjectileBridge>();
        Assert.True(bridge.done);
        Assert.True(Quaternion.Angle(Quaternion.Euler(90, 0, 0), bridge.transform.rotation) < 0.1f);
        var sw = Object.FindObjectOfType<EletrickProjectileSwitch>();
        Assert.False(sw.isON);
        Assert.True(sw.LOOSE_Object.activeSelf && !sw.WIN_Object.activeSelf);
        cart = Object.FindObjectOfType<InteractablePushable>();
        // At the dead end the restored cart is locked, cannot be shocked and shows at (18, 0, 0).
        Assert.True(cart.Locked);
        Assert.False(cart._canShock);
        Assert.Equal(cart.waypoints[2].transform.position, cart.Visual.position);
        Assert.True(global.hasCompletedGame);
        // Play time is 500 plus at most 1 s spent loading.
        Assert.InRange(global.playTime, 500f, 501f);
    }

    [Fact]
    public void HatsSaver_ASaveSizedForOtherHatsRestartsWithTheInitialHatsByIndex()
    {
        var global = StartSession();
        // The initial unlocks are 0, 2 and 5, against a stored save sized for four hats with hat 3
        // equipped.
        global.HATS.initalUnlocks = new List<int> { 0, 2, 5 };
        var old = new SavedGameData();
        old.SetData("Hats", SaveSystem.Serialize(new HatsSaver.HatData { Unlocked = new bool[4], TriedOn = new bool[4], currentEquipped = 3 }));
        // The old data is stored straight into slot 0, with no save run.
        SaveSystem.storer.StoreSavedGameData(0, old);
        global.currentSaveSlot = 0;
        global.LoadData();
        // The restored list has six entries, true only at 0, 2 and 5, and hat 0 is equipped.
        Assert.Equal(new[] { true, false, true, false, false, true }, global.HATS.currentHatData.Unlocked);
        Assert.Equal(0, global.HATS.currentHatData.currentEquipped);
    }
}
