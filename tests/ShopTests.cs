using System.Linq;
using Map.Pins;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

public class ShopTests : EngineTest
{
    LightbulbsStatueManager statue;
    UI_ShopViewManager shop;

    // The South with its statue and the shop screen; the upgrade assets and the statue's conversation
    // as the game's data holds them; two bulbs found and the story past the statue's reveal.
    void LoadSouth(int story = 4, int onStatue = 0)
    {
        CollectingScene.LoadSouth(town =>
        {
            LightbulbTests.Bulbs(town);
            statue = Statue();
            Upgrades();
            DialogueManager.AddDatabase(Conversation());
            DialogueLua.SetVariable("StoryFlag", story);
            DialogueLua.SetVariable("LightbulbsOnStatue", onStatue);
        });
        shop = statue.shopManager;
        var lb = PersistentScene.Global.LIGHTBULBS;
        lb.LightbulbsSouth[0] = lb.LightbulbsSouth[1] = true;
        lb.RefreshPins();
        PersistentScene.Global.ENERGY = 40;
        Engine.RunFor(0.6f);
        Press(KeyCode.LeftShift); // the player plays on the keyboard: the first key only switches the prompts
    }

    static LightbulbsStatueManager Statue()
    {
        var statue = CollectingScene.Add<LightbulbsStatueManager>("Statue");
        statue.lightbulbs = Enumerable.Range(0, 5).Select(i => CollectingScene.Add<StatueLightbulb>("Bulb" + i, statue.transform)).ToArray();
        statue.audioSources = new[] { statue.music, statue.gameObject.AddComponent<AudioSource>() };
        statue.pin = CollectingScene.On<PinRef>(statue.gameObject);
        statue.convers = "Statue";
        statue.BoughtSomething = "BoughtSomething";
        statue.LightbulbsOnStatue = "LightbulbsOnStatue";
        statue.Lightbulbs = "Lightbulbs";
        statue.StoryFlag = "StoryFlag";
        statue.GoldenVar = "Golden";
        Shop(statue);
        return statue;
    }

    // The statue's shop screen, hidden, with its item list, item prefab and texts.
    internal static void Shop(LightbulbsStatueManager statue)
    {
        var shop = statue.shopManager = CollectingScene.Add<UI_ShopViewManager>("UI_Shop", null, true);
        shop.statueManager = statue;
        shop.ScrollSelect = CollectingScene.Add<ScrollRectFocusSelection>("Scroll", shop.transform, true);
        shop.ScrollSelect.mScrollRect.content = (RectTransform)shop.ShopItemsListRoot;
        var item = CollectingScene.Add<UI_ShopItem>("ShopItem", shop.transform, true);
        item.gameObject.SetActive(false);
        shop.ShopItemPrefab = item;
        var t = shop.locTable;
        foreach (var f in new[] { "buy", "active", "inactive", "acquired", "activate", "deactivate" }) t.SetFieldTextForLanguage(f, 0, f);
        t.SetFieldTextForLanguage("unlock", 0, "find {0} lightbulbs");
        t.SetFieldTextForLanguage("unlockmenu", 0, "{0} lightbulbs");
        t.SetFieldTextForLanguage("purchase", 0, "buy for {0}");
        foreach (var u in PersistentScene.Global.upgrades)
        {
            t.SetFieldTextForLanguage(u.name + ".title", 0, u.name);
            t.SetFieldTextForLanguage(u.name + ".desc", 0, u.name + " {0}");
        }
        shop.gameObject.SetActive(false);
    }

    // The upgrade assets: each priced in lightbulbs and energy; the radar and the golden skin can be
    // switched off again, the clue is bought a bulb at a time, the golden skin waits for a full statue.
    static void Upgrades()
    {
        var g = PersistentScene.Global;
        for (int i = 0; i < g.upgrades.Length; i++)
        {
            var u = g.upgrades[i];
            u.Key = u.name;
            u.persistent = true;
            u.PriceLightbulb = 3 + i;
            u.PriceEnergy = 100;
        }
        g.upg_mapSouth.PriceLightbulb = 0;
        g.upg_mapSouth.PriceEnergy = 0;
        g.upg_clue.isClueUpgrade = true;
        g.upg_clue.PriceLightbulb = 1;
        g.upg_clue.PriceEnergy = 10;
        g.upg_radar.PriceLightbulb = 2;
        g.upg_radar.PriceEnergy = 25;
        g.upg_radar.persistent = false;
        g.upg_golden.golden = true;
        g.upg_golden.hidden = true;
        g.upg_golden.persistent = false;
        g.upg_golden.PriceLightbulb = 0;
        g.upg_golden.PriceEnergy = 30;
        g.saver_ugprades.ResetUpgrades();
    }

