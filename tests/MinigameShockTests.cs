/*
 * Plays the shock-driven minigames through the test engine: the antenna runner, the ball passing,
 * the pharmacy letters, the spline runner and hide-and-seek. Each builder creates the spirit's
 * minigame through a configure callback, registers any objective text it reads, and steps the
 * engine once; most builders then talk to the spirit to start the game. The tests advance time
 * with Engine.RunFor and RunUntil, shock, or walk the player. They then assert on the game's own
 * fields, the spirit fragment's state and the objective's progress text. The cancel tests pass an
 * exit zone into MinigamesColliders, walk into it, and expect G.currentMinigame to be null
 * afterwards.
 */
using System.Linq;
using Dreamteck.Splines;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;
using static SceneData;

// The games the player plays by shocking: a runner to boost, a ball to pass, letters to light.
public class MinigameShockTests : MinigameTest
{
    /// <summary>
    /// Builds the antenna game with its runner circling the origin at radius 1, starting at x = -2
    /// next to Kicoach. The player stands at x = 1.5 and talks to the spirit after one engine step.
    /// With no exit, MinigamesColliders gets an empty array rather than null.
    /// </summary>
    Minigame_AntennaPower AntennaPower(int hitsToWin, CollisionEventsListener exit = null)
    {
        // The objective text is registered under "ap" before the game is built, because KeyTitle
        // and KeyObjective below both read that key.
        Say(Objective.objectiveTable, "ap", "Power the antenna");
        var game = Spirit<Minigame_AntennaPower>(new Vector3(-2, 0, 0), g =>
        {
            g.Kicoach = Actor(g, "Kicoach", new Vector3(-2.2f, 0, 0));
            g.kisprint_initPos = Point(new Vector3(-2, 0, 0)); g.kicoach_initPos = Point(new Vector3(-2.2f, 0, 0));
            // With minSpeed equal to maxSpeed, the runner's speed has no range to vary over, so
            // the timeouts below hold on every run.
            g.centerPos = Point(Vector3.zero); g.circleRad = 1; g.minSpeed = g.maxSpeed = 1; g.hitsToWin = hitsToWin;
            g.showObjective = true; g.hideProgress = false; g.KeyTitle = g.KeyObjective = "ap";
            g.MinigamesColliders = exit != null ? new[] { exit } : new CollisionEventsListener[0];
        });
        Player.transform.position = new Vector3(1.5f, 0, 0);
        Engine.Step();
        Talk(game);
        return game;
    }

    /// <summary>
    /// Counts as the edge while the runner heads from the centre toward targetPos and is closer
    /// than about 0.22 units (the square root of 0.05); the tests shock in this window.
    /// </summary>
    static bool AtEdge(Minigame_AntennaPower game) => game.currentState == Minigame_AntennaPower.KisprintState.CenterToMouse
        && (game.transform.position - game.targetPos).sqrMagnitude < 0.05f;

    [Fact]
    public void J31_AntennaPower_ShockTheRunnerAtTheEdge()
    {
        int fails = 0;
        var game = AntennaPower(2);
        game.OnFailed.AddListener(() => fails++);

        // The first pass gets no shock, so it must fail exactly once and return toward Kicoach
        // with progress still at 0%.
        Assert.True(Engine.RunUntil(() => fails == 1, 10));
        Assert.True(Engine.RunUntil(() => game.currentState == Minigame_AntennaPower.KisprintState.CenterToKicoach, 10));
        Assert.Equal("0%", Progress(Objective));
        Assert.True(Engine.RunUntil(() => AtEdge(game), 15));
        Shock();
        Assert.True(Engine.RunUntil(() => game.currentState == Minigame_AntennaPower.KisprintState.CenterToKicoach, 10));
        // With hitsToWin at 2, one hit reads as 50%; the second hit must complete the spirit at
        // once, without waiting.
        Assert.Equal("50%", Progress(Objective));
        Assert.True(Engine.RunUntil(() => AtEdge(game), 15));
        Shock();
        Assert.Equal(SpiritFragment.SpiritState.Completed, game._SpiritFragment._spiritState);
        // Winning turns off the collisions object and makes Kicoach usable again; the fail count
        // stays at 1, so the winning runs added no failure.
        Assert.False(game.collisions.gameObject.activeSelf);
        Assert.True(game.Kicoach._usable.enabled);
        Assert.Equal(1, fails);
    }

