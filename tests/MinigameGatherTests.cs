/*
 * Tests the fetch-and-gather minigames: a spirit asking for ingredients, letters found around the
 * town, and trash bins whose thrown-out trash is shocked back in. The builders Fishing,
 * Gatherable, Gather and TrashBins register texts and dialogue entries, build the scene in code,
 * and for fishing and bins also start the game before handing it to the test. Request waits until
 * a fishing request is fully on screen, and the tests chain it with shocks to check counting and
 * failures. Wins, timeouts, overshoots, restarts that must count each find once, and cancels
 * through an exit zone or to the title are all covered, including the town music state afterwards.
 */
using System.Linq;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;
using static SceneData;

// The games of fetching and gathering: ingredients asked for by the spirit, objects found around the town.
public class MinigameGatherTests : MinigameTest
{
    /// <summary>
    /// Builds and starts a fishing game of three questions over three ingredient targets, with an
    /// optional exit zone.
    /// </summary>
    Minigame_Fishing Fishing(CollisionEventsListener exit = null)
    {
        // The ask text pulls the count and the item name from the FishCount and FishItem dialogue
        // variables.
        foreach (var (k, v) in new[] { ("ing.fish", "fish"), ("ing.kelp", "kelp"), ("ing.shell", "shell"), ("fish.ask", "Bring me [var=FishCount] [var=FishItem]!"), ("fish.fail", "Not that!") })
            Say(Texts, k, v);
        Say(Objective.objectiveTable, "fish", "Feed Kicook");
        // After each part the spirit talks: the game goes on, or is won with the third part.
        Entry("Spirit", 20, "if Variable['FishParts'] >= 3 then WinMinigame() else ResumeMinigame() end");
        // Three ingredient targets in a row at x = -0.5, 0 and 0.5 on z = 1.
        var ingredients = new[] { -0.5f, 0, 0.5f }.Select(x => Target<EletrickTarget>("Ingredient", new Vector3(x, 0, 1))).ToArray();
        var game = Spirit<Minigame_Fishing>(new Vector3(0, 0, -1), g =>
        {
            g.EletrickTargetIngredients = ingredients;
            g.ingredientVariableNamesKeys = new[] { "ing.fish", "ing.kelp", "ing.shell" };
            // Every question has min and max ingredients of 1 and one request, so each request
            // asks for exactly one item ("Bring me 1 …").
            g.questions = Enumerable.Range(0, 3).Select(_ => new FishingQuestion { minIngredients = 1, maxIngredients = 1, requestCounts = 1 }).ToArray();
            g.fishingAlertsKeys = new[] { "fish.ask" }; g.failAlertKey = "fish.fail";
            g.PartsFoundVariable = "FishParts"; g.ingredientCountVariable = "FishCount"; g.requestedIngredientVariable = "FishItem";
            g.RequestCompleteDialogueEntry = 20; g.ThrowPrefab = Prefab("Thrown"); g.endPosTr = Point(new Vector3(0, 0, -1));
            g.showObjective = true; g.hideProgress = false; g.KeyTitle = g.KeyObjective = "fish";
            g.MinigamesColliders = exit != null ? new[] { exit } : new CollisionEventsListener[0];
        });
        Engine.Step();
        // The ingredients stay hidden until the game is started by talking.
        Assert.All(ingredients, i => Assert.False(i.gameObject.activeSelf));
        Talk(game);
        return game;
    }

    /// <summary>
    /// Waits until a request is fully shown: the game accepts ingredients, the bubble is opaque and
    /// the text is an ask. It returns that text.
    /// </summary>
    string Request(Minigame_Fishing game)
    {
        Engine.RunFor(0.3f);
        Assert.True(Engine.RunUntil(() => game.canReceiveIngredients && game.RequestTextBubbleGroup.alpha > 0.99f && game.TMP_RequestText.text.StartsWith("Bring"), 10));
        return game.TMP_RequestText.text;
    }

