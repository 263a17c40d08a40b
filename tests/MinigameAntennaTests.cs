/*
 * Tests the three west-antenna minigames by building small scenes in code, driving a simulated
 * player through them and asserting on game state. Each test registers the dialogue entries and
 * texts the game reads, builds the spirit with its fields set in a configuration callback, steps
 * the engine once and talks to the spirit to start it. Ring, Construction and Materials build the
 * scenes the tests share, while Offered and Dig wrap waiting for a spawned object and holding the
 * dig key. Both winning runs and leaving through an exit zone are checked, and leaving must undo
 * what the game changed: the shock radius, the hat, the dirt and any spawned objects.
 */
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;
using static SceneData;

// The west antenna's games: its rings to align, its parts to build, its materials to dig up.
public class MinigameAntennaTests : MinigameTest
{
    /// <summary>
    /// Builds one tower ring at height y on the z = 3 line, starting in state start, with its
    /// fields set before Fill runs.
    /// </summary>
    WestAntennaRotatingLevel Ring(string name, int start, float y)
    {
        // The ring is captured from inside the Engine.Build callback. That callback must have run
        // by the time Build returns, or the caller would get null.
        WestAntennaRotatingLevel r = null;
        Engine.Build(() =>
        {
            r = new GameObject(name).AddComponent<WestAntennaRotatingLevel>();
            r.transform.position = new Vector3(0, y, 3);
            r.startState = start;
            Fill(r);
        });
        return r;
    }

    /// <summary>
    /// Full calibration run: start, leave and come back, align the rings with the two switches,
    /// leave once aligned, realign, and only then win by shocking the top.
    /// </summary>
    [Fact]
    public void J41_AntennaCalibration_AlignTheRingsThenShockTheTop()
    {
        var gog = GalaxyManager.Instance;
        // Entry 70 is the game's calibrated entry and opens the passage with a delay from its
        // sequence. Entry 71 is the top-shocked entry and wins the game.
        Entry("Spirit", 70, "", "SendMessage(OpenPassageDelayed)");
        Entry("Spirit", 71, "WinMinigame()");
        // Starting states 1, 0 and 3. Three right turns of the top and one of the bottom bring all
        // three to 0, since four right turns return a ring to where it began (1 + 3 → 0, 3 + 1 →
        // 0).
        var (top, middle, bottom) = (Ring("Top", 1, 2), Ring("Middle", 0, 1), Ring("Bottom", 3, 0));
        // Links the rings top to middle to bottom and marks the two ends, so the game can walk the
        // tower from either end.
        top.isTopLevel = true; top.levelBelow = middle; middle.levelBelow = bottom; bottom.isBottomLevel = true;
        var switches = new GameObject("Switches");
        // The switch group starts hidden; the game shows it on start and hides it on leaving, as
        // the asserts check.
        switches.SetActive(false);
        var turnTop = Target<EletrickTarget>("Turn top", new Vector3(-1, 0, 1), switches);
        var turnBottom = Target<EletrickTarget>("Turn bottom", new Vector3(1, 0, 1), switches);
        // Each switch turns its ring right once per shock; the middle ring has no switch and is
        // already in state 0.
        turnTop.OnShocked.AddListener(top.TurnRight);
        turnBottom.OnShocked.AddListener(bottom.TurnRight);
        var exit = Zone(new Vector3(0, 0, -3));
        var game = Spirit<MInigame_AntennaCalibration>(new Vector3(0, 0, -1), g =>
        {
            g.top = top; g.middle = middle; g.bottom = bottom; g.control_switches = switches;
            g.topTarget = Target<EletrickProjectileSwitch>("Antenna top", new Vector3(0, 0, 2));
            // The passage starts inactive and is expected to be active only after the tower is
            // calibrated.
            g.passageBottom = new[] { new GameObject("Passage") };
            g.passageBottom[0].SetActive(false);
            g.entry_antennaCalibrated = 70; g.entry_topShocked = 71; g.MinigamesColliders = new[] { exit };
        });
        Engine.Step();
        Talk(game);
        Assert.True(switches.activeSelf);
        // While the game runs the player's melee shock radius is 0.075; outside it, it is 0.15.
        Assert.Equal(0.075f, Player.ShockMeleeRadius);
        WalkTo(exit.transform.position);
        Assert.False(switches.activeSelf);
        Assert.Equal(0.15f, Player.ShockMeleeRadius);
        WalkTo(Vector3.zero, 1.1f);

        Talk(game);
        // Shocking the top before the rings are aligned does not win; it only raises the antenna
        // fog.
        ShockAt(game.topTarget);
        Assert.True(game.FogAntenna.activeSelf);
        // Each shock is followed by 1.1 s so the turn it starts has finished before the next
        // switch is shocked.
        foreach (var s in new[] { turnTop, turnTop, turnTop, turnBottom }) { ShockAt(s); Engine.RunFor(1.1f); }
        Assert.Equal((0, 0, 0), (top.currentState, middle.currentState, bottom.currentState));
        // Once aligned, the top ring is locked and no longer turns.
        Assert.False(top.canRotate);
        WalkTo(exit.transform.position); // leaves once aligned: the top no longer counts, the rings turn again
        ShockAt(game.topTarget);
        // A top shock after leaving the game gives no achievement.
        Assert.False(gog.StatsAndAchievements.GetAchievement("gadx"));
        Press(KeyCode.W); // back to the keyboard after the mouse's shocks
        WalkTo(Vector3.zero, 1.1f);
        Talk(game);
        // After coming back the top turns again: one shock moves it from 0 to 1.
        ShockAt(turnTop);
        Assert.Equal(1, top.currentState);
        // Three more turns take the top from 1 back to 0, aligning the tower a second time.
        foreach (var s in new[] { turnTop, turnTop, turnTop }) { ShockAt(s); Engine.RunFor(1.1f); }
        // Waits 4 s for the delayed passage opening from entry 70's sequence; calibration alone
        // still gives no achievement.
        Engine.RunFor(4f);
        Assert.True(game.passageBottom[0].activeSelf);
        Assert.True(game.antenna_treillis.activeSelf);
        Assert.False(gog.StatsAndAchievements.GetAchievement("gadx"));

        // Only the top shock after calibration wins: achievement, fog gone, spirit completed,
        // radius restored and exactly one win log.
        ShockAt(game.topTarget);
        Assert.True(gog.StatsAndAchievements.GetAchievement("gadx"));
        Assert.False(game.FogAntenna.activeSelf);
        Assert.Equal(SpiritFragment.SpiritState.Completed, game._SpiritFragment._spiritState);
        Assert.Equal(0.15f, Player.ShockMeleeRadius);
        Engine.RunFor(1f);
        Assert.Single(Engine.Logs, l => l.Contains("Mini Game WON"));
    }