    // Once the player has left the game, a shock scores nothing: the cancelled runner cannot win.
    [Fact]
    public void AntennaPower_Cancelled_AShockScoresNothing()
    {
        var exit = Zone(new Vector3(0, 0, -4));
        var game = AntennaPower(1, exit);
        Assert.True(Engine.RunUntil(() => AtEdge(game), 15));
        // Leaving through the exit zone clears the current minigame before the player walks away
        // and shocks.
        WalkTo(exit.transform.position);
        Assert.Null(G.currentMinigame);
        WalkTo(new Vector3(3, 0, 3), 1.2f);
        Shock();
        // A shock after cancelling must leave the spirit Idle and currentHits at 0, even though a
        // single hit would win this game.
        Assert.Equal((SpiritFragment.SpiritState.Idle, 0), (game._SpiritFragment._spiritState, game.currentHits));
    }

    // Left at its start, or just after a miss, the runner stays still: no steps, no run, no return leg.
    [Fact]
    public void AntennaPower_Cancelled_TheRunnerStaysStill()
    {
        var exit = Zone(new Vector3(0, 0, -4));
        var game = AntennaPower(1, exit);
        // Still: the run-steps sound object is off and layer 0 of the spirit's animator is in its
        // "Idle" state.
        bool Still() => !game.SFX_runSteps.activeSelf && game._SpiritFragment._kibblinAnimationController.animator.GetCurrentAnimatorStateInfo(0).IsName("Idle");
        // First case: leave at once after the game starts.
        WalkTo(exit.transform.position, 3f);
        Assert.True(Still());
        // Second case: talk again, wait for the miss that turns canRun off, then leave.
        Talk(game);
        Assert.True(Engine.RunUntil(() => !game.canRun, 10));
        WalkTo(exit.transform.position, 3f);
        Assert.Null(G.currentMinigame);
        Assert.True(Still());
    }

    [Fact]
    public void J32_Electriball_ShockWhenTheBallComes()
    {
        // The ball starts at the spirit's position, with one other player to pass to, a one-second
        // pass, a 0.2-second wait and a target of two catches.
        var game = Spirit<Minigame_Electriball>(new Vector3(1, 0, 1), g =>
        {
            g.OtherPlayers = new[] { Actor(g, "Kiball", new Vector3(0, 0, 2)) };
            g.SpiritGamePosition = Point(new Vector3(1, 0, 2)); g.Ball = Point(new Vector3(1, 0, 1), "Ball");
            g.BallFinalPosition = Point(new Vector3(0, 2, 0)); g.BallPassTime = 1; g.BallWaitTime = 0.2f; g.targetScore = 2;
        });
        Engine.Step();
        Talk(game);
        var alerts = new System.Collections.Generic.List<string>();
        Assert.True(Engine.RunUntil(() =>
        {
            // lastAlert keeps its value between frames, so only a change is recorded; this gives
            // the countdown in order, one entry per alert.
            if (DialogueManager.lastAlert != null && alerts.LastOrDefault() != DialogueManager.lastAlert) alerts.Add(DialogueManager.lastAlert);
            return DialogueManager.lastAlert == "START !";
        }, 5));
        Assert.Equal(new[] { "3", "2", "1", "START !" }, alerts);
        Assert.True(game.UI_Electriball.activeSelf);
        // Window waits for a shooting window to open and optionally shocks. It then waits until
        // the window closes, or until the target score is reached, since the winning catch may end
        // the game first.
        void Window(bool shock)
        {
            Assert.True(Engine.RunUntil(() => game.playerCanShoot, 10));
            if (shock) Shock();
            Assert.True(Engine.RunUntil(() => !game.playerCanShoot || game.currentScore == game.targetScore, 10));
        }
        Window(true);
        Assert.Equal("1", game.TMP_Count.text);
        // A window with no shock drops the count from 1 back to 0 instead of lowering it by one.
        Window(false);
        Assert.Equal("0", game.TMP_Count.text);
        Window(true);
        // Two caught windows in a row bring the count to the target of 2, and the game then
        // completes.
        Window(true);
        Assert.Equal("2", game.TMP_Count.text);
        Assert.True(Engine.RunUntil(() => game._SpiritFragment._spiritState == SpiritFragment.SpiritState.Completed, 10));
        Assert.False(game.Ball.gameObject.activeSelf);
        Assert.False(game.UI_Electriball.activeSelf);
        Assert.False(game.OtherPlayers[0].gameObject.activeSelf);
    }