    /// <summary>
    /// Fishing run: a wrong ingredient fails one request, then three right ones win.
    /// </summary>
    [Fact]
    public void J33_Fishing_BringTheIngredientsAsked()
    {
        var game = Fishing();
        Assert.Equal("0/3", Progress(Objective));
        var asked = Request(game);
        Assert.Equal($"Bring me 1 {DialogueLua.GetVariable("FishItem").asString}!", asked);
        // With three targets there is always one that is not the requested ingredient.
        ShockAt(game.EletrickTargetIngredients.First(i => i != game._requestedIngredient));
        Assert.Equal("Not that!", game.TMP_RequestText.text);
        for (int part = 1; part <= 3; part++)
        {
            Request(game);
            ShockAt(game._requestedIngredient);
            // Each right ingredient raises foundParts by one within 3 s and updates the objective
            // to part/3.
            Assert.True(Engine.RunUntil(() => game.foundParts == part, 3));
            Assert.Equal(part + "/3", Progress(Objective));
        }
        Engine.Step();
        Assert.Equal(SpiritFragment.SpiritState.Completed, game._SpiritFragment._spiritState);
        Assert.Equal(3, DialogueLua.GetVariable("FishParts").asInt);
        // After the win the ingredients are hidden again and the shock radius is back at 0.15.
        Assert.All(game.EletrickTargetIngredients, i => Assert.False(i.gameObject.activeSelf));
        Assert.Equal(0.15f, Player.ShockMeleeRadius);
    }

    // Once a request is done, shocking its ingredient again counts for nothing until the next one is asked.
    [Fact]
    public void Fishing_NothingCountsBetweenRequests()
    {
        var game = Fishing();
        Request(game);
        var done = game._requestedIngredient;
        ShockAt(done);
        Assert.True(Engine.RunUntil(() => game.foundParts == 1, 3));
        // The same ingredient shocked again before the next request leaves the count at 1.
        ShockAt(done);
        Engine.RunFor(2f);
        Assert.Equal(1, game.foundParts);
        Request(game);
    }

    // A request left unanswered for 20 s fails (after a restart, 20 s from the new request), and so does one
    // shock more than asked.
    [Fact]
    public void Fishing_TimeoutAndOvershoot_FailTheRequest()
    {
        var game = Fishing();
        Request(game);
        // Twelve seconds of the first request's 20 pass before the restart.
        Engine.RunFor(12f);
        game.RestartMinigameRequest();
        Assert.True(Engine.RunUntil(() => game.RequestTextBubbleGroup.alpha < 0.5f, 2)); // the new request
        Request(game);
        // No failure within 19 s of the new request, then one 1.1 s later (about 20.1 s). Had the
        // first request's 12 s carried over, it would have failed after 8.
        Assert.False(Engine.RunUntil(() => game.TMP_RequestText.text == "Not that!", 19f));
        Engine.RunFor(1.1f);
        Assert.Equal("Not that!", game.TMP_RequestText.text);
        Request(game);
        ShockAt(game._requestedIngredient);
        Engine.RunFor(0.2f);
        // A second shock 0.2 s after the first is one more than the single item asked for. It
        // fails the request and, as the last assert shows, leaves foundParts at 0.
        ShockAt(game._requestedIngredient);
        Assert.Equal("Not that!", game.TMP_RequestText.text);
        Engine.RunFor(2f);
        Assert.Equal(0, game.foundParts);
    }

    // Leaving the game through the exit zone takes the ingredients away and brings the town's music back.
    [Fact]
    public void Fishing_Cancelled_IngredientsGoAndTheTownMusicComesBack()
    {
        // The town's zone music playlist controller, found by name under the music object.
        var zone = G.MUSIC.GetComponentsInChildren<DarkTonic.MasterAudio.PlaylistController>().First(c => c.name == "_ZoneMusicPlaylistController");
        var exit = Zone(new Vector3(0, 0, -4));
        var game = Fishing(exit);
        Request(game);
        WalkTo(exit.transform.position, 2.5f);
        Assert.Null(G.currentMinigame);
        Assert.All(game.EletrickTargetIngredients, i => Assert.False(i.gameObject.activeSelf));
        // After the cancel the zone playlist is playing again at full volume 1.
        Assert.Equal((false, 1f), (zone.IsPaused, zone.PlaylistVolume));
    }

