/*
 * Tests the lightbulb collectibles in a South town that the tests build themselves. Bulbs fills
 * the persistent manager's per-district flag, track and pin arrays and creates the two South bulbs
 * with trigger colliders. LoadSouth loads that town, and WalkInto places the player on a component
 * and runs the engine briefly. The first test follows one found bulb into the manager's flags, the
 * Dialogue System Lua variables, the HUD counter and the achievement and Galaxy stats, then checks
 * that a new session gets it back through LoadData. The second test checks the order of clues, the
 * pin states, the radar distance and the HUD indicator.
 */
using System.Linq;
using Map.Pins;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

public class LightbulbTests : EngineTest
{
    // The lightbulb data of the persistent manager (two bulbs in the South, one in each other district)
    // and the South's bulbs in the town, each with the pin the manager lists for it.
    internal static LightbulbCollectible[] Bulbs(NeighborhoodManager town)
    {
        var lb = PersistentScene.Global.LIGHTBULBS;
        lb.SouthFound_Var = "South.Lightbulbs"; lb.EastFound_Var = "East.Lightbulbs";
        lb.NorthFound_Var = "North.Lightbulbs"; lb.WestFound_Var = "West.Lightbulbs";
        // Makes n fresh PinData assets, one for each bulb of a district that has no bulb object in
        // this town.
        PinData[] Pins(int n) => Enumerable.Range(0, n).Select(_ => ScriptableObject.CreateInstance<PinData>()).ToArray();
        lb.LightbulbsEast = new bool[1]; lb.LightbulbsEast_track = new bool[1]; lb.LightbulbsEast_pins = Pins(1);
        lb.LightbulbsNorth = new bool[1]; lb.LightbulbsNorth_track = new bool[1]; lb.LightbulbsNorth_pins = Pins(1);
        lb.LightbulbsWest = new bool[1]; lb.LightbulbsWest_track = new bool[1]; lb.LightbulbsWest_pins = Pins(1);
        // Two South bulbs, placed at x = 10 and x = 20 by 10 + 10 * i.
        town.zoneLightbulbs = Enumerable.Range(0, 2).Select(i =>
        {
            var b = CollectingScene.Add<LightbulbCollectible>("SouthLightbulb" + i);
            b.transform.position = new Vector3(10 + 10 * i, 0, 0);
            // INDEX is the bulb's slot in LightbulbsSouth, so bulb 0 sets element 0 when it is
            // found.
            b.INDEX = i;
            b.collision = b.gameObject.AddComponent<SphereCollider>();
            b.collision.isTrigger = true;
            b.Pin = CollectingScene.On<PinRef>(b.gameObject);
            return b;
        }).ToArray();
        lb.LightbulbsSouth = new bool[2]; lb.LightbulbsSouth_track = new bool[2];
        // The South pins are the bulbs' own PinData, so the manager's pins and each bulb's
        // Pin.PinData are the same objects, and the pin states asserted on a bulb are the ones the
        // manager sets.
        lb.LightbulbsSouth_pins = town.zoneLightbulbs.Select(b => b.Pin.PinData).ToArray();
        // Called only after all four districts have their flags, track arrays and pins.
        lb.RefreshPins();
        return town.zoneLightbulbs;
    }

    static LightbulbCollectible[] LoadSouth()
    {
        return CollectingScene.LoadSouth(town => Bulbs(town)).zoneLightbulbs;
    }

    static void WalkInto(Component c)
    {
        PersistentScene.Global.PLAYER.transform.position = c.transform.position;
        // A tenth of a second of simulation lets the overlap with the bulb's trigger be handled.
        Engine.RunFor(0.1f);
    }