    // A ring pressed again while its turn aligns the tower: the tower is solved aligned, and the press turns nothing.
    [Fact]
    public void AntennaCalibration_APressWhileTheAligningTurnRunsTurnsNothing()
    {
        Entry("Spirit", 70, "");
        // Top at 3 and the others at 0: a single right turn of the top (3 + 1 → 0) aligns the
        // tower.
        var (top, middle, bottom) = (Ring("Top", 3, 2), Ring("Middle", 0, 1), Ring("Bottom", 0, 0));
        top.isTopLevel = true; top.levelBelow = middle; middle.levelBelow = bottom; bottom.isBottomLevel = true;
        var game = Spirit<MInigame_AntennaCalibration>(new Vector3(0, 0, -1), g =>
        {
            g.top = top; g.middle = middle; g.bottom = bottom;
            g.topTarget = Target<EletrickProjectileSwitch>("Antenna top", new Vector3(0, 0, 2));
            g.entry_antennaCalibrated = 70;
        });
        Engine.Step();
        Talk(game);
        Engine.RunFor(0.5f);
        top.TurnRight();
        Engine.RunFor(0.3f);
        // This second press lands 0.3 s into the aligning turn. Had it counted, the top would end
        // on 1 instead of 0.
        top.TurnRight();
        Engine.RunFor(1.5f);
        Assert.Equal((0, false), (top.currentState, top.canRotate));
        // The solved state shows through the last part's collision group being switched on.
        Assert.True(game.control_collisions_lastPart.activeSelf);
    }

