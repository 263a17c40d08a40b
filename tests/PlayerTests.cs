/*
 * Drives the player character with simulated keys, mouse buttons and pad sticks in a small town
 * built for each test, then checks movement, climbing, sewers, falls, shock targets, electric
 * mode, wire travel, pushable blocks, zone titles, checkpoints and music. Every test first calls
 * EnterTown, which sets the player, global and town fields that the helpers and assertions read,
 * so nothing else may run before it. Time only advances through Engine.Step, RunFor and RunUntil.
 * When a helper waits for a named animator state with RunUntil and then calls that clip's end
 * callback by hand, the player or box moves on.
 */
using System;
using System.Linq;
using System.Reflection;
using DarkTonic.MasterAudio;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The player character (J9-J15): the persistent player of the shared fixture in a town built here.
public class PlayerTests : EngineTest
{
    /// <summary>
    /// Set by EnterTown from the persistent scene and null until then; every helper that takes no
    /// player argument reads it.
    /// </summary>
    MousePlayerController player;
    PlayerGlobalData global;
    /// <summary>
    /// Assigned inside the scene builder, not in EnterTown itself, so it is only valid once the
    /// scene load has run the builder; content callbacks can use it because they run after it is
    /// filled in.
    /// </summary>
    NeighborhoodManager town;