    // The statue's conversation: it opens the shop and waits for it to close, then thanks the player
    // for a purchase; the shop starts it again at the confirmation (48) and no-money (53) lines.
    static DialogueDatabase Conversation()
    {
        var db = ScriptableObject.CreateInstance<DialogueDatabase>();
        var c = new Conversation { id = 1, Title = "Statue" };
        DialogueEntry Entry(int id, string text, string sequence, string condition = "", params int[] next)
        {
            var e = new DialogueEntry { id = id, conversationID = 1, DialogueText = text, Sequence = sequence, conditionsString = condition };
            foreach (var n in next) e.outgoingLinks.Add(new Link(1, id, 1, n));
            c.dialogueEntries.Add(e);
            return e;
        }
        Entry(0, "Let me see your lightbulbs.", "SendMessage(OpenLightbulbShop)", "", 1);
        Entry(1, "...", "Continue()@Message(CloseShop)", "", 2, 3);
        Entry(2, "Thank you!", "", "Variable[\"BoughtSomething\"] == true");
        Entry(3, "Come back soon.", "");
        Entry(48, "Buy it?", "SendMessage(OnConfirmBuy); SendMessage(ShopDialogueEnded)", "", 1);
        Entry(53, "Not enough energy.", "SendMessage(ShopDialogueEnded)@{{end}}", "", 1);
        db.conversations.Add(c);
        return db;
    }

    static void Press(KeyCode key, float wait = 0.05f)
    {
        Engine.SetKey(key, true);
        Engine.Step();
        Engine.SetKey(key, false);
        Engine.RunFor(wait);
    }

    void Ready() => Assert.True(Engine.RunUntil(() => shop.canNavigate && !statue.isInShopDialogue, 3f));

    string Line => DialogueManager.currentConversationState?.subtitle.formattedText.text;
    string Selected => shop.TMP_Title.text;

    [Fact]
    public void J18_StatueShop_BuysEquipsAndTheUpgradeTakesEffect()
    {
        LoadSouth();
        var g = PersistentScene.Global;
        DialogueManager.StartConversation("Statue", statue.transform, statue.transform);
        Ready();
        Assert.True(shop.gameObject.activeSelf);
        Assert.True(g.inShop);
        Assert.Equal("02", shop.TMP_foundLightbulbs.text);
        Assert.Equal("40", shop.TMP_Energy.text);
        Assert.Equal("upg_clue", Selected);

        // Down the list: the South map is free and opens the town's map once bought.
        Press(KeyCode.S);
        Assert.Equal("upg_mapSouth", Selected);
        Assert.False(g.hasUnlockedCurrentZoneMap());
        Press(KeyCode.Space);
        Ready();
        Assert.True(g.hasUnlockedCurrentZoneMap());
        Assert.True(shop.btn_acquired.activeSelf);

        // Locked items say how many bulbs they need; the radar is revealed on sight.
        Press(KeyCode.S);
        Press(KeyCode.S);
        Assert.Equal("upg_photo", Selected);
        Assert.Equal("find 6 lightbulbs", shop.TMP_Description.text);
        Assert.False(shop.btn_purchase.activeSelf);
        while (Selected != "upg_radar") Press(KeyCode.S);
        Assert.True(g.upg_radar.isRevealed);
        Ready();
        Assert.Equal("buy for 25", shop.TMP_ButtonText.text);

        // Buying asks to confirm; the confirmation buys, equips, spends and saves.
        Press(KeyCode.Space);
        Assert.True(g.upg_radar.purchased);
        Assert.True(g.upg_radar.equipped);
        Assert.Equal(15, g.ENERGY);
        Engine.RunFor(1f);
        Assert.Equal("15", shop.TMP_Energy.text);
        Assert.True(g.UIMANAGER.gameView.RadarIndicator.activeSelf);
        Assert.Equal("<style=\"menu/submit\"> deactivate", shop.TMP_ActionLabelButton.text);
        var saved = SaveSystem.storer.RetrieveSavedGameData(0).GetData("PlayerUpgrades");
        Assert.True(SaveSystem.Deserialize<PlayerUpgradesSaver.UpgradeData>(saved).purchased[System.Array.IndexOf(g.upgrades, g.upg_radar)]);

        // Once bought, the radar can be switched off.
        Press(KeyCode.Space);
        Assert.False(g.upg_radar.equipped);
        Assert.False(g.UIMANAGER.gameView.RadarIndicator.activeSelf);
        Ready();

        // Too little energy for the clue: the statue says so.
        while (Selected != "upg_clue") Press(KeyCode.W);
        g.ENERGY = 5;
        Press(KeyCode.Space);
        Assert.Equal("Not enough energy.", Line);
        Assert.False(g.upg_clue.purchased);
        Ready();

        // Closing the shop hands back to the statue's conversation.
        Press(KeyCode.X);
        Assert.False(shop.gameObject.activeSelf);
        Assert.True(DialogueLua.GetVariable("BoughtSomething").asBool);
        Assert.Equal("Thank you!", Line);
    }