    /// <summary>
    /// Builds the construction game: four parts asked for in order 0 to 3, one junk prefab, and a
    /// second plain spirit used as the game's Kiplanque. With no exit given, the exit collider list
    /// is empty rather than null.
    /// </summary>
    Minigame_AntennaConstruction Construction(CollisionEventsListener exit = null)
    {
        // Request text i is "Find part i" and its success text is "Part i!". The J42 test waits on
        // these exact strings to follow the requests.
        for (int i = 0; i < 4; i++) { Say(Texts, "antennaconstruct." + i, "Find part " + i); Say(Texts, "antennaconstruct.good." + i, "Part " + i + "!"); }
        Say(Texts, "antennaconstruct.bad", "That's junk");
        Entry("Spirit", 80, "WinMinigame()");
        Say(Objective.objectiveTable, "build", "Build the antenna");
        // Kiplanque is the SpiritFragment of a separate plain Minigame spirit standing at x = 2.
        var kiplanque = Spirit<Minigame>(new Vector3(2, 0, 0)).GetComponent<SpiritFragment>();
        // Parts are named Part0 to Part3, so spawned copies are found as "Part0(Clone)" and so on,
        // following Unity's clone naming.
        var parts = Enumerable.Range(0, 4).Select(i => Prefab("Part" + i, true)).ToArray();
        var junk = Prefab("Junk", true);
        return Spirit<Minigame_AntennaConstruction>(new Vector3(0, 0, -1), g =>
        {
            g.RequestMaterialsList = parts; g.JunkPrefabs = new[] { junk }; g.Kiplanque = kiplanque;
            g.Kitrouve = Actor(g, "Kitrouve", new Vector3(1, 0, 0)); g.Kicache = Actor(g, "Kicache", new Vector3(-1, 0, 0));
            g.objPos_kiplanque = Point(new Vector3(-0.6f, 0, 1.5f)); g.objPos_kitrouve = Point(new Vector3(0, 0, 1.5f)); g.objPos_kicache = Point(new Vector3(0.6f, 0, 1.5f));
            g.TablePos = Point(new Vector3(0, 0, -2)); g.VFX_objDisappear = Prefab("Poof"); g.RequestCompleteDialogueEntry = 80;
            g.MinigamesColliders = exit != null ? new[] { exit } : new CollisionEventsListener[0];
            g.showObjective = true; g.hideProgress = false; g.KeyTitle = g.KeyObjective = "build";
        });
    }

    /// <summary>
    /// Runs the engine until an object of that name exists, giving up after 10 and returning null.
    /// A caller's .transform then fails the test.
    /// </summary>
    static GameObject Offered(string name) => Engine.RunUntil(() => GameObject.Find(name) != null, 10) ? GameObject.Find(name) : null;

    /// <summary>
    /// Construction run: one junk shock is refused, then each part is shocked as it is asked for,
    /// in order, until the game completes.
    /// </summary>
    [Fact]
    public void J42_AntennaConstruction_ShockThePartAskedFor()
    {
        var game = Construction();
        Engine.Step();
        Talk(game);
        Assert.Equal("0/4", Progress(Objective));
        // The construction game sets the melee shock radius to 0.1 while it runs.
        Assert.Equal(0.1f, Player.ShockMeleeRadius);
        Engine.RunFor(0.6f);
        Assert.Equal("Find part 0", game.TMP_RequestText.text);
        // Junk offered among the parts is answered with the junk text and does not advance the
        // request.
        ShockAt(Offered("Junk(Clone)").transform);
        Assert.True(Engine.RunUntil(() => game.TMP_RequestText.text == "That's junk", 5));
        for (int step = 0; step < 4; step++)
        {
            // Each step waits for its own request text before shocking the matching part, then for
            // its success text.
            Assert.True(Engine.RunUntil(() => game.TMP_RequestText.text == $"Find part {step}", 5));
            ShockAt(Offered($"Part{step}(Clone)").transform);
            Assert.True(Engine.RunUntil(() => game.TMP_RequestText.text == $"Part {step}!", 5));
        }
        Assert.True(Engine.RunUntil(() => game._SpiritFragment._spiritState == SpiritFragment.SpiritState.Completed, 5));
        Assert.Equal(0.15f, Player.ShockMeleeRadius);
        // After the win, both Kitrouve and the spirit can be used again.
        Assert.True(game.Kitrouve._usable.enabled && game._SpiritFragment.usable.enabled);
        Engine.RunFor(1f);
        // Leftover junk copies are gone one second after the win.
        Assert.Null(GameObject.Find("Junk(Clone)"));
    }