    // Leaving for the title during the game cancels it and leaves the town's music paused.
    [Fact]
    public void Fishing_ExitToTitleKeepsTheTownMusicPaused()
    {
        var zone = G.MUSIC.GetComponentsInChildren<DarkTonic.MasterAudio.PlaylistController>().First(c => c.name == "_ZoneMusicPlaylistController");
        var game = Fishing();
        Request(game);
        SettingsScreen.TopLevelPage(G.SETTINGS);
        DialogueLua.SetVariable("StoryFlag", G.CurrentStoryFlag = 5); // past the South intro, whose story flow this town does not hold
        Press(KeyCode.Escape); // the pause menu's settings page
        Press(KeyCode.E);
        Press(KeyCode.E);
        // Exiting to the title is confirmed through the settings screen; the game is then gone and
        // the zone music stays paused.
        G.SETTINGS.OnExitToTitle();
        SettingsScreen.Answer(true);
        Engine.RunFor(2f);
        Assert.Null(G.currentMinigame);
        Assert.True(zone.IsPaused);
    }

    // Something to find: the player uses it, a camera shows it, it counts as found.
    GatherElement Gatherable(string name, Vector3 pos, string variable, bool instant = false)
    {
        // Builds a usable find with a small sphere collider. The player stands 0.3 in front of it,
        // and there are two trash ground points at x = ±0.6 and points inside, on top of and in
        // front of it.
        GatherElement e = null;
        Engine.Build(() =>
        {
            var go = new GameObject(name);
            go.transform.position = pos;
            go.AddComponent<SphereCollider>().radius = 0.1f;
            go.AddComponent<Usable>();
            e = go.AddComponent<GatherElement>();
            // instant sets skipDelay; CameraDuration of 1 is why the tests wait 1.1 s for the find
            // camera to close.
            e.variableName = variable; e.skipDelay = instant; e.CameraDuration = 1;
            e.PlayerTargetTransform = Point(pos - new Vector3(0, 0, 0.3f)); e.KibblinDetachTransform = Point(pos + new Vector3(0.2f, 0, 0));
            e.TrashGroundPos = new[] { Point(pos + new Vector3(-0.6f, 0, 0.5f)), Point(pos + new Vector3(0.6f, 0, 0.5f)) };
            e.posTrashinside = Point(pos); e.posTrashTop = Point(pos + Vector3.up * 0.3f); e.posTrashExit = Point(pos - new Vector3(0, 0, 0.5f));
            Fill(e);
        });
        return e;
    }

    /// <summary>
    /// Builds the gather game over two letters, A instant and B not. Entry 30 wins once GatherCount
    /// reaches 2.
    /// </summary>
    Minigame_Gather Gather(out GatherElement a, out GatherElement b, CollisionEventsListener exit = null)
    {
        Say(Objective.objectiveTable, "gather", "Find the letters");
        Entry("Spirit", 30, "if Variable['GatherCount'] >= 2 then WinMinigame() end");
        // Assigns the letters to both the out parameters and the locals ea and eb. C# forbids
        // using out parameters inside the lambda below, so the lambda reads the locals.
        var (ea, eb) = (a, b) = (Gatherable("Letter A", new Vector3(-1, 0, 2), "Gathered.A", true), Gatherable("Letter B", new Vector3(1, 0, 2), "Gathered.B"));
        var game = Spirit<Minigame_Gather>(new Vector3(0.5f, 0, 0), g =>
        {
            g.ElementsToGather = new[] { new GatherObjectLogic { GatherObject = ea, DialogueEntry = 30 }, new GatherObjectLogic { GatherObject = eb, DialogueEntry = 30 } };
            // RestoreElementStates is what hides the letters again when the game is left, as the
            // J34 test checks.
            g.GatherCountVariable = "GatherCount"; g.RestoreElementStates = true; g.SpiritFollowPlayer = true;
            g.MinigamesColliders = exit != null ? new[] { exit } : new CollisionEventsListener[0];
            g.showObjective = true; g.hideProgress = false; g.KeyTitle = g.KeyObjective = "gather";
        });
        Engine.Step();
        return game;
    }

