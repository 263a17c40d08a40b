using System.Linq;
using UnityEngine;
using Xunit;

public class HatTests : EngineTest
{
    // The hat prefabs the persistent manager holds (0 is the bare head, 3 the kidive hat).
    static void Prefabs() => PersistentScene.Global.HATS.hatsPrefabs = new[] { "None", "Cap", "Crown", "Kidive", "Bow" }.Select(n => new GameObject(n)).ToArray();

    // A new game starts with the first four hats unlocked.
    static void NewGameWithHats()
    {
        Prefabs();
        PersistentScene.Global.NewGameResetValues();
    }

    // The hat booth in town: a trigger the player backs into, the spot it holds them on, the way out.
    static HatRoomController Booth()
    {
        var booth = CollectingScene.Add<HatRoomController>("HatRoom");
        booth.transform.position = new Vector3(0, 0, 20);
        var trigger = booth.gameObject.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(2, 2, 2);
        booth.inPos.localPosition = new Vector3(0, 0, 0.2f);
        booth.outPos.localPosition = new Vector3(0, 0, 3f);
        return booth;
    }

    [Fact]
    public void J19_Hats_BackingIntoTheBoothPutsOnTheNextHatAndTheSaveKeepsIt()
    {
        HatRoomController booth = null;
        CollectingScene.LoadSouth(_ => booth = Booth());
        NewGameWithHats();
        var g = PersistentScene.Global;
        var player = g.PLAYER;
        Engine.RunFor(1.1f);

        player.transform.position = booth.transform.position;
        Engine.SetKey(KeyCode.LeftShift, true); // the player plays on the keyboard: the first key only switches the prompts
        Engine.Step();
        Engine.SetKey(KeyCode.LeftShift, false);
        Engine.SetKey(KeyCode.S, true);
        Assert.True(Engine.RunUntil(() => booth.isInHatSequence, 1f));
        Engine.SetKey(KeyCode.S, false);
        Assert.Equal(PlayerGlobalData.GameState.cutscene, g.GAMESTATE);
        Assert.True(booth.HatCam.activeSelf);
        Assert.Equal(booth.inPos.position, player.transform.position);

        Engine.RunFor(1.1f);
        Assert.Equal(1, g.HATS.currentHatData.currentEquipped);
        Assert.Equal("Cap(Clone)", g.HATS.HatRootPlayer.GetChild(0).name);
        Assert.True(g.HATS.currentHatData.TriedOn[1]);
        Engine.RunFor(1.2f);
        Assert.False(booth.isInHatSequence);
        Assert.Equal(PlayerGlobalData.GameState.Game, g.GAMESTATE);
        Assert.Equal(booth.outPos.position, player.transform.position);

        // A spirit's reward unlocks the bow: new, not yet tried on, and saved.
        g.HATS.UnlockHats(new[] { 4 });
        Assert.True(g.HATS.IsNewHatAvailable());

        // The next session continues the slot with the cap on and the bow unlocked.
        NewSession();
        CollectingScene.LoadSouth(_ => booth = Booth());
        g = PersistentScene.Global;
        Prefabs();
        g.LoadData();
        Assert.Equal(1, g.HATS.currentHatData.currentEquipped);
        Assert.Equal(new[] { true, true, true, true, true }, g.HATS.currentHatData.Unlocked);
        Assert.Equal("Cap(Clone)", g.HATS.currentSpawnedHat.name);
    }

    [Fact]
    public void NextHat_SkipsLockedHatsAndWrapsToTheBareHead()
    {
        CollectingScene.LoadSouth();
        NewGameWithHats();
        var hats = PersistentScene.Global.HATS;
        hats.NextHat();
        hats.NextHat();
        hats.NextHat();
        Assert.Equal(3, hats.currentHatData.currentEquipped);
        Assert.True(hats.DoReverb);
        var player = PersistentScene.Global.PLAYER;
        player.HidePlayerCutscene(); // a cutscene hides and shows the player: the kidive hat still echoes
        player.UnHidePlayerCutscene();
        Assert.True(hats.DoReverb && hats.isShowingHat);
        hats.NextHat();
        Engine.Step();
        Assert.Equal(0, hats.currentHatData.currentEquipped);
        Assert.False(hats.isShowingHat);
        Assert.False(hats.DoReverb);
        Assert.Equal(0, hats.HatRootPlayer.childCount);
    }

    [Fact]
    public void CutsceneModel_WearsThePlayersHatUnlessHatsAreOff()
    {
        CollectingScene.LoadSouth();
        NewGameWithHats();
        PersistentScene.Global.HATS.NextHat();
        LilaNoPowers_CutsceneModel Model(bool hats)
        {
            var m = CollectingScene.Add<LilaNoPowers_CutsceneModel>("LilaCutscene");
            m.allowGoldenSkin = false;
            m.allowHats = hats;
            return m;
        }
        LilaNoPowers_CutsceneModel withHat = null, bare = null;
        Engine.Build(() => { withHat = Model(true); bare = Model(false); });
        Engine.RunFor(0.1f);
        Assert.Equal("Cap(Clone)(Clone)", withHat.HatRoot.GetChild(0).name);
        Assert.Equal(0, bare.HatRoot.childCount);
        Assert.Null(withHat.GetComponent<LilaNoPowers_CutsceneModel>());
        Assert.Null(bare.GetComponent<LilaNoPowers_CutsceneModel>());
    }
}