    /// <summary>
    /// A letter starts off with no win or lose action. Its "Off" child holds a "Glow" child whose
    /// MaterialAnimation drives a fresh MeshRenderer. DoOnce is false because the tests shock the
    /// same letter more than once.
    /// </summary>
    EletrickProjectileSwitch Letter(string name, float x)
    {
        var t = Target<EletrickProjectileSwitch>(name, new Vector3(x, 0, 1));
        t.isON = false; t.DoOnce = false; t.WinAction = t.LooseAction = null;
        t.LOOSE_Object = Child(t.gameObject, "Off");
        var glow = Child(t.LOOSE_Object, "Glow").AddComponent<MaterialAnimation>();
        glow.target = glow.gameObject.AddComponent<MeshRenderer>();
        return t;
    }

    /// <summary>
    /// The solution is given as indices into [P, H, A]. For example, 1, 2, 0 gives the order H, A,
    /// P. The Lua variable named by PharmacyFixedVar is the one the tests read after a win.
    /// </summary>
    Minigame_Pharmacy Pharmacy(out EletrickProjectileSwitch p, out EletrickProjectileSwitch h, out EletrickProjectileSwitch a, params int[] solution)
    {
        var letters = new[] { Letter("P", 0), Letter("H", 0.5f), Letter("A", 1) };
        (p, h, a) = (letters[0], letters[1], letters[2]);
        var exit = Zone(new Vector3(0, 0, -3));
        var game = Spirit<Minigame_Pharmacy>(new Vector3(0, 0, -1), g =>
        {
            g.Letters = letters; g.PuzzleSolution = solution.Select(i => letters[i]).ToArray(); g.PharmacyFixedVar = "Pharmacy.Fixed";
            g.MinigamesColliders = new[] { exit };
        });
        Engine.Step();
        Talk(game);
        return game;
    }

    [Fact]
    public void J39_Pharmacy_LettersInOrderLightTheSign()
    {
        var game = Pharmacy(out var p, out var h, out var a, 1, 2, 0);
        // With the solution H, A, P, the first P is wrong and H is right, and the wrong P that
        // follows must drop currentIndex back to 0.
        ShockAt(p); ShockAt(h); ShockAt(p);
        Assert.Equal(0, game.currentIndex);
        // H then A are two right letters out of three, so the game is still running.
        ShockAt(h); ShockAt(a);
        Assert.Equal(SpiritFragment.SpiritState.Started, game._SpiritFragment._spiritState);
        WalkTo(game.MinigamesColliders[0].transform.position); // leaves with two letters right: the next start begins again
        Press(KeyCode.W); // back to the keyboard after the mouse's shocks: this press only switches the prompts
        WalkTo(Vector3.zero, 1.1f);
        Talk(game);
        // After starting again, P is no longer the expected first letter, so the game stays
        // Started; H, A, P then completes it.
        ShockAt(p);
        Assert.Equal(SpiritFragment.SpiritState.Started, game._SpiritFragment._spiritState);
        ShockAt(h); ShockAt(a); ShockAt(p);
        Assert.Equal(SpiritFragment.SpiritState.Completed, game._SpiritFragment._spiritState);
        // Winning sets the Lua variable that the builder named.
        Assert.True(DialogueLua.GetVariable("Pharmacy.Fixed").asBool);
        ShockAt(h); // before the letters are let go
        Engine.RunFor(1f);
        ShockAt(h);
        // After a second, every letter must be on, including H, which was shocked twice.
        Assert.All(new[] { p, h, a }, l => Assert.True(l.isON));
    }

    // The story may light the sign while the game runs: no letter answers the puzzle any more.
    [Fact]
    public void Pharmacy_LightsForcedOn_NoLetterWinsAgain()
    {
        var game = Pharmacy(out var p, out var h, out var a, 1, 2);
        // ForceLightsOn is called while the game runs; H then A is the right order, yet the game
        // must neither complete nor set the variable, while both letters still turn on.
        game.ForceLightsOn();
        ShockAt(h); ShockAt(a);
        Assert.Equal(SpiritFragment.SpiritState.Started, game._SpiritFragment._spiritState);
        Assert.False(DialogueLua.GetVariable("Pharmacy.Fixed").asBool);
        Assert.True(h.isON && a.isON);
    }