    /// <summary>
    /// Gather run: the letters show only while the game runs, then finding both with the spirit
    /// wins.
    /// </summary>
    [Fact]
    public void J34_Gather_FindTheLettersWithTheSpirit()
    {
        var exit = Zone(new Vector3(0, 0, -3));
        var game = Gather(out var a, out var b, exit);
        Assert.False(a.gameObject.activeSelf);
        Talk(game);
        Assert.True(a.gameObject.activeSelf && b.gameObject.activeSelf);
        WalkTo(exit.transform.position);
        Assert.False(a.gameObject.activeSelf);
        WalkTo(Vector3.zero, 1.2f);

        Talk(game);
        Engine.RunFor(1.2f);
        Assert.True(game.isFollowingPlayer);
        Use(a.GetComponent<Usable>());
        Assert.Equal("1/2", Progress(Objective));
        Assert.Equal((1, true), (DialogueLua.GetVariable("GatherCount").asInt, DialogueLua.GetVariable("Gathered.A").asBool));
        Assert.False(a.gameObject.activeSelf);
        // A find saves the game to the current slot.
        Assert.True(SaveSystem.HasSavedGameInSlot(G.currentSaveSlot));
        // After the first find the player can no longer cancel the game.
        Assert.False(game.PlayerCanCancel);

        Use(b.GetComponent<Usable>());
        // Using letter B moves the player to its stand point and opens its camera for about one
        // second.
        Assert.Equal(b.PlayerTargetTransform.position, Player.transform.position);
        Assert.True(b.CameraObject.activeSelf);
        Engine.RunFor(1.1f);
        Assert.False(b.CameraObject.activeSelf);
        Assert.Equal(SpiritFragment.SpiritState.Completed, game._SpiritFragment._spiritState);
        Assert.True(a.hasBeenFound && b.hasBeenFound);
        // The win also hides the objective panel.
        Assert.False(Objective.gameObject.activeSelf);
    }

    // Restarting from the spirit's dialogue starts the search again; a letter still counts once.
    [Fact]
    public void Gather_RestartedGame_CountsEachFindOnce()
    {
        var game = Gather(out var a, out _);
        Talk(game);
        game.RestartMinigameRequest();
        Engine.RunFor(1.2f);
        Use(a.GetComponent<Usable>());
        // After a restart, one letter gives a count of 1, not 2, so the game stays Started because
        // two are needed.
        Assert.Equal(1, game.foundObjects);
        Assert.Equal(SpiritFragment.SpiritState.Started, game._SpiritFragment._spiritState);
    }

