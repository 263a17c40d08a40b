/*
 * Tests the debug tools. The SROptions cheats, registered at start, change the global data and the
 * Dialogue System Lua variables. The teleport component moves the player between its child
 * checkpoints, and a trigger pair glides the player from one end to the other unless locked. Key
 * presses toggle the debug panel, drive a timeline and set the target frame rate.
 */
using PixelCrushers.DialogueSystem;
using SRDebugger.Internal;
using SRF.Service;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;

public class DebugTests : ScreenTest
{
    [Fact]
    public void J51_Debug_OptionsRegisterAtTheStartAndTheirCheatsChangeTheGame()
    {
        PersistentScene.Register();
        Engine.Start();
        Assert.Contains(SROptions.Current, SRServiceManager.GetService<InternalOptionsRegistry>().Containers);
        Assert.True(Engine.RunUntil(() => PlayerGlobalData.Instance != null, 5f));
        var g = PlayerGlobalData.Instance;
        // The south lightbulb, track and pin arrays share a length of 2, so AddLightbulbs(2) has
        // two bulbs to mark found.
        g.LIGHTBULBS.LightbulbsSouth = new bool[2];
        g.LIGHTBULBS.LightbulbsSouth_track = new bool[2];
        g.LIGHTBULBS.LightbulbsSouth_pins = new[] { ScriptableObject.CreateInstance<Map.Pins.PinData>(), ScriptableObject.CreateInstance<Map.Pins.PinData>() };

        SROptions.Current.unlockAllPowers();
        Assert.All(g.upgrades, u => Assert.True(u.purchased, u.name));
        SROptions.Current.AddLightbulbs(2);
        Assert.Equal(2, g.LIGHTBULBS.south_found);
        Assert.Equal(2, DialogueLua.GetVariable("Lightbulbs").asInt);
        // Two increments and one decrement leave the story flag at 1, so the flag starts at 0 in a
        // fresh session.
        SROptions.Current.ProgressStoryFlag();
        SROptions.Current.ProgressStoryFlag();
        SROptions.Current.DecrementStoryFlag();
        Assert.Equal(1, g.GetStoryFlag());
        SROptions.Current.MaxEnergy();
        Assert.Equal(999, DialogueLua.GetVariable("Energy").asInt);
        SROptions.Current.ResetEnergy();
        Assert.Equal(0, g.ENERGY);
    }

    [Fact]
    public void Debug_TeleportsToCheckpointsAndGlidesBetweenATriggerPair()
    {
        Town();
        // isNewGame is cleared before the first step, and that step then puts the player on
        // checkpoint 0 through teleportAtStart.
        G.isNewGame = false;
        var teleport = Scenery<Debug_Teleport>(t =>
        {
            t.teleportAtStart = true;
            new GameObject("cp0").transform.SetParent(t.transform, false);
            new GameObject("cp1").transform.SetParent(t.transform, false);
            t.transform.GetChild(0).position = new Vector3(10, 0, 0);
            t.transform.GetChild(1).position = new Vector3(20, 0, 5);
        });
        Engine.Step();
        Assert.Equal(new Vector3(10, 0, 0), G.PLAYER.transform.position);
        // teleportToNextCheckPoint returns the index it moved to: from 0 it goes to 1, and from 1,
        // the last of the two children, it wraps to 0.
        Assert.Equal(1, teleport.teleportToNextCheckPoint(0));
        Assert.Equal(new Vector3(20, 0, 5), G.PLAYER.transform.position);
        Assert.Equal(0, teleport.teleportToNextCheckPoint(1));

        var pair = Scenery<Debug_TeleportTrigger>(t =>
        {
            t.A = End(new Vector3(0, 0, 30));
            t.B = End(new Vector3(0, 0, 34));
        });
        G.PLAYER.transform.position = new Vector3(0, 0, 30);
        // The glide from z 30 to z 34 is about halfway (31.5 to 32.5) after 2 seconds and done by
        // 4.5 seconds.
        Engine.RunFor(2f);
        Assert.InRange(G.PLAYER.transform.position.z, 31.5f, 32.5f);
        Engine.RunFor(2.5f);
        Assert.Equal(34f, G.PLAYER.transform.position.z, 1);

        // After Lock, a player standing on end A stays at z 30 for a full second.
        pair.Lock();
        G.PLAYER.transform.position = new Vector3(0, 0, 30);
        Engine.RunFor(1f);
        Assert.Equal(30f, G.PLAYER.transform.position.z, 1);
    }

    static CollisionEventsListener End(Vector3 at)
    {
        var go = new GameObject("end");
        go.transform.position = at;
        go.AddComponent<Rigidbody>().isKinematic = true;
        go.AddComponent<BoxCollider>().isTrigger = true;
        return go.AddComponent<CollisionEventsListener>();
    }

    [Fact]
    public void Debug_F1TogglesTheDebugObjectAndKeysDriveTheTimeline()
    {
        Town();
        var debug = Scenery<DebugObject_Toggle>(t => new GameObject("panel").transform.SetParent(t.transform, false));
        var launcher = Scenery<LaunchTimelineInput>(t => { t.dir.playOnAwake = false; t.dir.duration = 20; });
        var panel = debug.transform.GetChild(0).gameObject;
        Engine.Step();
        Assert.False(panel.activeSelf);
        Press(KeyCode.F1);
        Assert.True(panel.activeSelf);
        Press(KeyCode.F1);
        Assert.False(panel.activeSelf);

        Press(KeyCode.O);
        Assert.Equal(PlayState.Playing, launcher.dir.state);
        double t0 = launcher.dir.time;
        Press(KeyCode.F);
        Assert.InRange(launcher.dir.time - t0, 5.0, 5.1);
        Press(KeyCode.F2);
        // F2 caps the frame rate at 30, and F5 restores -1, Unity's value for the platform
        // default.
        Assert.Equal(30, Application.targetFrameRate);
        Press(KeyCode.F5);
        Assert.Equal(-1, Application.targetFrameRate);
    }
}