    /// <summary>
    /// Builds the spline runner without starting it: the follower is off until the game starts it,
    /// the speed curve is linear from 0 to 1, and the end points are used by the repositioning in
    /// Lua. Loop lays nine points at 45° steps around the origin. Points 0 and 8 both sit at (r, 0,
    /// 0), which closes the circle; for r = 2, point 2 is (0, 0, 2).
    /// </summary>
    Minigame_Runner Runner()
    {
        SplineComputer Loop(string name, float r)
        {
            var s = new GameObject(name).AddComponent<SplineComputer>();
            s.SetPoints(Enumerable.Range(0, 9).Select(i => new SplinePoint(new Vector3(r * Mathf.Cos(i * Mathf.PI / 4), 0, r * Mathf.Sin(i * Mathf.PI / 4)), Vector3.up)).ToArray());
            return s;
        }
        var game = Spirit<Minigame_Runner>(new Vector3(2, 0, 0), g =>
        {
            g.splineFollower = g.gameObject.AddComponent<SplineFollower>();
            g.splineFollower.follow = false;
            g.splineFollower.wrapMode = SplineFollower.Wrap.Loop;
            g.runSpline = Loop("Run", 2); g.westBreakRunSpline = Loop("West run", 3);
            g.runnerTarget = Target<EletrickTarget>("Kicourt", new Vector3(2, 0, 0), g.gameObject);
            g.Kicoach = Actor(g, "Kicoach", new Vector3(0, 0, 0));
            g.speedCurve = AnimationCurve.Linear(0, 0, 1, 1);
            g.KicourtEnd = Point(new Vector3(3, 0, 3)); g.KicoachEnd = Point(new Vector3(3, 0, 4)); g.PlayerEnd = Point(new Vector3(2, 0, 3));
            g.showObjective = true; g.hideProgress = false; g.KeyTitle = g.KeyObjective = "run";
        });
        // The objective text is registered after the build but before the engine step; the test
        // does the talking.
        Say(Objective.objectiveTable, "run", "Boost Kicourt");
        Engine.Step();
        return game;
    }

    [Fact]
    public void J40_Runner_ShocksBoostTheRunnerToTheWin()
    {
        var game = Runner();
        Talk(game);
        var start = game.transform.position;
        Engine.RunFor(1.05f);
        Assert.NotEqual(start, game.transform.position);
        // One shock reads as 25%, so four full boosts reach 100.
        ShockAt(game.runnerTarget);
        Assert.Equal("25%", Progress(Objective));
        Engine.RunFor(2f);
        // Two seconds later the speed percentage has fallen from 25 to 23, while the follow speed
        // stays above the start speed.
        Assert.Equal(23, game.speedPercentage);
        Assert.True(game.splineFollower.followSpeed > game.StartSpeed);
        ShockAt(game.runnerTarget); ShockAt(game.runnerTarget); ShockAt(game.runnerTarget);
        // After four shocks the percentage is just under 100, because it fell between shocks, so
        // the fifth shock is the one that completes.
        Assert.InRange(game.speedPercentage, 96, 99);
        ShockAt(game.runnerTarget);
        Assert.Equal(SpiritFragment.SpiritState.Completed, game._SpiritFragment._spiritState);
        Assert.False(game.splineFollower.follow);
        Assert.False(game.KicourtTrail.enabled);
        // The Lua call moves the runner, Kicoach and the player onto their three end points.
        Lua.Run("RepositionDuringFade()");
        Assert.Equal((game.KicourtEnd.position, game.KicoachEnd.position, game.PlayerEnd.position),
            (game.transform.position, game.Kicoach.transform.position, Player.transform.position));
    }

    // Restarting from the spirit's dialogue starts the run again; a shock still counts once.
    [Fact]
    public void Runner_RestartedRun_CountsEachShockOnce()
    {
        var game = Runner();
        Talk(game);
        // After a restart request and a step the same game is still current, and one shock must
        // give exactly 25, not 50.
        game.RestartMinigameRequest();
        Engine.Step();
        Assert.Same(game, G.currentMinigame);
        ShockAt(game.runnerTarget);
        Assert.Equal(25, game.speedPercentage);
    }