    void Visit() { DialogueManager.StartConversation("Statue", statue.transform, statue.transform); Ready(); }

    void Leave() { Press(KeyCode.X); Engine.RunFor(2.5f); }

    [Fact]
    public void Shop_ReopenedHasItsSeparatorAndThanksOnlyForThisVisitsPurchase()
    {
        LoadSouth();
        Visit();
        while (Selected != "upg_radar") Press(KeyCode.S);
        Ready();
        Press(KeyCode.Space);
        Ready();
        Leave();
        Assert.True(DialogueLua.GetVariable("BoughtSomething").asBool);

        Visit();
        var list = shop.ShopItemsListRoot.Cast<Transform>().Select(t => t.name).ToList();
        Assert.Equal(new[] { "ShopItem(Clone)", "SeparatorPrefab(Clone)" }, list.Take(2));
        Assert.Single(list, n => n.StartsWith("Separator"));
        Press(KeyCode.X);
        Assert.False(DialogueLua.GetVariable("BoughtSomething").asBool);
        Assert.Equal("Come back soon.", Line);
    }

    // Closing the shop while the spent energy still counts down stops the countdown's loop sound.
    [Fact]
    public void Shop_ClosedDuringTheEnergyCountdownStopsItsLoop()
    {
        LoadSouth();
        var g = PersistentScene.Global;
        g.upg_radar.PriceEnergy = 200;
        g.ENERGY = 300;
        shop.shopsounds = "shopsounds";
        Visit();
        while (Selected != "upg_radar") Press(KeyCode.S);
        Ready();
        Press(KeyCode.Space);
        Ready();
        Assert.True(g.upg_radar.purchased);
        Leave();
        Assert.Contains("shopsounds", DarkTonic.MasterAudio.MasterAudio.StoppedSounds);
    }

    [Fact]
    public void Shop_TheClueHintsABulbAPurchaseAndTheGoldenSkinComesFirst()
    {
        LoadSouth();
        var g = PersistentScene.Global;
        var lb = g.LIGHTBULBS;
        g.ENERGY = 100;
        Visit();
        Press(KeyCode.Space);
        Ready();
        Assert.Equal(new[] { true }, lb.LightbulbsEast_track);
        Assert.Equal(PinData.State.On, lb.LightbulbsEast_pins[0].CurrentState);
        Assert.False(g.upg_clue.purchased);
        Press(KeyCode.Space);
        Ready();
        Press(KeyCode.Space);
        Ready();
        Assert.True(lb.LightbulbsWest_track[0]);
        Assert.True(g.upg_clue.purchased);
        Assert.Equal(70, g.ENERGY);
        Leave();

        // Every bulb on the statue: the golden skin is offered first and the clue no more; it shows after an electric mode.
        Press(KeyCode.LeftControl);
        Assert.True(Engine.RunUntil(() => !g.PLAYER.ElectrickMode, 5f));
        Engine.RunFor(3f);
        g.PLAYER.TEX_mouseNoPowers = new Texture2D { name = "golden" };
        DialogueLua.SetVariable("Golden", true);
        Visit();
        Assert.Equal("upg_golden", Selected);
        Assert.DoesNotContain(shop.ShopItemsListRoot.GetComponentsInChildren<UI_ShopItem>(), i => i.data == g.upg_clue);
        Press(KeyCode.Space);
        Assert.True(g.upg_golden.equipped);
        Assert.Equal("golden", g.PLAYER.MouseSkinnedMesh.material.GetTexture("_MainTexture")?.name);
        Assert.Contains("shopgolden", Galaxy.Api.GalaxyInstance.Stats().Achievements);
    }

    [Fact]
    public void Statue_HiddenBeforeItsRevealKeepsThePlacedBulbsAndLightsTheNewOnes()
    {
        LoadSouth(story: 3, onStatue: 1);
        Assert.False(statue.gameObject.activeSelf);
        Assert.Equal(PinData.State.Off, statue.pin.PinData.CurrentState);
        statue.Reveal();
        Assert.True(statue.lightbulbs[0].VFX_On.gameObject.activeSelf);
        Assert.False(statue.lightbulbs[1].VFX_On.gameObject.activeSelf);

        // At the statue the found bulbs are placed one by one, then the dialogue waiting on them goes on.
        var seq = DialogueManager.PlaySequence("SendMessage(PlaceLightbulbsOnStatue); None()@Message(StatueSeqDone)", statue.transform, statue.transform);
        Assert.Equal(2, DialogueLua.GetVariable("LightbulbsOnStatue").asInt);
        Engine.RunFor(1f);
        Assert.True(statue.lightbulbs[1].VFX_On.gameObject.activeSelf);
        Assert.False(statue.lightbulbs[2].VFX_On.gameObject.activeSelf);
        Assert.True(seq.isPlaying);
        Engine.RunFor(2.5f);
        Assert.False(seq.isPlaying);
    }
}