    // A town (GYM_SOUTH unless said) as its scene holds it: a floor, the neighborhood manager with its checkpoint, fade and
    // zone-title canvas, and the caller's content. It is loaded additively as the game loads towns, and the
    // transition's enter-scene event (loadEnterSceneEND) ends the load.
    void EnterTown(Action content = null, bool revealed = true, string scene = "GYM_SOUTH", TownZone zone = TownZone.South)
    {
        // The persistent scene is built first so that the player and the global data exist before
        // the reveal variable and text table below are written, and before content callbacks move
        // the player.
        PersistentScene.Build();
        player = PersistentScene.Get<MousePlayerController>();
        global = PersistentScene.Global;
        // The variable name is the zone plus ".Revealed", for example "South.Revealed"; the
        // manager gets the same name through zoneRevealvar below, so passing revealed: false
        // leaves the town unrevealed.
        DialogueLua.SetVariable(zone + ".Revealed", revealed);
        // Each usable prompt key (climb, fall, release) gets its own key as its language-0 text,
        // so the prompts have text to show.
        foreach (var key in new[] { "climb", "fall", "release" })
            global.UIMANAGER.gameView.textTable_Usable.SetFieldTextForLanguage(key, 0, key);
        // The builder is registered before LoadScene so the additive load below finds it under the
        // same scene name.
        Engine.SetSceneBuilder(scene, () =>
        {
            Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(4, 1, 4));
            town = new GameObject(zone.ToString()).AddComponent<NeighborhoodManager>();
            town.zone = zone;
            town.zoneRevealvar = zone + ".Revealed";
            // The zone name is lowercased here: TownZone.South gives "Checkpoint_south", the name
            // the tests expect as the last checkpoint after entering. Its position (1, 0, 1) is
            // where a respawn puts the player.
            town.Checkpoint_default = new GameObject("Checkpoint_" + zone.ToString().ToLower()).transform;
            town.Checkpoint_default.position = new Vector3(1, 0, 1);
            town.fadeRoot = new GameObject("Fade");
            town.fadeGroup = town.fadeRoot.AddComponent<CanvasGroup>();
            town.zoneEnterCanvas = new GameObject("ZoneTitle").AddComponent<CanvasGroup>();
            // The title canvas starts hidden; the zone tests expect it to turn on and then off
            // again.
            town.zoneEnterCanvas.gameObject.SetActive(false);
            town.TrackVisualPrefab = new GameObject("TrackVisual");
            town.lineAnim = town.TrackVisualPrefab.AddComponent<Animator>();
            town.particles = town.TrackVisualPrefab.AddComponent<ParticleSystem>();
            // Content runs last so it can overwrite manager fields (doFade, EnergySpawner,
            // musicYTreshold) or move the player before the manager's own startup reads them.
            content?.Invoke();
        });
        SceneManager.LoadScene(scene, LoadSceneMode.Additive);
        // One step lets the additive load finish and run the builder before the enter-scene event
        // fires; the 0.2 s after it let the town's startup run.
        Engine.Step();
        global.loadEnterSceneEND();
        Engine.RunFor(0.2f);
    }

    /// <summary>
    /// The box is centered on center with its collider spanning the full size, e.g. a 4 wide, 1
    /// high floor centered at y = -0.5 has its top at y = 0. Layer 0 is the default layer.
    /// </summary>
    static GameObject Box(string name, Vector3 center, Vector3 size, int layer = 0)
    {
        var go = new GameObject(name) { layer = layer };
        go.transform.position = center;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    /// <summary>
    /// Same as Box but the collider is a trigger, so the player passes through it and only trigger
    /// events fire; it stays untagged and on layer 0.
    /// </summary>
    static GameObject Zone(string name, Vector3 at, Vector3 size)
    {
        var zone = Box(name, at, size);
        zone.GetComponent<Collider>().isTrigger = true;
        return zone;
    }

    // Holds a key for the given time, as the player would.
    static void Hold(KeyCode key, float seconds)
    {
        Engine.SetKey(key, true);
        Engine.RunFor(seconds);
        Engine.SetKey(key, false);
        // The extra step after release makes the key-up visible before the caller's next action,
        // so two Holds in a row read as two separate presses.
        Engine.Step();
    }

    /// <summary>
    /// A 0.05 s hold plus the release step, the shortest input the tests use.
    /// </summary>
    static void Press(KeyCode key) => Hold(key, 0.05f);

    // Presses the shock button (the left mouse button), then lets the given time pass.
    static void Shock(float after = 0.5f)
    {
        // With after = 0 the call returns right after release, for callers that then wait on a
        // specific state with RunUntil instead of a fixed time.
        Engine.SetMouseButton(0, true);
        Engine.RunFor(0.05f);
        Engine.SetMouseButton(0, false);
        Engine.RunFor(after);
    }

    // Walks right off the ledge into a hang, lets go, falls out of the world within fallSeconds and waits for the respawn.
    void HangDropOutOfTheWorld(float fallSeconds)
    {
        // Walking right must reach an edge within 1 s or the assert fails. The player starts at
        // (1.8, 0, -0.9) in the traversal test and at x = 2.2 on the roof test's roof, both within
        // reach of an edge at x = 2 or 2.5.
        Engine.SetKey(KeyCode.D, true);
        Assert.True(Engine.RunUntil(() => player.currentPlayerState == MousePlayerController.PlayerState.hanging, 1f));
        Engine.SetKey(KeyCode.D, false);
        // The 0.6 s wait lets the hang settle before Left Shift is pressed to drop.
        Engine.RunFor(0.6f);
        Press(KeyCode.LeftShift);
        // Falling below y = -2.9 is the test's sign of having left the world; the 4 s wait
        // afterwards covers the respawn sequence until isInReplacingSequence clears.
        Assert.True(Engine.RunUntil(() => player.transform.position.y < -2.9f, fallSeconds));
        Assert.True(Engine.RunUntil(() => !player.isInReplacingSequence, 4f));
    }

    /// <summary>
    /// The animator behind animControllerTEMP, which the tests read for states and parameters.
    /// </summary>
    static Animator Rig(MousePlayerController p) => p.animControllerTEMP.animator;

    /// <summary>
    /// Checks only layer 0 and only the current state, so during a blend it still reports the state
    /// being left.
    /// </summary>
    static bool Playing(Animator animator, string state) => animator.GetCurrentAnimatorStateInfo(0).IsName(state);

    // The ground material asset the player's footstep detection compares against (its phys_* fields).
    PhysicMaterial GroundMaterial(string field) =>
        (PhysicMaterial)typeof(MousePlayerController).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(player);

    // Walks forward to the ledge ahead and climbs it: Interact at the prompt, the climb clip ending as it plays.
    void ClimbLedgeAhead()
    {
        // W is released as soon as a ledge is found so the climb starts from a standstill; the
        // assert fails if no ledge is found within 2 s.
        Engine.SetKey(KeyCode.W, true);
        Assert.True(Engine.RunUntil(() => player.isLedgeFound, 2f));
        Engine.SetKey(KeyCode.W, false);
        Press(KeyCode.Space);
        Assert.True(Engine.RunUntil(() => Playing(Rig(player), "AutoClimbEnd"), 2f));
        // The climb clip's end callback is invoked by hand once AutoClimbEnd is the current state,
        // which finishes the climb.
        player.animControllerTEMP.OnAutoClimbEnd();
        Engine.RunFor(0.2f);
    }

    // A shockable target as the scene holds it: a trigger box on the interactables layer.
    static T Target<T>(string name, Vector3 at) where T : Component
    {
        // A 0.05 box on the interactables layer, tagged "Interactable" and made a trigger; the
        // returned component is the one the caller configures.
        var box = Box(name, at, Vector3.one * 0.05f, PersistentScene.InteractableLayer);
        box.GetComponent<Collider>().isTrigger = true;
        box.tag = "Interactable";
        return box.AddComponent<T>();
    }

    /// <summary>
    /// A fresh rising curve from (0, 0) to (1, 1) on every access.
    /// </summary>
    static AnimationCurve Linear => AnimationCurve.Linear(0, 0, 1, 1);

    // The town's energy spawner with its pooled energy prefab (an inactive template, as a prefab is).
    static EnergyCollectibleSpawner EnergySpawner()
    {
        var prefab = new GameObject("Energy");
        // The template is inactive so it never runs on its own, only as the source the spawner
        // copies from.
        prefab.SetActive(false);
        var energy = prefab.AddComponent<EnergyCollectible>();
        energy._rigidbody = prefab.AddComponent<Rigidbody>();
        energy.collision = prefab.AddComponent<SphereCollider>();
        // Linear is read once here, so all three curves share one AnimationCurve instance.
        energy.curve = energy.curveScale = energy.curveAttrack = Linear;
        energy.Trail = prefab.AddComponent<TrailRenderer>();
        energy.Trail.time = 0.1f;
        energy.FX_Collected = new GameObject("FX_Collected");
        energy.FX_Collected.SetActive(false);
        // The spawner is returned unparented; callers assign it to the town's EnergySpawner inside
        // their content callback.
        var spawner = new GameObject("EnergySpawner").AddComponent<EnergyCollectibleSpawner>();
        spawner.EnergyPrefab = prefab;
        return spawner;
    }

    // A wire as its scene holds it: a spline with an anchor box at each end (children of the spline, which pairs
    // them), each with its box animator and exit point beside it. The far end starts locked.
    static (WireAnchor near, WireAnchor far) Wire(Vector3 from, Vector3 to)
    {
        var wire = new GameObject("Wire").AddComponent<Dreamteck.Splines.SplineComputer>();
        // Two points with an up normal make a straight wire from from to to.
        wire.SetPoints(new[] { new Dreamteck.Splines.SplinePoint(from, Vector3.up), new Dreamteck.Splines.SplinePoint(to, Vector3.up) });
        WireAnchor End(string name, Vector3 at, WireAnchor.WireAnchorMode mode)
        {
            // Each end box is 0.1 wide on the interactables layer, so a player walking into it
            // stands inside its trigger. Parenting keeps the world position (true) so the box
            // stays at the end point.
            var box = Box(name, at, Vector3.one * 0.1f, PersistentScene.InteractableLayer);
            box.transform.SetParent(wire.transform, true);
            box.tag = "Anchor";
            box.GetComponent<Collider>().isTrigger = true;
            var anchor = box.AddComponent<WireAnchor>();
            anchor.Position = mode;
            anchor.WireBoxAnimator = box.AddComponent<Animator>();
            anchor.VFXPos = box.transform;
            anchor.ExitPosition = new GameObject(name + "Exit").transform;
            // The exit sits on the ground 0.15 toward -z, e.g. an end at (1, 0.05, 0.2) exits at
            // (1, 0, 0.05); the wire tests compare the player's final position with it.
            anchor.ExitPosition.position = new Vector3(at.x, 0, at.z - 0.15f);
            anchor.travelSpeed = 2f;
            return anchor;
        }
        var near = End("WireBoxA", from, WireAnchor.WireAnchorMode.Beginning);
        var far = End("WireBoxB", to, WireAnchor.WireAnchorMode.End);
        // Only the far end is locked and its unlock effect template starts hidden. The wire test
        // then expects an active object named "FX_Unlock (" and so on, not this template.
        far.IsLocked = true;
        far.FxUnlock = new GameObject("FX_Unlock");
        far.FxUnlock.SetActive(false);
        return (near, far);
    }

    // Shocks at the anchor the player stands in and rides to the other end, the boxes' clips ending as they play.
    static void Ride(WireAnchor from, WireAnchor to)
    {
        // Shock(0) returns right away so the 1 s wait for the source box's Enter state starts with
        // the shock. Ending Enter by hand starts the ride, and the destination box's Exit must
        // then start within 2 s.
        Shock(0);
        Assert.True(Engine.RunUntil(() => Playing(from.WireBoxAnimator, "Enter"), 1f));
        from.AnimEnterEnd();
        Assert.True(Engine.RunUntil(() => Playing(to.WireBoxAnimator, "Exit"), 2f));
        to.AnimExitEnd();
        Engine.RunFor(0.2f);
    }

    // The persistent music manager's zone playlists, as the MasterAudio prefab and the manager hold them.
    static void ZonePlaylists()
    {
        // Each MusicManager field named below is set by reflection to its own name (public
        // instance fields only). A MasterAudio playlist of that name holds the comma-separated
        // songs, so "playlist_SOUTH_LOOP" gets SouthGround and SouthRoof.
        var music = PersistentScene.Get<MusicManager>();
        foreach (var (field, songs) in new[] { ("playlist_SOUTH_INTRO", "SouthIntro"), ("playlist_SOUTH_LOOP", "SouthGround,SouthRoof"),
            ("playlist_EAST_INTRO", "EastIntro"), ("playlist_EAST_LOOP", "EastGround,EastRoof,EastComplete") })
        {
            // Writing the field name as the value keeps the manager's playlist names equal to the
            // playlists added below.
            typeof(MusicManager).GetField(field).SetValue(music, field);
            var list = new MasterAudio.Playlist { playlistName = field };
            list.MusicSettings.AddRange(songs.Split(',').Select(n => new MusicSetting { songName = n }));
            // The clip fields below use the same song names so the manager's choice of ground,
            // roof or complete track matches a song in its loop playlist.
            MasterAudio.MusicPlaylists.Add(list);
        }
        (music.clip_SOUTH_ground, music.clip_SOUTH_roof) = ("SouthGround", "SouthRoof");
        (music.clip_EAST_ground, music.clip_EAST_roof, music.clip_EAST_complete) = ("EastGround", "EastRoof", "EastComplete");
    }

    /// <summary>
    /// The first controller whose playlist name starts with "playlist_" counts, which covers every
    /// playlist ZonePlaylists adds; the result is null when that controller has no current song.
    /// </summary>
    static string ZoneSong() => PlaylistController.Instances.First(c => c.PlaylistName?.StartsWith("playlist_") == true).CurrentSong?.songName;

    [Fact]
    public void J9_MoveAndLook_MovesRelativeToCameraTurnsCameraCrouchesSqueaksAndPauses()
    {
        EnterTown();
        // A 90° yaw makes camera-forward point along +x, so W should move the player along x only:
        // 0.5 s of walking plus 0.2 s of stopping ends at x = 0.4 to 0.6 with z and y unchanged.
        Camera.main.transform.rotation = Quaternion.Euler(0, 90, 0);
        Engine.SetKey(KeyCode.W, true);
        Engine.RunFor(0.5f);
        Assert.True(Rig(player).GetFloat("HorizontalSpeed") > 0.5f);
        Engine.SetKey(KeyCode.W, false);
        Engine.RunFor(0.2f);
        var walked = player.transform.position;
        Assert.InRange(walked.x, 0.4f, 0.6f);
        Assert.InRange(Math.Abs(walked.z), 0f, 0.01f);
        Assert.InRange(walked.y, -0.001f, 0.001f);

        // With Left Shift held the same 0.5 s covers only 0.2 to 0.3, about half the upright
        // distance, and the player reports crouching.
        Engine.SetKey(KeyCode.LeftShift, true);
        Engine.SetKey(KeyCode.W, true);
        Engine.RunFor(0.5f);
        Assert.True(player.isCrouching);
        Engine.SetKey(KeyCode.W, false);
        Engine.SetKey(KeyCode.LeftShift, false);
        Engine.RunFor(0.2f);
        Assert.InRange(player.transform.position.x - walked.x, 0.2f, 0.3f);

        // After 2 s without pad input the mouse setting applies: 0.05 × 70 × 1.5 = 5.25. A pad
        // stick switches to controller inputs, giving 3 × 40 × 1.5 = 180, and INVERTCAMX makes a
        // rightward stick produce a negative axis value.
        Engine.RunFor(2f);
        var cam = player.playerCam;
        Assert.False(global.ControllerInputs);
        Assert.Equal(0.05f * 70 * 1.5f, cam.m_XAxis.m_MaxSpeed, 3);
        global.cameraSpeedController = 40;
        global.INVERTCAMX = true;
        Engine.SetPadControl("RightStickRight", 1f);
        Engine.RunFor(0.1f);
        Assert.True(global.ControllerInputs);
        Assert.Equal(3f * 40 * 1.5f, cam.m_XAxis.m_MaxSpeed, 3);
        Assert.True(cam.m_XAxis.m_InputAxisValue < 0);
        Engine.SetPadControl("RightStickRight", 0f);

        // Two right clicks, 0.1 s down and 0.1 s up, then 2.1 s of waiting before the check; each
        // click must count once in the squeak stat and in the played sounds.
        for (int i = 0; i < 2; i++) { Engine.SetMouseButton(1, true); Engine.RunFor(0.1f); Engine.SetMouseButton(1, false); Engine.RunFor(0.1f); }
        Engine.RunFor(2.1f);
        Assert.Equal(2, global.ACHIEVEMENTS.current_stat_squeak);
        Assert.Equal(2, MasterAudio.PlayedSounds.Count(s => s == "squeak"));

        // Giving the floor the player's own grass material makes the next step play the grass
        // footstep.
        GameObject.Find("Floor").GetComponent<Collider>().sharedMaterial = GroundMaterial("phys_grass");
        Engine.RunFor(0.1f);
        player.FootStepController.step();
        Assert.Equal("footstepSound_grass", MasterAudio.PlayedSounds.Last());
        // A trigger with a StepSoundOverride at the player's position replaces the floor's sound;
        // with its default settings the test expects gravel.
        var gravelPath = Box("GravelPath", player.transform.position, Vector3.one * 0.5f);
        gravelPath.GetComponent<Collider>().isTrigger = true;
        gravelPath.AddComponent<StepSoundOverride>();
        Engine.RunFor(0.1f);
        player.FootStepController.step();
        Assert.Equal("footstepSound_gravel", MasterAudio.PlayedSounds.Last());

        // Escape switches to the pause state and stops time entirely.
        Hold(KeyCode.Escape, 0.05f);
        Assert.Equal(PlayerGlobalData.GameState.Pause, global.GAMESTATE);
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void J10_Traversal_ClimbsALedgeUsesTheSewersHangsAndRespawnsAfterAFall()
    {
        FlipdoorGround hatch = null;
        GameObject sewerCam = null;
        int sewerEvents = 0;
        EnterTown(() =>
        {
            // The ledge's near face is at z = 0.15 and its top at y = 0.15. The sewer entry
            // trigger lies behind the start at z = -0.6 and the hatch beyond it at z = -0.9.
            Box("Ledge", new Vector3(0, 0.075f, 0.35f), new Vector3(0.4f, 0.15f, 0.4f));
            sewerCam = new GameObject("SewerCam");
            sewerCam.SetActive(false);
            var entry = Box("SewerEntry", new Vector3(0, 0.05f, -0.6f), new Vector3(0.3f, 0.1f, 0.1f));
            entry.GetComponent<Collider>().isTrigger = true;
            entry.AddComponent<SewerTrigger>().SewerCam = sewerCam;
            var sewer = new GameObject("Sewer").AddComponent<SewerEvent>();
            sewer.OnEnterSewer.AddListener(() => sewerEvents++);
            sewer.OnExitSewer.AddListener(() => sewerEvents += 10);
            hatch = Box("Flipdoor", new Vector3(0, 0.01f, -0.9f), new Vector3(0.1f, 0.02f, 0.1f), PersistentScene.InteractableLayer).AddComponent<FlipdoorGround>();
            hatch.GetComponent<Collider>().isTrigger = true;
            // The hatch must be unblocked for the shock to open it; TopPos at (1.8, 0, -0.9) is
            // where the test expects the player after leaving the sewers.
            hatch.isBlocked = false;
            hatch.animator = hatch.gameObject.AddComponent<Animator>();
            hatch.SewerCam = sewerCam;
            hatch.TopPos = new GameObject("HatchTop").transform;
            hatch.TopPos.position = new Vector3(1.8f, 0, -0.9f);
            hatch.BottomPos = hatch.transform;
        });
        Engine.SetKey(KeyCode.W, true);
        Engine.RunFor(0.4f);
        // The ledge stops the walk at z = 0.11 to 0.125, just short of its face at 0.15, with the
        // interact prompt showing.
        Assert.InRange(player.transform.position.z, 0.11f, 0.125f);
        Assert.True(global.UIMANAGER.gameView.InteractButton.activeSelf);
        Press(KeyCode.Space);
        Engine.SetKey(KeyCode.W, false);
        Assert.True(Engine.RunUntil(() => Playing(Rig(player), "AutoClimbEnd"), 2f));
        player.animControllerTEMP.OnAutoClimbEnd();
        Engine.RunFor(0.3f);
        // After the climb the player stands on the ledge top (y = 0.15) beyond its near face.
        Assert.Equal(0.15f, player.transform.position.y, 3);
        Assert.True(player.transform.position.z > 0.15f);

        Engine.RunFor(2f);
        // Walking back 0.9 s drops off the ledge into the sewer entry trigger. Entering adds 1 and
        // exiting adds 10 to sewerEvents, so 1 means one entry and no exit, and 11 means one of
        // each.
        Hold(KeyCode.S, 0.9f);
        Assert.True(player.isInSewers);
        Assert.True(sewerCam.activeSelf);
        Assert.Equal(1, sewerEvents);
        var sewerSpeed = player.movementSpeed;
        Hold(KeyCode.LeftShift, 0.2f); // crouching and standing up keep the sewers' speed
        Assert.Equal(sewerSpeed, player.movementSpeed);
        // The shock opens the hatch in reach and puts the player at its TopPos, outside the sewers
        // with the sewer camera off.
        Shock(0.7f);
        Assert.False(player.isInSewers);
        Assert.False(sewerCam.activeSelf);
        Assert.Equal(11, sewerEvents);
        Assert.Equal(new Vector3(1.8f, 0, -0.9f), player.transform.position);

        // Falling from the hatch's top position, the floor edge at x = 2 is the one reached; the
        // respawn goes to the default checkpoint at (1, 0, 1).
        var gravity = player.gravity;
        HangDropOutOfTheWorld(2f);
        Assert.Equal(new Vector3(1, 0, 1), player.transform.position);
        Assert.Equal("Checkpoint_south", global.lastCheckpoint);
        Assert.Equal(gravity, player.gravity); // the drop's heavier fall ends on landing
    }

    [Fact]
    public void Traversal_AFallOutOfTheWorldFromARoofRespawnsWithoutAHeavyLanding()
    {
        EnterTown(() =>
        {
            // The roof spans x = 1.9 to 2.5 with its top at y = 1.5; the player is placed on it
            // from the content callback, after the persistent player exists.
            Box("Roof", new Vector3(2.2f, 0.75f, 0), new Vector3(0.6f, 1.5f, 0.6f));
            player.transform.position = new Vector3(2.2f, 1.5f, 0);
        });
        // With fallHeight lowered to 1, the drop off this 1.5 high roof is far more than enough
        // for an impact, yet the test expects none after a respawn.
        player.fallHeight = 1f;
        int impacts = 0;
        player.OnFallImpact += () => impacts++;
        HangDropOutOfTheWorld(3f);
        // The extra 0.5 s gives a late impact time to fire after the player lands at the
        // checkpoint.
        Engine.RunFor(0.5f);
        Assert.Equal(new Vector3(1, 0, 1), player.transform.position);
        Assert.Equal(0, impacts);
    }

    [Fact]
    public void Traversal_WalkingOffAHighEdgeHangsFromItThenClimbsBack()
    {
        EnterTown(() =>
        {
            // The roof's top is at y = 0.5 and its forward edge at z = 0.3, where the hang should
            // hold the player.
            Box("Roof", new Vector3(0, 0.25f, 0), new Vector3(0.6f, 0.5f, 0.6f));
            player.transform.position = new Vector3(0, 0.5f, 0);
        });
        Engine.SetKey(KeyCode.W, true);
        Assert.True(Engine.RunUntil(() => player.currentPlayerState == MousePlayerController.PlayerState.hanging, 1f));
        Engine.SetKey(KeyCode.W, false);
        Engine.RunFor(0.6f);
        Assert.Equal(0.5f, player.transform.position.y, 3);
        Assert.InRange(player.transform.position.z, 0.3f, 0.32f);
        Assert.True(global.UIMANAGER.gameView.SecondInteractButton.activeSelf);
        // From a hang, Space plays FallCatchClimb at once; ending it by hand returns the player to
        // Normal on the roof top, back inside the edge (z = 0.2 to 0.3).
        Press(KeyCode.Space);
        Assert.True(Playing(Rig(player), "FallCatchClimb"));
        player.animControllerTEMP.OnAutoClimbEnd();
        Engine.RunFor(0.3f);
        Assert.Equal(MousePlayerController.PlayerState.Normal, player.currentPlayerState);
        Assert.Equal(0.5f, player.transform.position.y, 3);
        Assert.InRange(player.transform.position.z, 0.2f, 0.3f);
    }

    [Fact]
    public void Traversal_ATrellisIsClimbedToItsTopAndLeftOverIt()
    {
        EnterTown(() =>
        {
            // The wall spans z = 0.3 to 0.7 and y = 0 to 0.4, and its tag "Treillis" is what the
            // climb looks for.
            var wall = Box("TrellisWall", new Vector3(0, 0.2f, 0.5f), new Vector3(0.6f, 0.4f, 0.4f));
            wall.tag = "Treillis";
            var trellis = wall.AddComponent<Trellis>();
            // The private axis fields are set by parsing these names into each field's own enum
            // type; a name missing from that enum makes Enum.Parse throw.
            foreach (var (axis, local) in new[] { ("Normal", "backward"), ("Right", "right"), ("Up", "up") })
            {
                var f = typeof(Trellis).GetField("targetAxis" + axis, BindingFlags.Instance | BindingFlags.NonPublic);
                f.SetValue(trellis, Enum.Parse(f.FieldType, local));
            }
            // The exit trigger runs along the wall's top near face (y = 0.4, z = 0.29) with the
            // tag "TreillisExit", where the test expects the climb to switch to the top-out clip.
            Zone("TrellisTop", new Vector3(0, 0.4f, 0.29f), new Vector3(0.6f, 0.04f, 0.04f)).tag = "TreillisExit";
        });
        Engine.SetKey(KeyCode.W, true);
        Assert.True(Engine.RunUntil(() => player.WallClimbFound, 1f));
        Engine.SetKey(KeyCode.W, false);
        Assert.True(global.UIMANAGER.gameView.InteractButton.activeSelf);
        Press(KeyCode.Space);
        Assert.True(Playing(Rig(player), "ClimbVineStart"));
        // The reach callback is called by hand after ClimbVineStart starts playing; only then does
        // the player count as climbing.
        player.animControllerTEMP.OnClimbVineReached();
        Assert.True(player.isClimbing);
        Engine.SetKey(KeyCode.W, true);
        Engine.RunFor(1f);
        // One second of W climbing leaves the player partway up, between y = 0.15 and 0.3, before
        // the exit zone starts AutoClimbEnd.
        Assert.InRange(player.transform.position.y, 0.15f, 0.3f);
        Assert.True(Engine.RunUntil(() => Playing(Rig(player), "AutoClimbEnd"), 2f));
        Engine.SetKey(KeyCode.W, false);
        player.animControllerTEMP.OnAutoClimbEnd();
        Engine.RunFor(0.3f);
        Assert.False(player.isClimbing);
        Assert.Equal(0.4f, player.transform.position.y, 3);
        Assert.InRange(player.transform.position.z, 0.3f, 0.4f);
    }

    [Fact]
    public void Traversal_ALowStepIsHoppedAfterAPushAndAutoClimbNeedsNoButton()
    {
        EnterTown(() =>
        {
            // The step is 0.04 high from z = 0.3 to 0.8, and the 0.15 high ledge follows directly
            // from z = 0.8 to 1.0.
            Box("Step", new Vector3(0, 0.02f, 0.55f), new Vector3(0.4f, 0.04f, 0.5f));
            Box("Ledge", new Vector3(0, 0.075f, 0.9f), new Vector3(0.4f, 0.15f, 0.2f));
        });
        // With AutoClimbMode on, the ledge climb below starts without Space.
        player.AutoClimbMode = true;
        Engine.SetKey(KeyCode.W, true);
        Engine.RunFor(0.5f);
        // After 0.5 s of pushing the player is still on the floor; the hop onto the step starts
        // after that and must both start and end within 1 s each.
        Assert.Equal(0f, player.transform.position.y, 3);
        Assert.True(Engine.RunUntil(() => player.isInQuickJumpAnim, 1f));
        Assert.True(Engine.RunUntil(() => !player.isInQuickJumpAnim, 1f));
        Engine.RunFor(0.1f);
        Assert.Equal(0.04f, player.transform.position.y, 3);
        Assert.True(Engine.RunUntil(() => Playing(Rig(player), "AutoClimbEnd"), 2f));
        Engine.SetKey(KeyCode.W, false);
        player.animControllerTEMP.OnAutoClimbEnd();
        Engine.RunFor(0.3f);
        Assert.Equal(0.15f, player.transform.position.y, 3);
    }

    [Fact]
    public void J11_Shock_HitsTheTargetsInReach()
    {
        EletrickProjectileSwitch lever = null, once = null;
        EletrickProjectileBridge bridge = null, blocked = null;
        InteractableStaticProp bin = null;
        InteractablePuzzleGroup puzzle = null;
        SatelliteDishRotator dish = null;
        AnimatorReaction bell = null;
        EnterTown(() =>
        {
            // All targets sit within about 0.2 of the start position so one shock reaches every
            // one of them.
            lever = Target<EletrickProjectileSwitch>("Switch", new Vector3(0.2f, 0.03f, 0));
            lever.isON = false;
            lever.DoOnce = false;
            lever.WIN_Object = new GameObject("SwitchWin");
            lever.LOOSE_Object = new GameObject("SwitchLose");
            once = Target<EletrickProjectileSwitch>("OnceSwitch", new Vector3(-0.14f, 0.03f, 0.14f));
            once.isON = false;
            // A switch with TurnOffAfter set is expected, after its first use, to stay on and no
            // longer be switchable (asserted after the second shock).
            once.TurnOffAfter = 0.5f;
            bridge = Target<EletrickProjectileBridge>("Bridge", new Vector3(-0.2f, 0.03f, 0));
            bridge.InitialRotation = Quaternion.identity;
            bridge.FallenRotation = Quaternion.Euler(90, 0, 0);
            bridge.RotationCurve = Linear;
            bridge.AnimationDuration = 0.5f;
            bridge.LayerFallenAnim = "Default";
            blocked = Target<EletrickProjectileBridge>("BlockedBridge", new Vector3(-0.14f, 0.03f, -0.14f));
            // This bridge cannot rotate, so the shock must leave it not done.
            blocked.SetCanRotate(false);
            bin = Target<InteractableStaticProp>("TrashBin", new Vector3(0, 0.03f, 0.2f));
            bin.animator = bin.gameObject.AddComponent<Animator>();
            // The bin's visual starts on the conductive layer; the test expects layer 0 after the
            // shock.
            bin.visuals = new[] { new GameObject("BinMesh") { layer = PersistentScene.ConductiveLayer } };
            bin.visuals[0].AddComponent<MeshRenderer>();
            // The bin gets energy to give through the town's spawner; the first shock raises
            // ENERGY by one and the second adds nothing.
            bin.MaxEnergy = 2;
            town.EnergySpawner = EnergySpawner();
            puzzle = new GameObject("Puzzle").AddComponent<InteractablePuzzleGroup>();
            // Both fuses are in reach, so one shock lights both and the win trigger's Lua sets
            // FusesOn.
            puzzle.ITC_Elements = new System.Collections.Generic.List<InteractableElement>
            {
                Target<InteractableElement>("Fuse1", new Vector3(0.15f, 0.03f, -0.15f)),
                Target<InteractableElement>("Fuse2", new Vector3(-0.15f, 0.03f, -0.15f)),
            };
            puzzle.dialogTriggerTargetWIN = puzzle.gameObject.AddComponent<DialogueSystemTrigger>();
            puzzle.dialogTriggerTargetWIN.luaCode = "Variable['FusesOn'] = true";
            puzzle.dialogTriggerTargetLOOSE = puzzle.gameObject.AddComponent<DialogueSystemTrigger>();
            var dishTarget = Target<EletrickTarget>("Dish", new Vector3(0, 0.03f, -0.2f));
            dish = dishTarget.gameObject.AddComponent<SatelliteDishRotator>();
            dish.trigger = dishTarget.GetComponent<Collider>();
            dish.VIZ_ball = dish.VIZ_ball2 = dish.gameObject.AddComponent<MeshRenderer>();
            dish.answer = 0.9f;
            dish._answerRange = 0.01f;
            // OnValidate is called here so the dish's turn limits exist before the test uses
            // minAngle and maxAngle.
            dish.OnValidate(); // the turn's ends, as the editor stores them
            dish.SFX_Wrong = "dish_wrong";
            dishTarget.OnShocked.AddListener(dish.OnShocked);
            var bellTarget = Target<EletrickTarget>("Bell", new Vector3(0.14f, 0.03f, 0.14f));
            bell = bellTarget.gameObject.AddComponent<AnimatorReaction>();
            bell.animator = bellTarget.gameObject.AddComponent<Animator>();
            bell.BoolValue = "Ring";
            bell.LinkedVariable = "BellRung";
            // Shocking the bell runs AnimatorReaction.OnUse, which the test expects to set the
            // Ring bool and the BellRung variable.
            bellTarget.OnShocked.AddListener(bell.OnUse);
        });
        Engine.RunFor(1f);
        // Initialize runs by hand after the town has settled for 1 s, so the dish starts from its
        // initialized state before the first shock.
        dish.Initialize();
        Engine.RunFor(0.2f);
        var energy = global.ENERGY;

        // The first shock is expected to stop the dish off its answer (isRotating false, wrong
        // sound played).
        Shock(1f);

        Assert.True(Rig(player).GetBool("Shock"));
        Assert.True(lever.isON && lever.WIN_Object.activeSelf && !lever.LOOSE_Object.activeSelf);
        Assert.InRange(Quaternion.Angle(bridge.transform.rotation, bridge.FallenRotation), 0f, 5f);
        Assert.Equal("Untagged", bridge.tag);
        Assert.False(blocked.done); // a blocked bridge stays where it was, and is saved so
        Assert.Equal(energy + 1, global.ENERGY);
        Assert.Equal(0, bin.visuals[0].layer);
        Assert.True(DialogueLua.GetVariable("FusesOn").asBool);
        Assert.False(dish.isRotating);
        Assert.Contains("dish_wrong", MasterAudio.PlayedSounds);
        Assert.True(bell.animator.GetBool("Ring"));
        Assert.True(DialogueLua.GetVariable("BellRung").asBool);

        // The second shock toggles the reusable lever back off and starts the dish rotating again.
        Shock(1f);
        Assert.False(lever.isON);
        Assert.True(once.isON && !once.CanSwitch); // a switch used once stays as it was left
        Assert.Equal(energy + 1, global.ENERGY);
        Assert.True(dish.isRotating);
        Engine.RunFor(0.3f); // the dish shows the turn its stop is judged on, the angle a win settles at
        // After 0.3 s the dish's rotation must be within 1° of the yaw lerped between its limits
        // by t.
        Assert.InRange(Quaternion.Angle(Quaternion.Euler(0, Mathf.Lerp(dish.minAngle, dish.maxAngle, dish.t), 0), dish.transform.rotation), 0f, 1f);
    }

    [Fact]
    public void Shock_HeldOnASwitchInItsCooldownSwitchesItOnce()
    {
        EletrickProjectileSwitch lever = null;
        EnterTown(() =>
        {
            lever = Target<EletrickProjectileSwitch>("Switch", new Vector3(0.2f, 0.03f, 0));
            lever.isON = false;
            lever.DoOnce = false;
            // A 1 s cooldown outlasts the 0.5 s hold, so holding the button must switch the lever
            // exactly once.
            lever.cooldown = 1f;
        });
        int switched = 0;
        lever.OnSwitched += on => switched++;
        Engine.SetMouseButton(0, true);
        Engine.RunFor(0.5f);
        Engine.SetMouseButton(0, false);
        Engine.RunFor(0.1f);
        Assert.Equal(1, switched);
        Assert.True(lever.isON);
    }

    [Fact]
    public void J12_ElectricMode_SprintsThroughElectricWallsAutoShocksThenCoolsDown()
    {
        InteractableStaticProp bin = null;
        EnterTown(() =>
        {
            // The wall's near face is at z = 0.275 on the electric wall layer, which blocks the
            // normal walk at z = 0.24 to 0.25.
            Box("ElectricWall", new Vector3(0, 0.15f, 0.3f), new Vector3(1, 0.3f, 0.05f), PersistentScene.ElectricWallLayer);
            bin = Target<InteractableStaticProp>("TrashBin", new Vector3(0.5f, 0.03f, 1f));
            bin.animator = bin.gameObject.AddComponent<Animator>();
            town.EnergySpawner = EnergySpawner();
        });
        // With the sprint upgrade bought, electric mode passes through the wall and shocks the bin
        // ahead on its own.
        global.upg_sprint.purchased = true;
        var energy = global.ENERGY;
        Engine.SetKey(KeyCode.W, true);
        Engine.RunFor(0.5f);
        Assert.InRange(player.transform.position.z, 0.24f, 0.25f);

        Press(KeyCode.LeftControl);
        Assert.True(player.ElectrickMode);
        Engine.RunFor(0.5f);
        Engine.SetKey(KeyCode.W, false);
        // Half a second in electric mode carries the player through the wall to z = 1 to 1.15,
        // next to the bin at z = 1.
        Assert.InRange(player.transform.position.z, 1f, 1.15f);
        Assert.True(Engine.RunUntil(() => global.ENERGY > energy, 3f));
        Assert.True(Engine.RunUntil(() => !player.ElectrickMode, 3.5f));
        // Time.time counts from the start of the test's clock, so this range covers the town
        // entry, the walk and the whole electric mode.
        Assert.InRange(Time.time, 4.5f, 5.5f);
        var before = player.transform.position;
        // Back in normal mode, 0.5 s of walking covers 0.45 to 0.55.
        Hold(KeyCode.S, 0.5f);
        Assert.InRange((before - player.transform.position).magnitude, 0.45f, 0.55f);

        // Pressing right after the mode ends does nothing; 2.5 s later a press works again.
        Press(KeyCode.LeftControl);
        Assert.False(player.ElectrickMode);
        Engine.RunFor(2.5f);
        Press(KeyCode.LeftControl);
        Assert.True(player.ElectrickMode);
    }

    [Fact]
    public void ElectricMode_WithoutTheSprintUpgradeIsShorterAndShocksNothing()
    {
        EnterTown(() =>
        {
            // The bin stands at (0.3, 0.03, 0.3), on the path of the forward walk.
            var bin = Target<InteractableStaticProp>("TrashBin", new Vector3(0.3f, 0.03f, 0.3f));
            bin.animator = bin.gameObject.AddComponent<Animator>();
            town.EnergySpawner = EnergySpawner();
        });
        var energy = global.ENERGY;
        Press(KeyCode.LeftControl);
        Hold(KeyCode.W, 1f);
        // The player passes the bin without any energy gain and leaves the mode within another 0.5
        // s.
        Assert.InRange(player.transform.position.z, 1.05f, 1.15f);
        Assert.True(player.ElectrickMode);
        Engine.RunFor(0.5f);
        Assert.False(player.ElectrickMode);
        Assert.Equal(energy, global.ENERGY);
    }

    [Fact]
    public void J13_WireTravel_RidesToTheOtherEndUnlocksItCountsAndSaves()
    {
        WireAnchor near = null, far = null;
        EnterTown(() => (near, far) = Wire(new Vector3(0, 0.05f, 0.2f), new Vector3(1f, 0.05f, 0.2f)));
        // Walking 0.2 s forward puts the player inside the near box's trigger at z = 0.2, which
        // makes it the target anchor with the travel prompt showing.
        Hold(KeyCode.W, 0.2f);
        Engine.RunFor(0.1f);
        Assert.Same(near, player.TargetWireAnchor);
        Assert.True(global.UIMANAGER.gameView.TravelButton.activeSelf);

        Shock(0);
        Assert.True(Engine.RunUntil(() => Playing(near.WireBoxAnimator, "Enter"), 1f));
        near.AnimEnterEnd();
        Assert.Equal(MousePlayerController.PlayerState.inWire, player.currentPlayerState);
        Assert.True(Engine.RunUntil(() => Playing(far.WireBoxAnimator, "Exit"), 1f));
        // The ride must reach the far box's Exit state within about a second of the clock.
        Assert.InRange(Time.time, 0.85f, 1.2f);
        far.AnimExitEnd();
        Engine.RunFor(0.1f);

        Assert.False(near.isWaitingToExit || far.isWaitingToExit); // each box played its animation once: both idle again
        Assert.Equal(MousePlayerController.PlayerState.Normal, player.currentPlayerState);
        Assert.Equal(far.ExitPosition.position, player.transform.position);
        Assert.False(near.IsLocked || far.IsLocked);
        Assert.Equal(1, global.ACHIEVEMENTS.current_stat_wireboxes);
        Assert.True(PixelCrushers.SaveSystem.HasSavedGameInSlot(global.currentSaveSlot));
        // The unlock effect that must be active is a copy whose name begins "FX_Unlock (", not the
        // inactive template.
        Assert.Contains(Engine.AllGameObjects, g => g.name.StartsWith("FX_Unlock (") && g.activeSelf);
    }

    [Fact]
    public void WireTravel_ALockedEndRefusesEntryAndARepeatTripCountsOnce()
    {
        WireAnchor near = null, far = null;
        // The wire is reversed here: the near (unlocked) end is at x = 1, and the locked far end
        // is at the start position, so the first shock is refused.
        EnterTown(() => (near, far) = Wire(new Vector3(1f, 0.05f, 0.2f), new Vector3(0, 0.05f, 0.2f)));
        // Giving the alert key text in language 0 lets the test compare the alert shown with that
        // text.
        global.AlertTable.SetFieldTextForLanguage("alert.lockside", 0, "Locked from this side");
        Hold(KeyCode.W, 0.2f);
        Assert.Same(far, player.TargetWireAnchor);
        Shock();
        Assert.Equal("Locked from this side", DialogueManager.lastAlert);
        Assert.Equal(MousePlayerController.PlayerState.Normal, player.currentPlayerState);
        Assert.False(player.OVERRIDEMOVEMENT);

        // One second walking right reaches the near end at x = 1.
        Hold(KeyCode.D, 1f);
        Assert.Same(near, player.TargetWireAnchor);
        Ride(near, far);
        Assert.False(far.IsLocked);
        // A ride ends at far's exit (0, 0, 0.05); 0.15 s forward re-enters far's box at z = 0.2
        // for the ride back, and the wirebox stat must still read 1.
        Hold(KeyCode.W, 0.15f);
        Ride(far, near);
        Assert.Equal(near.ExitPosition.position, player.transform.position);
        Assert.Equal(1, global.ACHIEVEMENTS.current_stat_wireboxes);
    }

    [Fact]
    public void J14_PushableBlocks_MovesBetweenWaypointsLocksAtADeadEndAndSaves()
    {
        InteractablePushable block = null;
        PushableWaypoint[] points = null;
        EnterTown(() =>
        {
            block = new GameObject("Pushable").AddComponent<InteractablePushable>();
            // The three waypoints sit at z = 0.4, 0.8 and 1.2 under the block; only the first has
            // a top target and the last is a dead end.
            points = new[] { 0.4f, 0.8f, 1.2f }.Select((z, i) =>
            {
                var w = new GameObject("Waypoint" + i).AddComponent<PushableWaypoint>();
                w.transform.SetParent(block.transform, false);
                w.transform.position = new Vector3(0, 0, z);
                return w;
            }).ToArray();
            points[0].topTarget = points[1];
            points[2].DeadEnd = true;
            // Reaching the middle waypoint sets BlockOnMiddle, and leaving it clears the variable
            // again.
            points[1].updateDialogueLuaVariable = true;
            points[1].LinkedVariable = "BlockOnMiddle";
            block.waypoints = points;
            block._currentWaypoint = points[0];
            block.speed = 20f;
            block.Visual = Box("Crate", new Vector3(0, 0, 0.4f), new Vector3(0.2f, 0.3f, 0.2f)).transform;
            // Raising the collider's center by 0.15 makes the 0.3 high crate rest on the floor at
            // y = 0 to 0.3.
            block.Visual.GetComponent<BoxCollider>().center = new Vector3(0, 0.15f, 0);
            CollisionEventsListener Side(string name, Vector3 offset, Vector3 size)
            {
                var side = Box(name, block.Visual.position + offset, size);
                side.transform.SetParent(block.Visual, true);
                side.GetComponent<Collider>().isTrigger = true;
                // A kinematic rigidbody on each side trigger lets it report trigger contacts with
                // the player while moving with the crate.
                side.AddComponent<Rigidbody>().isKinematic = true;
                return side.AddComponent<CollisionEventsListener>();
            }
            block.bottom = Side("Bottom", new Vector3(0, 0.05f, -0.15f), new Vector3(0.2f, 0.1f, 0.1f));
            block.top = Side("Top", new Vector3(0, 0.05f, 0.15f), new Vector3(0.2f, 0.1f, 0.1f));
            block.left = Side("Left", new Vector3(-0.15f, 0.05f, 0), new Vector3(0.1f, 0.1f, 0.2f));
            block.right = Side("Right", new Vector3(0.15f, 0.05f, 0), new Vector3(0.1f, 0.1f, 0.2f));
            var saver = block.gameObject.AddComponent<PixelCrushers.ITCPushableSaver>();
            saver.key = "Pushable_South1";
            saver.pushable = block;
            var lever = Target<EletrickProjectileSwitch>("Lever", new Vector3(0.45f, 0.03f, 0.67f));
            lever.isON = false;
            var rewire = lever.gameObject.AddComponent<PushableWaypointModifier>();
            rewire.linkedSwitch = lever;
            // When the lever is on, the middle waypoint's top direction points to the last
            // waypoint.
            rewire.waypoints = new[] { new TargetWaypoint { waypoint = points[1], direction = waypointDirection.top, ON_waypoint = points[2] } };
        });
        // Walking 0.4 s reaches the crate's bottom side, and the shock pushes the block from the
        // first waypoint to the middle one.
        Hold(KeyCode.W, 0.4f);
        Shock();
        Assert.Equal(new Vector3(0, 0, 0.8f), block.Visual.position);
        Assert.True(DialogueLua.GetVariable("BlockOnMiddle").asBool);

        // The middle waypoint has no top target yet, so pushing again leaves the block where it
        // is.
        Hold(KeyCode.W, 0.5f);
        Shock();
        Assert.Equal(new Vector3(0, 0, 0.8f), block.Visual.position);
        // Stepping right brings the lever within reach; the shock turns it on and rewires the
        // middle waypoint.
        Hold(KeyCode.D, 0.25f);
        Shock();
        Assert.Same(points[2], points[1].topTarget);
        // Back behind the crate, the push now reaches the dead end, which is expected to lock the
        // block and clear BlockOnMiddle.
        Hold(KeyCode.A, 0.25f);
        Shock();
        Assert.Equal(new Vector3(0, 0, 1.2f), block.Visual.position);
        Assert.True(block.Locked);
        Assert.False(DialogueLua.GetVariable("BlockOnMiddle").asBool);

        Hold(KeyCode.W, 0.5f);
        Shock();
        Assert.Equal(new Vector3(0, 0, 1.2f), block.Visual.position);
        // The stored data under the saver's key is expected to hold the locked flag and waypoint
        // index 2, the last waypoint.
        var saved = PixelCrushers.SaveSystem.storer.RetrieveSavedGameData(global.currentSaveSlot).GetData("Pushable_South1");
        var data = PixelCrushers.SaveSystem.Deserialize<PixelCrushers.ITCPushableSaver.PushableData>(saved);
        Assert.True(data.locked);
        Assert.Equal(2, data.currentWaypoint);
    }

    [Fact]
    public void J15_Zones_RegistersTheTownShowsItsTitleSetsCheckpointsAndPlaysItsMusic()
    {
        CanvasGroup title = null;
        // StoryFlag 3 is set before entering, and the title test relies on it to show the zone
        // title.
        DialogueLua.SetVariable("StoryFlag", 3);
        EnterTown(() =>
        {
            ZonePlaylists();
            title = town.zoneEnterCanvas;
            // With the threshold at 0.1, standing on the 0.15 high ledge counts as a roof for the
            // music, while the floor at 0 does not.
            town.musicYTreshold = 0.1f;
            // The checkpoint trigger lies in front of the ledge at z = 0.15, so the climb walk
            // passes through it.
            Zone("Checkpoint_fountain", new Vector3(0, 0.05f, 0.15f), new Vector3(0.3f, 0.1f, 0.05f)).AddComponent<TriggerCheckpoint>();
            Box("Ledge", new Vector3(0, 0.075f, 0.4f), new Vector3(0.4f, 0.15f, 0.2f));
            // The exit trigger past the ledge fires only for the Player tag and saves
            // Checkpoint_southExit through SaveLastCheckpoint.
            var exit = Zone("ZoneExit", new Vector3(0, 0.05f, 0.9f), new Vector3(0.4f, 0.1f, 0.1f)).AddComponent<DialogueSystemTrigger>();
            exit.trigger = DialogueSystemTriggerEvent.OnTriggerEnter;
            exit.condition.acceptedTags = new[] { "Player" };
            var save = exit.gameObject.AddComponent<SaveLastCheckpoint>();
            save.checkpoint = "Checkpoint_southExit";
            exit.onExecute.AddListener(save.OnExitNeighboorHood);
        });
        Assert.Same(town, global._neighborhoodManager);
        Assert.Equal(TownZone.South, global.CurrentZone);
        Assert.Equal("Checkpoint_south", global.lastCheckpoint);
        Assert.Equal("SouthIntro", ZoneSong());
        Engine.RunFor(2f);
        // After about 2 s the title is shown almost fully opaque; 2.5 s later it is hidden and the
        // intro counts as done.
        Assert.True(title.gameObject.activeSelf && title.alpha > 0.9f);
        Engine.RunFor(2.5f);
        Assert.False(title.gameObject.activeSelf);
        Assert.True(player.neighbIntroDone);

        // Ending the intro song moves the music to the loop playlist's ground track.
        PlaylistController.Instances.First(c => c.CurrentSong != null).EndCurrentSong();
        Assert.Equal("SouthGround", ZoneSong());
        ClimbLedgeAhead();
        Assert.Equal("Checkpoint_fountain", global.lastCheckpoint);
        Engine.RunFor(0.3f);
        Assert.Equal("SouthRoof", ZoneSong());
        Engine.SetKey(KeyCode.W, true);
        // Walking off the ledge to the exit trigger sets isBetweenNeibghs, and the song returns to
        // ground.
        Assert.True(Engine.RunUntil(() => player.isBetweenNeibghs, 2f));
        Engine.SetKey(KeyCode.W, false);
        Assert.Equal("SouthGround", ZoneSong());
        Assert.Equal("Checkpoint_southExit", global.lastCheckpoint);
        Assert.True(PixelCrushers.SaveSystem.HasSavedGameInSlot(global.currentSaveSlot));
        // After another 1.6 s the loop playlist is expected to be paused and the player's movement
        // overridden.
        Engine.RunFor(1.6f);
        Assert.True(PlaylistController.Instances.First(c => c.PlaylistName == "playlist_SOUTH_LOOP").IsPaused);
        Assert.True(player.OVERRIDEMOVEMENT);
    }

    [Fact]
    public void Zones_ATownWithoutFadeOrRevealShowsNoOverlayNorTitleAndKeepsTheCheckpoint()
    {
        CanvasGroup title = null;
        // The checkpoint is written from the content callback, after the manager fields are set,
        // and the test expects it to survive the town's startup.
        EnterTown(() => { town.doFade = false; title = town.zoneEnterCanvas; global.lastCheckpoint = "Checkpoint_east"; }, revealed: false);
        Engine.RunFor(1f);
        Assert.False(town.fadeRoot.activeSelf);
        Assert.False(title.gameObject.activeSelf);
        Assert.False(player.neighbIntroDone);
        Assert.Equal("Checkpoint_east", global.lastCheckpoint);
    }

    [Fact]
    public void Zones_APauseBeforeTheTitleShowsCancelsIt()
    {
        CanvasGroup title = null;
        DialogueLua.SetVariable("StoryFlag", 3);
        EnterTown(() => title = town.zoneEnterCanvas);
        // Pausing 0.2 s after entering, before the title would show, and resuming a second later
        // must leave the title hidden 2 s on.
        Engine.RunFor(0.2f);
        Press(KeyCode.Escape);
        Assert.Equal(PlayerGlobalData.GameState.Pause, global.GAMESTATE);
        Engine.RunFor(1f);
        global.UIMANAGER.HidePause();
        Engine.RunFor(2f);
        Assert.False(title.gameObject.activeSelf);
    }

    [Fact]
    public void Music_PastEastsKidiveIntroTheCompletionTrackPlaysOnRoofsToo()
    {
        // With StoryFlag 5, the completion track is expected after the intro, both on the ground
        // and on the ledge above the threshold.
        DialogueLua.SetVariable("StoryFlag", 5);
        EnterTown(() =>
        {
            ZonePlaylists();
            town.musicYTreshold = 0.1f;
            Box("Ledge", new Vector3(0, 0.075f, 0.4f), new Vector3(0.4f, 0.15f, 0.2f));
        }, scene: "GYM_EAST", zone: TownZone.East);
        Assert.Equal("EastIntro", ZoneSong());
        PlaylistController.Instances.First(c => c.CurrentSong != null).EndCurrentSong();
        Assert.Equal("EastComplete", ZoneSong());
        ClimbLedgeAhead();
        Engine.RunFor(0.3f);
        Assert.Equal("EastComplete", ZoneSong());
    }
}