    // The west-break run: a shock stops the runner until the story resumes it, and never once it leaves.
    [Fact]
    public void Runner_WestBreak_ShockStopsTheRun()
    {
        var game = Runner();
        // The west-break start swaps the follower onto the radius-3 loop at a fixed speed of 0.45.
        game.WestBreakStart();
        Assert.Same(game.westBreakRunSpline, game.splineFollower.spline);
        Assert.Equal(0.45f, game.splineFollower.followSpeed);
        Engine.RunFor(0.5f);
        ShockAt(game.runnerTarget);
        Assert.False(game.splineFollower.follow);
        game.ResumeWestBreakFollower();
        Assert.True(game.splineFollower.follow);
        ShockAt(game.runnerTarget);
        // After PreLeaveForWest, a resume call no longer restarts the follower.
        game.PreLeaveForWest();
        game.ResumeWestBreakFollower();
        Assert.False(game.splineFollower.follow);
    }

    // Five hiding places; round one hides the two friends and the spirit in the first three, round two in the
    // last three. The last find of a round is told by the spirit, or a friend, who starts the next round or wins.
    Minigame_HideSeek HideSeek(out InteractableStaticProp[] props, CollisionEventsListener exit = null)
    {
        // The spirit object's name, used as the SendMessage target in the Lua below.
        const string spirit = "Spirit Minigame_HideSeek";
        // The spirit's entry 3 and the friend's entry 1 say "Found!" with a half-second Delay
        // sequence; the helper also gets 50 and 51 as its last arguments.
        Entry("Spirit", 3, "", "Delay(0.5)", "", 50, 51).DialogueText = "Found!";
        Entry("Friend", 1, "", "Delay(0.5)", "", 50, 51).DialogueText = "Found!";
        foreach (var conv in new[] { "Spirit", "Friend" })
        {
            // Both conversations get the same two closing entries, so whichever of the spirit or a
            // friend is found last can end the round. Entry 50 fires when everyone is found and
            // Round2 is not yet true: it wins the first round, starts the second and shows the
            // game's UI. Entry 51 fires once Round2 is true and wins the game.
            Entry(conv, 50, "", $"SendMessage(WinFirstRound,,{spirit}); SendMessage(StartSecondRound,,{spirit}); SendMessage(ShowUniqueMinigameUI,,{spirit})",
                "Variable['Quest.Kiplanque.FoundEveryone'] == true and Variable['Round2'] ~= true");
            Entry(conv, 51, "WinMinigame()", cond: "Variable['Quest.Kiplanque.FoundEveryone'] == true and Variable['Round2'] == true");
        }
        Say(Texts, "alert.hideseek", "Find them!");
        Say(Objective.objectiveTable, "hide", "Find your friends");
        // Five bins in a row at x = -2 to 2 and z = 2, with short eject timings so the tests wait
        // only about a second.
        var places = props = Enumerable.Range(0, 5).Select(i =>
        {
            var p = Target<InteractableStaticProp>("Bin" + i, new Vector3(i - 2, 0, 2));
            p.EjectAnimTime = 0.3f; p.EjectDelay = 0.1f; p.EjectCurveBias = 0.25f;
            return p;
        }).ToArray();
        var cross = Prefab("Cross");
        cross.AddComponent<Animator>();
        return Spirit<Minigame_HideSeek>(new Vector3(0, 0, -1), g =>
        {
            g.OtherPlayers = new[] { Actor(g, "Kiplanque", new Vector3(1, 0, -1)), Actor(g, "Kitrouve", new Vector3(-1, 0, -1)) };
            g.HidingPlaces = places;
            // All four first-round setups are bins 0–2 and all second-round setups are bins 2–4,
            // so the hiding places do not depend on which setup is picked; bin 2 is used in both
            // rounds.
            g.setup1 = g.setup2 = g.setup3 = g.setup4 = places.Take(3).ToList();
            g.setupB1 = g.setupB2 = g.setupB3 = g.setupB4 = places.Skip(2).ToList();
            // MaxMisses is 2, which the restart test reaches with two empty bins.
            g.UI_CrossPrefab = cross; g.MaxMisses = 2; g.RoundVar = "Round2"; g.PlayerPosition = Point(Vector3.zero);
            g.showObjective = true; g.hideProgress = false; g.KeyTitle = g.KeyObjective = "hide";
            g.MinigamesColliders = exit != null ? new[] { exit } : new CollisionEventsListener[0];
        });
    }