    [Fact]
    public void J17_Lightbulbs_WalkingIntoABulbCountsItEverywhereAndTheSaveKeepsIt()
    {
        var bulbs = LoadSouth();
        var g = PersistentScene.Global;
        var lb = g.LIGHTBULBS;
        // The first clue turns on bulb 0's pin, and finding that bulb turns the pin off again and
        // clears its track flag.
        lb.DisplayNextClue();
        Assert.Equal(PinData.State.On, bulbs[0].Pin.PinData.CurrentState);

        WalkInto(bulbs[0]);
        Assert.True(bulbs[0].hasBeenFound);
        Assert.False(bulbs[0].gameObject.activeSelf);
        Assert.Equal(new[] { true, false }, lb.LightbulbsSouth);
        Assert.Equal(new[] { false, false }, lb.LightbulbsSouth_track);
        Assert.Equal(PinData.State.Off, bulbs[0].Pin.PinData.CurrentState);
        Assert.Equal(1, DialogueLua.GetVariable("Lightbulbs").asInt);
        Assert.Equal(1, DialogueLua.GetVariable("South.Lightbulbs").asInt);
        Assert.Equal(0, DialogueLua.GetVariable("East.Lightbulbs").asInt);
        var hud = g.UIMANAGER.gameView.Lightbulbs;
        Engine.RunFor(1f);
        Assert.Equal("01", hud.TMP_Count.text);
        // The total of 5 is the two South bulbs plus one bulb each in the East, North and West.
        Assert.Equal("/5", hud.TMP_Total.text);
        Assert.Equal(1, g.ACHIEVEMENTS.current_stat_lightulbs);
        var galaxy = Galaxy.Api.GalaxyInstance.Stats();
        Assert.Equal(1, galaxy.StoredStatsInt["lightbulbs"]);
        Assert.Contains("lightbulbs1", galaxy.StoredAchievements);
        // The South achievement needs both South bulbs, so it is missing after one and appears
        // after the second.
        Assert.DoesNotContain("lightbulbssouth", galaxy.Achievements);

        Engine.RunFor(2.2f); // the counter slides out: the next bulb slides it in again
        WalkInto(bulbs[1]);
        Engine.RunFor(1f);
        Assert.True(hud.gameObject.activeSelf);
        Assert.Equal("02", hud.TMP_Count.text);
        Assert.Equal(2, lb.south_found);
        Assert.Contains("lightbulbssouth", galaxy.Achievements);
        Assert.DoesNotContain("lightbulbsall", galaxy.Achievements);

        // The next session continues the slot: the saved flags come back and the found bulbs stay gone.
        NewSession();
        bulbs = LoadSouth();
        // A freshly loaded bulb is active until LoadData applies the saved flags.
        Assert.True(bulbs[0].gameObject.activeSelf);
        PersistentScene.Global.LoadData();
        lb = PersistentScene.Global.LIGHTBULBS;
        Assert.Equal(new[] { true, true }, lb.LightbulbsSouth);
        Assert.Equal(2, lb.TotalLightbulbsFound());
        Assert.False(bulbs[0].gameObject.activeSelf);
        Assert.False(bulbs[1].gameObject.activeSelf);
        Assert.Equal("02", PersistentScene.Global.UIMANAGER.gameView.Lightbulbs.TMP_Count.text);
        Assert.Equal(2, PersistentScene.Global.ACHIEVEMENTS.current_stat_lightulbs);
        Assert.Equal(2, DialogueLua.GetVariable("Lightbulbs").asInt);
    }

    [Fact]
    public void CluesAndRadar_AnswerFromTheBulbsLeft()
    {
        var bulbs = LoadSouth();
        var g = PersistentScene.Global;
        var lb = g.LIGHTBULBS;
        // A pin marked AlwaysHide is never hinted, so the East bulb gets no clue and its pin stays
        // Off.
        lb.LightbulbsEast_pins[0].AlwaysHide = true;
        lb.LightbulbCollected(0, TownZone.South);
        bulbs[0].SetFound();

        // Clues skip the found bulb and the one never hinted, South first, then North, then West.
        Assert.Equal(3, lb.GetRemainingClueNumber());
        lb.DisplayNextClue();
        Assert.Equal(new[] { false, true }, lb.LightbulbsSouth_track);
        lb.DisplayNextClue();
        lb.DisplayNextClue();
        Assert.True(lb.LightbulbsNorth_track[0] && lb.LightbulbsWest_track[0]);
        Assert.Equal(PinData.State.Off, lb.LightbulbsEast_pins[0].CurrentState);
        Assert.False(lb.CheckIfCluePossible());

        // The radar measures (squared) to the nearest bulb still in town, hidden ones only in a pot.
        g.PLAYER.transform.position = new Vector3(22, 0, 0);
        // Bulb 0 is found, so the nearest bulb is bulb 1 at x = 20, and from x = 22 the squared
        // distance is (22 − 20)² = 4.
        Assert.Equal(4f, g._neighborhoodManager.GetClosestLightbulbDistance(), 3);
        bulbs[1].isHidden = true;
        // A hidden bulb that is not in a pot is left out, so with no bulb left the distance is
        // infinite.
        Assert.Equal(float.PositiveInfinity, g._neighborhoodManager.GetClosestLightbulbDistance());
        bulbs[1].isInPot = true;

        // Equipped at story 4, it lights the HUD indicator within reach of the bulb.
        DialogueLua.SetVariable("StoryFlag", 4);
        g.GetStoryFlag();
        g.upg_radar.SetEquipped(true);
        Engine.RunFor(0.6f);
        // At x = 22 the bulb is 2 units away and out of reach; at x = 21.2 it is 0.8 away and the
        // indicator lights.
        Assert.False(g.UIMANAGER.gameView.LightbulbIndicator.activeSelf);
        g.PLAYER.transform.position = new Vector3(21.2f, 0, 0);
        Engine.RunFor(0.6f);
        Assert.True(g.UIMANAGER.gameView.LightbulbIndicator.activeSelf);

        // A new game has no radar: the town it loads stops the scanning.
        g.NewGameResetValues();
        g.loadEnterSceneEND();
        Engine.RunFor(0.6f);
        Assert.False(g.UIMANAGER.gameView.LightbulbIndicator.activeSelf);
    }
}