    /// <summary>
    /// Builds and starts a one-bin game with a warning zone at z = -2 that keeps trash from being
    /// carried away. It waits 1.2 s before returning.
    /// </summary>
    Minigame_GatherTrashBins TrashBins(out GatherElement bin, out CollisionEventsListener warning)
    {
        Say(Objective.objectiveTable, "bins", "Clean the bins");
        // The bin's dialogue: the spirit jumps in and throws the trash out, then the player shocks it back in.
        Entry("Spirit", 40, "DetachFromPlayer()", "SendMessage(SpawnTrash); None()@Message(KigleanSeq)", "", 41);
        Entry("Spirit", 41, "", "SendMessage(StartCleanGameplay)");
        Entry("Spirit", 42, "", "SendMessage(ExitTrash); None()@Message(KigleanSeq)", "", 43);
        Entry("Spirit", 43, "if Variable['BinCount'] >= 1 then WinMinigame() end");
        Entry("Spirit", 35, "", "Delay(0.5)", "", 36).DialogueText = "Come back!";
        Entry("Spirit", 36, "", "SendMessage(TrashExitWarningEnd)");
        var b = bin = Gatherable("Bin", new Vector3(0, 0, 2), "Bin.A");
        var w = warning = Zone(new Vector3(0, 0, -2));
        // One trash prefab; the bin's two trash ground points give two pieces.
        var trash = Prefab("Trash", true);
        var game = Spirit<Minigame_GatherTrashBins>(new Vector3(0.5f, 0, 0), g =>
        {
            g.ElementsToGather = new[] { b }; g.ElementsToFind = 1; g.GatherCountVariable = "BinCount";
            g.gatherElementsEntries = new[] { 40 }; g.TrashCleanedDialogueEntry = 42; g.TrashExitWarningDialogueEntry = 35;
            g.TrashExitColliders = new[] { w }; g.trashPrefabs = new[] { trash }; g.SpiritFollowPlayer = true;
            g.showObjective = true; g.hideProgress = false; g.KeyTitle = g.KeyObjective = "bins";
        });
        Engine.Step();
        Talk(game);
        Engine.RunFor(1.2f);
        return game;
    }

    /// <summary>
    /// Bin run: use the bin, keep out of the warning zone, shock both pieces of trash back in, and
    /// win.
    /// </summary>
    [Fact]
    public void J35_GatherTrashBins_ShockTheTrashBackIn()
    {
        var game = TrashBins(out var bin, out var warning);
        Assert.Equal("0/1", Progress(Objective));
        Use(bin.GetComponent<Usable>());
        Engine.RunFor(1.1f);
        // Using the bin already counts it in BinCount and turns the warning zone on.
        Assert.Equal(1, DialogueLua.GetVariable("BinCount").asInt);
        Assert.True(warning.gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => !DialogueManager.isConversationActive, 10));
        var trash = Object.FindObjectsOfType<EletrickTarget>().Where(t => t.name == "Trash(Clone)").ToArray();
        Assert.Equal(2, trash.Length);

        WalkTo(warning.transform.position);
        // The player is held 0.2 short of the warning zone at z = -2, checked to three decimals.
        Assert.Equal(-1.8f, Player.transform.position.z, 3);
        // Entering the zone raises the trash camera to priority 999 for the warning, then drops it
        // to 0. The spirit is then back at the bin's inside point.
        Assert.Equal(999, bin.CM_TrashCam.Priority);
        Engine.RunFor(1.5f);
        Assert.Equal(0, bin.CM_TrashCam.Priority);
        Assert.Equal(bin.posTrashinside.position, game.transform.position);

        ShockAt(trash[0]);
        // The bin's own variable turns true only once both pieces of trash are back.
        Assert.False(DialogueLua.GetVariable("Bin.A").asBool);
        ShockAt(trash[1]);
        Assert.True(DialogueLua.GetVariable("Bin.A").asBool);
        Assert.Equal("1/1", Progress(Objective));
        Assert.True(SaveSystem.HasSavedGameInSlot(G.currentSaveSlot));
        Assert.False(warning.gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => game._SpiritFragment._spiritState == SpiritFragment.SpiritState.Completed, 5));
        Engine.RunFor(2.5f);
        // Unity's overloaded null check reports all the destroyed trash as null 2.5 s after the
        // win.
        Assert.All(trash, t => Assert.True(t == null));
    }

    [Fact]
    public void GatherTrashBins_RestartedGame_CountsTheBinOnce()
    {
        var game = TrashBins(out var bin, out _);
        game.RestartMinigameRequest();
        Engine.RunFor(1.2f);
        Use(bin.GetComponent<Usable>());
        Engine.RunFor(1.1f);
        // The bin used after a restart still counts once: BinCount is 1.
        Assert.Equal(1, DialogueLua.GetVariable("BinCount").asInt);
    }
}