    [Fact]
    public void J36_HideSeek_FindEveryoneTwice()
    {
        var game = HideSeek(out var props);
        Engine.Step();
        Talk(game);
        // Starting shows the alert and hides both friends and the spirit itself.
        Assert.Equal("Find them!", DialogueManager.lastAlert);
        Assert.All(game.OtherPlayers, f => Assert.False(f.gameObject.activeSelf));
        Assert.False(game.gameObject.activeSelf);

        // Bin 4 is empty in round one, so shocking it is a miss.
        ShockAt(props[4]);
        Assert.Equal(1, game.currentMisses);
        ShockAt(props[0]);
        Assert.Equal("1/3", Progress(Objective));
        Engine.RunFor(1f);
        Assert.True(game.OtherPlayers[0].gameObject.activeSelf);
        // Shocking bin 0 a second time, after its friend has appeared, must not count as another
        // find.
        ShockAt(props[0]);
        Assert.Equal(1, game.foundPlayers);
        ShockAt(props[1]); Engine.RunFor(1f); ShockAt(props[2]);
        // The last find of round one plays the closing dialogue, which sets Round2. The round then
        // resets its count and hides everyone again.
        Assert.True(Engine.RunUntil(() => DialogueLua.GetVariable("Round2").asBool, 5));
        Assert.Equal(0, game.foundPlayers);
        Assert.All(game.OtherPlayers, f => Assert.False(f.gameObject.activeSelf));

        // Round two hides them in bins 2–4.
        foreach (var p in props.Skip(2)) { ShockAt(p); Engine.RunFor(1f); }
        Assert.True(Engine.RunUntil(() => game._SpiritFragment._spiritState == SpiritFragment.SpiritState.Completed, 5));
        Assert.False(game.UI_HideSeek.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        // Winning restores the time scale and sets the player's shock hits to 10 and the melee
        // radius to 0.15, not the 0.3 the fixture gave.
        Assert.Equal((10, 0.15f), (Player.maxShockHits, Player.ShockMeleeRadius));
        Assert.False(game.transform.Find("VFX_sparks").gameObject.activeSelf);
    }

    // The second miss over MaxMisses asks for a restart: the friends hide again and the crosses are new.
    [Fact]
    public void HideSeek_TooManyMisses_RestartTheRound()
    {
        var game = HideSeek(out var props);
        Engine.Step();
        Talk(game);
        ShockAt(props[0]);
        Engine.RunFor(1f);
        // Bins 3 and 4 are empty in round one, so these two misses reach MaxMisses.
        ShockAt(props[3]); ShockAt(props[4]);
        Engine.RunFor(0.5f);
        // Half a second later both counts are back to 0, the friends are hidden again, and two
        // crosses are shown.
        Assert.Equal((0, 0), (game.currentMisses, game.foundPlayers));
        Assert.All(game.OtherPlayers, f => Assert.False(f.gameObject.activeSelf));
        Assert.Equal(2, game.UI_CrossesRoot.transform.childCount);
        ShockAt(props[0]);
        // After the restart, bin 0 counts as a find again.
        Assert.Equal(1, game.foundPlayers);
    }

    // A game left through the exit zone fades the miss panel out and stops the pad's rumble; the next game shows the panel again.
    [Fact]
    public void HideSeek_Cancelled_NextGameShowsTheMissPanel()
    {
        var exit = Zone(new Vector3(0, 0, -4));
        var game = HideSeek(out _, exit);
        Engine.Step();
        Talk(game);
        WalkTo(new Vector3(0, 0, 1.5f), 0.5f); // searching near the hiding places rumbles the pad
        Assert.True(InControl.InputManager.ActiveDevice.IsVibrating);
        WalkTo(exit.transform.position, 1.1f);
        // Cancelling must clear the current game, fade the panel to alpha 0 and stop the rumble.
        Assert.Equal((null, 0f, false), (G.currentMinigame, game.UI_HideSeek.alpha, InControl.InputManager.ActiveDevice.IsVibrating));
        Talk(game);
        Assert.Equal((game, 1f), (G.currentMinigame, game.UI_HideSeek.alpha));
    }
}