    // Leaving while the parts are being looked for stops the search: nothing more is asked or offered.
    [Fact]
    public void AntennaConstruction_CancelWhileSearching_StopsTheRequests()
    {
        // The exit zone at z = -3 is the game's only cancel collider.
        var exit = Zone(new Vector3(0, 0, -3));
        var game = Construction(exit);
        Engine.Step();
        Talk(game);
        WalkTo(exit.transform.position, 0.2f);
        // Reaching the exit ends the game at once: no current minigame.
        Assert.Null(G.currentMinigame);
        // Six seconds later no part has been spawned and the request bubble stays hidden, so no
        // request outlived the cancel.
        Engine.RunFor(6f);
        Assert.Null(GameObject.Find("Part0(Clone)"));
        Assert.False(game.RequestTextBubble.activeSelf);
        Assert.Equal(0.15f, Player.ShockMeleeRadius);
    }

    // The dig site: ground the spirit can dig, one buried box of two scraps, the hat that lights near it.
    Minigame_AntennaMaterials Materials(out GatherElement box, CollisionEventsListener exit = null)
    {
        // Layer 10 is named DigGround. The ground box is 0.1 high and centred at y = -0.05, so its
        // top sits at y = 0 under the player.
        const int ground = 10;
        Engine.SetLayerName(ground, "DigGround");
        Engine.Build(() =>
        {
            var g = new GameObject("Ground") { layer = ground };
            g.transform.position = new Vector3(0, -0.05f, 0);
            g.AddComponent<BoxCollider>().size = new Vector3(10, 0.1f, 10);
        });
        // Three success texts and two fail texts are registered under their numbered keys.
        foreach (var i in new[] { 1, 2, 3 }) Say(Texts, "alert.kiglean.success." + i, "Found something!");
        foreach (var i in new[] { 1, 2 }) Say(Texts, "alert.kiglean.fail." + i, "Nothing here");
        Say(Objective.objectiveTable, "mat", "Dig up materials");
        Say(G.UIMANAGER.gameView.textTable_Usable, "dig", "Dig");
        // Entry 4 starts the game and, from its sequence, sends PutOnHat.
        Entry("Spirit", 4, "StartMinigame()", "SendMessage(PutOnHat)");
        Entry("Spirit", 90, "WinMinigame()");
        GatherElement b = null;
        Engine.Build(() =>
        {
            var go = new GameObject("Buried box");
            go.transform.position = new Vector3(0, 0, 2);
            b = go.AddComponent<GatherElement>();
            // The box at z = 2 has two trash ground points at x = ±0.5, which is where the two
            // scraps of J43 come from.
            b.TrashGroundPos = new[] { Point(new Vector3(-0.5f, 0, 2)), Point(new Vector3(0.5f, 0, 2)) };
            b.posTrashinside = b.trashSpawner = Point(new Vector3(0, 0, 2));
            Fill(b);
        });
        box = b;
        var hat = Prefab("Hat");
        // The hat prefab carries a MouseHatLight driven by its own Animator.
        hat.AddComponent<MouseHatLight>().animator = hat.AddComponent<Animator>();
        var dirt = Prefab("Dirt");
        var scrap = Prefab("Scrap", true);
        return Spirit<Minigame_AntennaMaterials>(new Vector3(0.5f, 0, 0), g =>
        {
            // Two finds win, matching the two scraps in the one box. The count is kept in the
            // dialogue variable "Materials".
            g.ElementsToGather = new[] { b }; g.ElementsToFind = 2; g.GatherCountVariable = "Materials";
            g.trashPrefabs = new[] { scrap }; g.dirtprefab = dirt; g.MouseHatPrefab = hat; g.RequestCompleteDialogueEntry = 90;
            // The layer masks are 1 << 10 = 1024 for the dig ground and 1 << 12 = 4096. A speed
            // multiplier of 0.8 shows up as Player.MinigameOverrideSpeed.
            g.digGroundLayeronly = 1 << ground; g.digGroundLayer = 1 << 12; g.SpiritFollowPlayer = true; g.PlayerSpeedMultiplier = 0.8f;
            g.MinigamesColliders = exit != null ? new[] { exit } : new CollisionEventsListener[0];
            g.showObjective = true; g.hideProgress = false; g.KeyTitle = g.KeyObjective = "mat";
        });
    }

    /// <summary>
    /// Walks to within 0.1 of the spot, checks digging is allowed and taps Space for 0.1 s so a dig
    /// starts. With finish it waits up to 8 for the dig to end; without it, it returns mid-dig.
    /// </summary>
    void Dig(Minigame_AntennaMaterials game, Vector3 at, bool finish = true)
    {
        WalkTo(at, 0.1f);
        Assert.True(game.digPossible);
        Engine.SetKey(KeyCode.Space, true);
        Engine.RunFor(0.1f);
        Engine.SetKey(KeyCode.Space, false);
        Assert.True(game.isDigging);
        if (finish) Assert.True(Engine.RunUntil(() => !game.isDigging, 8));
    }

    /// <summary>
    /// Materials run: a dig away from the box fails, a dig beside it uncovers two scraps, and
    /// shocking both wins.
    /// </summary>
    [Fact]
    public void J43_AntennaMaterials_DigAndShockTheScraps()
    {
        var game = Materials(out var box);
        Engine.Step();
        Talk(game);
        Assert.True(box.gameObject.activeSelf);
        Assert.Equal(0.8f, Player.MinigameOverrideSpeed);
        Assert.NotNull(Player.BONE_Head.GetComponentInChildren<MouseHatLight>());
        Engine.RunFor(2.2f);

        // z = -1 is 3 away from the box at z = 2, so this dig fails and leaves the first dirt
        // object.
        Dig(game, new Vector3(0, 0, -1));
        Assert.Equal("Nothing here", game.TMP_RequestText.text);
        Assert.NotNull(GameObject.Find("Dirt (0)"));
        Assert.True(box.gameObject.activeSelf);
        // z = 1.6 is 0.4 from the box, so this dig finds it: the box hides and its two scraps
        // appear.
        Dig(game, new Vector3(0, 0, 1.6f));
        Assert.False(box.gameObject.activeSelf);
        var scraps = Object.FindObjectsOfType<EletrickTarget>().Where(t => t.name == "Scrap(Clone)").ToArray();
        Assert.Equal(2, scraps.Length);
        Engine.RunFor(1.5f);

        ShockAt(scraps[0]);
        // Each scrap shocked counts one find, in both the objective progress and the "Materials"
        // variable.
        Assert.Equal("1/2", Progress(Objective));
        Assert.Equal(1, DialogueLua.GetVariable("Materials").asInt);
        ShockAt(scraps[1]);
        Assert.Equal(2, DialogueLua.GetVariable("Materials").asInt);
        Assert.Null(G.currentMinigame);
        Assert.Equal(SpiritFragment.SpiritState.Completed, game._SpiritFragment._spiritState);
        // Winning restores the player's speed override to 1.
        Assert.Equal(1f, Player.MinigameOverrideSpeed);
    }

    // Leaving the dig site, even in the middle of a dig, takes the hat off, the dug dirt back to its pool and the
    // dug-up scraps away, and leaves the spirit free to be talked to again.
    [Fact]
    public void AntennaMaterials_Cancel_TakesTheDirtAway()
    {
        var exit = Zone(new Vector3(0, 0, -3));
        var game = Materials(out _, exit);
        Engine.Step();
        Talk(game);
        Engine.RunFor(2.2f);
        // Two finished digs, one failed and one at the box, then a third left running when Dig
        // returns.
        Dig(game, new Vector3(0, 0, -1));
        Dig(game, new Vector3(0, 0, 1.6f));
        Dig(game, new Vector3(-1, 0, -1), false);
        Engine.RunFor(2f); // the controls are back, the dig goes on
        WalkTo(exit.transform.position, 0.2f);
        Assert.Null(G.currentMinigame);
        Assert.Null(Player.BONE_Head.GetComponentInChildren<MouseHatLight>());
        Assert.Null(GameObject.Find("Dirt (0)"));
        // Two dirt objects are back inactive in the pool for the dirt prefab.
        Assert.Equal(2, SimplePool.InactiveCount(game.dirtprefab));
        Assert.Null(GameObject.Find("Scrap(Clone)"));
        Engine.RunFor(5f);
        // Five seconds after leaving, the spirit no longer follows the player and can be used and
        // triggered again.
        Assert.False(game.isFollowingPlayer);
        Assert.True(game._SpiritFragment.usable.enabled && game._SpiritFragment.TriggerCollider.enabled);
    }
}
