/*
 * Tests the minigame framework by driving the player's own inputs. MinigameTest builds the
 * persistent scene and enters a South town loaded additively. It writes the spirit's conversation
 * into the Dialogue System master database and offers builders (spirits, bystanders, shock
 * targets, prefabs, trigger zones) that set objects up and then fill their remaining serialized
 * references through Fill and Make. The player helpers move the player's transform, set keys and
 * mouse buttons and step the engine, so each game reacts as it would to real input. MinigameTests
 * covers starting, following, the objective, the music, the exit and cancelling, the bystanders'
 * lines, objective zone priority, language changes, the Lost game and the number dial.
 */
using System;
using System.Linq;
using System.Reflection;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;
using static SceneData;

// The towns' minigame content as their scenes hold it: a spirit (SpiritFragment + its Minigame + Usable) whose
// conversation starts, cancels and restarts the game through the Lua functions, with the town objects it uses.
public abstract class MinigameTest : EngineTest
{
    /// <summary>
    /// Every usable or shockable object the builders create is put on this layer.
    /// </summary>
    protected const int Interactable = PersistentScene.InteractableLayer;
    protected readonly PlayerGlobalData G;
    protected readonly MousePlayerController Player;
    protected readonly UI_MinigameObjective Objective;
    /// <summary>
    /// One text table, given to every TextTable field that Make fills.
    /// </summary>
    protected readonly TextTable Texts = ScriptableObject.CreateInstance<TextTable>();
    /// <summary>
    /// An inactive root, so the templates made under it stay inactive in the scene until they are
    /// cloned.
    /// </summary>
    readonly GameObject prefabs;

    protected MinigameTest()
    {
        PersistentScene.Build();
        Engine.Step();
        G = PersistentScene.Global;
        Player = G.PLAYER;
        Player.ShockMeleeRadius = 0.15f; // the shock's reach as the scene sets it
        Objective = G.UIMANAGER.gameView.minigameObjective;
        EnterTown();
        prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        // A fixed seed makes any use of UnityEngine.Random repeat the same way from run to run.
        UnityEngine.Random.InitState(7);
        // The spirit's conversation: 1/2 show the game's own UI and start it (4), 3 is talking while it runs, 10 the
        // cancel request, 11 the restart request (13), 12 the win line.
        Entry("Spirit", 1, "", "SendMessage(ShowUniqueMinigameUI)", "", 4);
        Entry("Spirit", 2, "", "SendMessage(ShowUniqueMinigameUI)", "", 4);
        Entry("Spirit", 4, "StartMinigame()");
        Entry("Spirit", 3);
        Entry("Spirit", 10, "CancelMinigame()");
        Entry("Spirit", 11, "", "SendMessage(ShowUniqueMinigameUI)", "", 13);
        Entry("Spirit", 13, "RestartMinigame(); StartMinigame()");
        Entry("Spirit", 12, "Variable['WinTalk'] = true");
        Press(KeyCode.W); // the player plays on the keyboard: its first press only switches the prompts to it
        Engine.Step();
        Player.transform.position = Vector3.zero; // back where that step walked from
        Engine.Step();
    }

    // The town the games are played in, entered as the game enters a town: its floor and its neighborhood (the games
    // read its exit colliders; its start hides the tracking visual), loaded additively, the enter-scene event ending the load.
    void EnterTown()
    {
        // Registered under the scene's name, so the additive LoadScene below runs this builder.
        Engine.SetSceneBuilder("GYM_SOUTH", () =>
        {
            var floor = new GameObject("Floor");
            floor.transform.position = new Vector3(0, -0.5f, 0);
            floor.AddComponent<BoxCollider>().size = new Vector3(200, 1, 200);
            var town = new GameObject("South").AddComponent<NeighborhoodManager>();
            town.zone = TownZone.South;
            town.Checkpoint_default = new GameObject("Checkpoint_south").transform;
            town.fadeRoot = new GameObject("Fade");
            town.fadeGroup = town.fadeRoot.AddComponent<CanvasGroup>();
            town.zoneEnterCanvas = new GameObject("ZoneTitle").AddComponent<CanvasGroup>();
            town.zoneEnterCanvas.gameObject.SetActive(false);
            // The false asks for a plain Transform, not a RectTransform.
            town.TrackVisualPrefab = Child(town, "TrackVisual", false);
            town.lineAnim = town.TrackVisualPrefab.AddComponent<Animator>();
            town.particles = town.TrackVisualPrefab.AddComponent<ParticleSystem>();
        });
        UnityEngine.SceneManagement.SceneManager.LoadScene("GYM_SOUTH", UnityEngine.SceneManagement.LoadSceneMode.Additive);
        Engine.Step();
        // The enter-scene event is raised directly to end the load, then 0.2 s lets the town
        // start.
        G.loadEnterSceneEND();
        Engine.RunFor(0.2f);
    }

    // An entry of the named conversation: its script, its sequence, its condition and the entries it links to.
    protected DialogueEntry Entry(string title, int id, string script = "", string seq = "", string cond = "", params int[] next)
    {
        var m = DialogueManager.masterDatabase;
        var c = m.GetConversation(title);
        // The conversation is created on first use with the next id, so the first title in an
        // empty database gets id 1.
        if (c == null) m.conversations.Add(c = new Conversation { id = m.conversations.Count + 1, Title = title });
        var e = c.GetDialogueEntry(id);
        // An existing entry is reused: its script, sequence and condition are replaced, but the
        // links in next are added to the ones it already has.
        if (e == null) c.dialogueEntries.Add(e = new DialogueEntry { id = id, conversationID = c.id });
        e.userScript = script; e.Sequence = seq; e.conditionsString = cond;
        foreach (var n in next) e.outgoingLinks.Add(new Link(c.id, id, c.id, n));
        return e;
    }

    /// <summary>
    /// Language 0 unless another index is given.
    /// </summary>
    protected static void Say(TextTable table, string key, string text, int language = 0) => table.SetFieldTextForLanguage(key, language, text);

    // A spirit standing at pos with its minigame T; set fills the serialized fields the scene gives it.
    protected T Spirit<T>(Vector3 pos, Action<T> set = null) where T : Minigame
    {
        T game = null;
        Engine.Build(() =>
        {
            var go = new GameObject("Spirit " + typeof(T).Name) { layer = Interactable };
            go.transform.position = pos;
            var col = go.AddComponent<SphereCollider>();
            col.radius = 0.05f;
            var sf = go.AddComponent<SpiritFragment>();
            game = go.AddComponent<T>();
            sf.SpiritDialogue = "Spirit";
            sf._miniGame = game;
            sf._spiritState = SpiritFragment.SpiritState.Idle;
            sf.TriggerCollider = col;
            sf.usable = go.AddComponent<Usable>();
            // Pressing Interact on the spirit starts its conversation, named by SpiritDialogue.
            sf.usable.onUse.AddListener(sf.StartConversation);
            sf._kibblinAnimationController = Child(go, "Kibblin").AddComponent<KibblinAnimationController>();
            // These match the cancel (10) and restart (11) entries the constructor writes.
            game.CancelMinigameDialogueID = 10;
            game.RestartMinigameDialogueID = 11;
            Fill(sf._kibblinAnimationController);
            Fill(sf);
            // set runs before Fill(game), and Fill only fills empty fields, so whatever set
            // assigns is kept.
            set?.Invoke(game);
            Fill(game);
        });
        return game;
    }

    // A bystander of the game (a friend, a coach) whose conversation is dialogue.
    protected MinigameActor Actor(Minigame game, string name, Vector3 pos, string dialogue = "Friend")
    {
        MinigameActor a = null;
        Engine.Build(() =>
        {
            var go = new GameObject(name) { layer = Interactable };
            go.transform.position = pos;
            a = go.AddComponent<MinigameActor>();
            a.PartOfMinigame = game;
            a.Dialogue = dialogue;
            // The conversation used when the player is busy with another game.
            a.PlayerBusyDialogue = "Busy";
            a.MainCollider = go.AddComponent<SphereCollider>();
            a._usable = go.AddComponent<Usable>();
            Fill(a);
        });
        return a;
    }

    protected static Transform Point(Vector3 pos, string name = "Point")
    {
        var t = new GameObject(name).transform;
        t.position = pos;
        return t;
    }

    // A shockable object (its collider on the shock layer) at pos.
    protected T Target<T>(string name, Vector3 pos, GameObject parent = null) where T : EletrickTarget
    {
        T t = null;
        Engine.Build(() =>
        {
            var go = new GameObject(name) { layer = Interactable };
            // Parented without keeping the world position; the position is then set in world
            // space.
            if (parent != null) go.transform.SetParent(parent.transform, false);
            go.transform.position = pos;
            go.AddComponent<SphereCollider>().radius = 0.02f;
            t = go.AddComponent<T>();
            Fill(t);
        });
        return t;
    }

    // A prefab asset: a template kept out of the scene, cloned by Instantiate.
    protected GameObject Prefab(string name, bool shockable = false)
    {
        var go = Child(prefabs, name);
        if (shockable)
        {
            go.layer = Interactable;
            go.AddComponent<SphereCollider>().radius = 0.02f;
            go.AddComponent<EletrickTarget>();
            // Shockable templates get a Mesh child with a renderer.
            Child(go, "Mesh").AddComponent<MeshRenderer>();
        }
        return go;
    }

    // An exit zone: a trigger box the player walks into.
    protected CollisionEventsListener Zone(Vector3 pos, float size = 0.2f)
    {
        CollisionEventsListener l = null;
        Engine.Build(() =>
        {
            var go = new GameObject("Exit");
            go.transform.position = pos;
            var box = go.AddComponent<BoxCollider>();
            box.size = Vector3.one * size;
            box.isTrigger = true;
            // A kinematic Rigidbody without gravity lets the trigger report contacts while it
            // stays where it is placed.
            var rb = go.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            rb.useGravity = false;
            l = go.AddComponent<CollisionEventsListener>();
        });
        return l;
    }

    // ---- the player's part ----
    // Walks up to the usable until the selector picks it (from the player's side, else from another), and presses Interact.
    protected void Use(Usable u)
    {
        Assert.True(Engine.RunUntil(() => Player.selector.isActiveAndEnabled, 2)); // off for 1 s after a conversation
        var side = Player.transform.position - u.transform.position;
        side.y = 0;
        // Starts from the angle of the player's side of the usable on the ground plane, or 0 when
        // the player stands on it.
        var first = side.sqrMagnitude > 0.0001f ? Mathf.Atan2(side.z, side.x) : 0;
        // Tries up to eight directions 45° apart, and in each one steps the radius down by 0.05
        // from 1.2 toward 0.1, one engine step per spot, until the selector picks the usable.
        for (int d = 0; d < 8 && Player.selector.CurrentUsable != u; d++)
        {
            var dir = new Vector3(Mathf.Cos(first + d * Mathf.PI / 4), 0, Mathf.Sin(first + d * Mathf.PI / 4));
            for (float r = 1.2f; r >= 0.1f && Player.selector.CurrentUsable != u; r -= 0.05f)
                WalkTo(new Vector3(u.transform.position.x, 0, u.transform.position.z) + dir * r, 0);
        }
        Assert.True(Player.selector.CurrentUsable == u, $"out of reach: {u.name} at {u.transform.position}; player {Player.transform.position} selects {Player.selector.CurrentUsable?.name}");
        // Space is the Interact key: pressed for one step, then released for one.
        Engine.SetKey(KeyCode.Space, true);
        Engine.Step();
        Engine.SetKey(KeyCode.Space, false);
        Engine.Step();
    }
    protected void Talk(Minigame game) => Use(game._SpiritFragment.usable);

    protected void WalkTo(Vector3 pos, float seconds = 0.1f)
    {
        Player.transform.position = pos;
        if (seconds > 0) Engine.RunFor(seconds); else Engine.Step();
    }

    protected void Press(KeyCode key)
    {
        Engine.SetKey(key, true);
        Engine.Step();
        Engine.SetKey(key, false);
        // 0.15 s after release so the input is handled before the next press.
        Engine.RunFor(0.15f);
    }

    // The music playlist playing the named song.
    protected static DarkTonic.MasterAudio.PlaylistController Song(string name)
        => DarkTonic.MasterAudio.PlaylistController.Instances.FirstOrDefault(p => p.CurrentSong?.songName == name);

    // Presses the Shock input (the left mouse button) once the last shock's cooldown is over, until the player shocks.
    protected void Shock()
    {
        // Waits up to 1 s for the cooldown, then up to 0.2 s for canShock to drop, which shows
        // that the shock happened.
        Assert.True(Engine.RunUntil(() => Player.canShock, 1));
        Engine.SetMouseButton(0, true);
        Assert.True(Engine.RunUntil(() => !Player.canShock, 0.2f), "the player did not shock");
        Engine.SetMouseButton(0, false);
    }
    protected void ShockAt(Component target)
    {
        // Stands 0.05 behind the target on z, within the 0.15 shock reach set in the constructor.
        WalkTo(target.transform.position + new Vector3(0, 0, -0.05f), 0.05f);
        Shock();
        Engine.Step();
    }

    protected static string Progress(UI_MinigameObjective o) => o.TMP_Progress.text;

    // Scene references a component's serialized fields hold and the test leaves to the scene: a child object
    // with that component (game components filled in turn), the shared text table, the player.
    protected void Fill(Component c, int depth = 0) =>
        SceneData.Fill(c, AboveEngine, f => f.GetCustomAttributes(true).Any(a => a is HideInInspector) ? null : Make(f.FieldType, c, f.Name, depth));

    /// <summary>
    /// Checked in order: a GameObject or Transform field named "Pivot" gets a new child "Pivot",
    /// text tables get Texts, concrete ScriptableObjects get a fresh instance, and fields of any
    /// other non-Component type stay empty.
    /// </summary>
    object Make(Type type, Component owner, string name, int depth)
    {
        if (type == typeof(GameObject)) return Child(owner.gameObject, name);
        if (type == typeof(Transform)) return Child(owner.gameObject, name).transform;
        if (type == typeof(TextTable)) return Texts;
        if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) return ScriptableObject.CreateInstance(type);
        if (!typeof(Component).IsAssignableFrom(type)) return null;
        // Any field that can hold the player controller gets the scene's player.
        if (type.IsAssignableFrom(typeof(MousePlayerController))) return Player;
        // A field of the owner's own type or a base type gets the owner itself, except for a plain
        // Component field.
        if (type.IsAssignableFrom(owner.GetType()) && type != typeof(Component)) return owner;
        var own = owner.GetComponent(type);
        // Transform is skipped here because every object has one, so it would fill every
        // Component-typed field.
        if (own != null && !(own is Transform)) return own;
        if (typeof(Minigame).IsAssignableFrom(type) || type == typeof(SpiritFragment))
            return owner.transform.parent?.GetComponentsInParent<Component>(true).FirstOrDefault(type.IsInstanceOfType);
        // Collider is abstract, so a box collider stands in for it.
        if (type == typeof(Collider)) type = typeof(BoxCollider);
        // depth stops the recursion: fields of the owner are filled at depth 0 and 1, and at depth
        // 2 no new component is created.
        if (type.IsAbstract || type.IsInterface || type == typeof(SpiritBox) || depth > 1) return null;
        var comp = Child(owner.gameObject, name).AddComponent(type);
        // Only the game's own components get their fields filled in turn.
        if (type.Assembly == typeof(Minigame).Assembly) Fill(comp, depth + 1);
        return comp;
    }
}

public class MinigameTests : MinigameTest
{
    [Fact]
    public void J30_Framework_StartFollowObjectiveMusicExitCancel()
    {
        // The objective's title and goal keys, both shown once the game starts.
        Say(Objective.objectiveTable, "mg.title", "Kicatch");
        Say(Objective.objectiveTable, "mg.goal", "Bring Kicatch home");
        G.MUSIC.KibblinPuzzle = "kibblin puzzle";
        var exit = Zone(new Vector3(3, 0, 0));
        var game = Spirit<Minigame>(new Vector3(0.5f, 0, 0), g =>
        {
            g.SpiritFollowPlayer = true; g.showObjective = true; g.KeyTitle = "mg.title"; g.KeyObjective = "mg.goal";
            g.hideProgress = false; g.currentProgress = "0/3"; g.PlayerSpeedMultiplier = 0.5f; g.autoStartOnGameStart = true;
            g.MinigamesColliders = new[] { exit };
        });
        var spirit = game._SpiritFragment;
        Engine.Step();
        // The game's exit colliders stay inactive until it starts.
        Assert.False(exit.gameObject.activeSelf);

        Talk(game);
        Assert.Same(game, G.currentMinigame);
        Assert.Equal(SpiritFragment.SpiritState.Started, spirit._spiritState);
        Assert.True(Objective.gameObject.activeSelf);
        Assert.Equal(("Kicatch", "Bring Kicatch home", "0/3"), (Objective.TMP_Title.text, Objective.TMP_objective.text, Progress(Objective)));
        // The speed multiplier set on the game applies to the player while it runs.
        Assert.Equal(0.5f, Player.MinigameOverrideSpeed);
        Assert.True(exit.gameObject.activeSelf);

        // Three seconds let the following spirit catch up with the player.
        Engine.RunFor(3f);
        // Distance walked in 0.5 s of holding W.
        float Walked()
        {
            var from = Player.transform.position;
            Engine.SetKey(KeyCode.W, true);
            Engine.RunFor(0.5f);
            Engine.SetKey(KeyCode.W, false);
            return Vector3.Distance(from, Player.transform.position);
        }
        Assert.True(game.isFollowingPlayer);
        Assert.True(Vector3.Distance(spirit.transform.position, Player.transform.position) < 0.3f);
        Assert.Equal(1f, Song("kibblin puzzle").PlaylistVolume, 2);
        var slow = Walked();

        Lua.Run("RefreshObjective('1/3')");
        Assert.Equal("1/3", Progress(Objective));

        // Crouching while the game ends leaves the player at crouch speed afterwards.
        Engine.SetKey(KeyCode.LeftShift, true); // crouched as the game ends: crouch speed after it
        Engine.RunFor(0.3f);
        WalkTo(exit.transform.position, 0.2f);
        Assert.Equal(Player.crouchSpeed, Player.movementSpeed, 3);
        Engine.SetKey(KeyCode.LeftShift, false);
        Assert.Null(G.currentMinigame);
        Assert.False(Objective.gameObject.activeSelf);
        Assert.Equal(1f, Player.MinigameOverrideSpeed);
        Assert.Equal(SpiritFragment.SpiritState.Idle, spirit._spiritState);
        Assert.False(exit.gameObject.activeSelf);
        Engine.RunFor(1.5f);
        // With the 0.5 multiplier gone, the same half second covers twice the distance: 2 × slow.
        Assert.Equal(2 * slow, Walked(), 3);
        Assert.Equal(spirit.startPosition, spirit.transform.position);
        Assert.True(spirit.usable.enabled);
        Assert.Null(Song("kibblin puzzle"));
    }

    // A bystander's line depends on the story, on the game's state and on which game runs; an interruptible
    // game in the way is stopped.
    [Fact]
    public void MinigameActor_OnUse_PicksTheLineByGameState()
    {
        Entry("Friend", 1, "Variable['Line'] = 'first'");
        Entry("Friend", 4, "Variable['Line'] = 'again'");
        Entry("Friend", 5, "Variable['Line'] = 'during'");
        Entry("Friend", 6, "Variable['Line'] = 'after north'");
        Entry("Busy", 1, "Variable['Line'] = 'busy'");
        var game = Spirit<Minigame>(new Vector3(0.5f, 0, 0));
        // The other game can be interrupted, so a bystander's use can stop it.
        var other = Spirit<Minigame>(new Vector3(-2f, 0, 0), g => g.CanBeInterupted = true);
        var friend = Actor(game, "Friend", new Vector3(1, 0, 0));
        var stranger = Actor(other, "Stranger", new Vector3(-1, 0, 0));
        // Entries 4, 5 and 6 are the already-talked, during-game and after-North lines; entry 1 is
        // the first line.
        friend.AlreadyTalkedToDialogueEntry = 4; friend.MinigameDialogueEntry = 5; friend.AfterNorthEntry = 6;
        Engine.Step();
        string Line(MinigameActor a) { Use(a._usable); return DialogueLua.GetVariable("Line").asString; }

        Assert.Equal("first", Line(friend));
        // Once the spirit has been talked to, the friend switches from entry 1 to entry 4.
        game._SpiritFragment.alreadyTalkedOnce = true;
        Assert.Equal("again", Line(friend));
        Talk(game);
        Assert.Equal("during", Line(friend));
        // The stranger's game is not the one running, so it answers from the Busy conversation.
        Assert.Equal("busy", Line(stranger));

        game.CancelMinigame();
        Talk(other);
        Assert.Same(other, G.currentMinigame);
        // Using the friend stops the interruptible game that runs, and the friend gives its
        // already-talked line.
        Assert.Equal("again", Line(friend));
        Assert.Null(G.currentMinigame);
        Assert.Equal(SpiritFragment.SpiritState.Idle, other._SpiritFragment._spiritState);
        // At story flag 6 the after-North entry wins over the already-talked one.
        DialogueLua.SetVariable("StoryFlag", 6);
        Assert.Equal("after north", Line(friend));
    }

    MinigameObjectiveZone ObjectiveZone(Minigame game, Vector3 pos, float size, int priority)
    {
        MinigameObjectiveZone z = null;
        Engine.Build(() =>
        {
            var go = new GameObject("Zone " + priority);
            go.transform.position = pos;
            var box = go.AddComponent<BoxCollider>();
            box.size = Vector3.one * size;
            box.isTrigger = true;
            z = go.AddComponent<MinigameObjectiveZone>();
            z.TargetMinigame = game;
            z.priority = priority;
        });
        return z;
    }

    // Two started games that can be interrupted: the zone of higher priority takes the objective while the
    // player is in it, and the other's comes back when the player steps out of it.
    [Fact]
    public void ObjectiveZone_HigherPriorityTakesTheObjective_AndGivesItBack()
    {
        foreach (var k in new[] { "a", "b", "c" }) Say(Objective.objectiveTable, k, "Game " + k);
        Minigame Game(string key, float x) => Spirit<Minigame>(new Vector3(x, 0, 2), g =>
        {
            g.CanBeInterupted = true; g.showObjective = true; g.KeyTitle = key; g.KeyObjective = key;
        });
        // Game a at x = 0 and b at x = 1: a's zone is 3 wide around the origin with priority 1,
        // b's is 0.5 wide around x = 1 with priority 2.
        var a = Game("a", 0); var b = Game("b", 1);
        ObjectiveZone(a, Vector3.zero, 3, 1);
        var zb = ObjectiveZone(b, new Vector3(1, 0, 0), 0.5f, 2);
        // b starts as Started from save data, without talking to its spirit.
        b._SpiritFragment.RestoreKibblinStateFromSave((int)SpiritFragment.SpiritState.Started, true, false);
        Engine.RunFor(1.2f);
        Talk(a);
        Assert.Equal("Game a", Objective.TMP_Title.text);

        // x = 1 is inside both zones, and b's priority of 2 is higher.
        WalkTo(new Vector3(1, 0, 0));
        Assert.Same(b, G.currentMinigame);
        Assert.Equal("Game b", Objective.TMP_Title.text);
        // x = −0.5 is outside b's zone (0.75 to 1.25) but inside a's (−1.5 to 1.5).
        WalkTo(new Vector3(-0.5f, 0, 0));
        Assert.Same(a, G.currentMinigame);
        Assert.True(Objective.gameObject.activeSelf);
        Assert.Equal("Game a", Objective.TMP_Title.text);
        Assert.False(zb.isShowing);

        // A game with no zone of its own runs: stepping out of a's zone leaves its objective up.
        a.CancelMinigame();
        var c = Game("c", -1);
        Talk(c);
        // x = −2.5 is outside a's zone.
        WalkTo(new Vector3(-2.5f, 0, 0));
        Assert.True(Objective.gameObject.activeSelf);
        Assert.Equal("Game c", Objective.TMP_Title.text);
    }

    [Fact]
    public void Objective_FollowsTheLanguage()
    {
        // The title in languages 1 and 2.
        Say(Objective.objectiveTable, "t", "Kicatch", 1);
        Say(Objective.objectiveTable, "t", "Kiattrape", 2);
        foreach (var k in new[] { "questjournal", "notes", "settings" }) Say(G.UIMANAGER.pauseView.tableSettings, k, k);
        var game = Spirit<Minigame>(new Vector3(0.5f, 0, 0), g => { g.showObjective = true; g.KeyTitle = "t"; g.KeyObjective = "t"; });
        Engine.Step();
        Talk(game);
        // The language 1 text is shown at the start, and switching to French shows the language 2
        // text for both title and objective.
        Assert.Equal("Kicatch", Objective.TMP_Title.text);
        Engine.Step();
        G.LOCALIZATION.currentLanguage = LocalizationManager.languages.fr;
        G.LOCALIZATION.OnLanguageChanged();
        Assert.Equal(("Kiattrape", "Kiattrape"), (Objective.TMP_Title.text, Objective.TMP_objective.text));
    }

    [Fact]
    public void J37_Lost_WonWhenTheTargetLocationIsReached()
    {
        // The target at x = 4, the exit at x = −3.
        var target = Zone(new Vector3(4, 0, 0));
        var exit = Zone(new Vector3(-3, 0, 0));
        var game = Spirit<Minigame_Lost>(new Vector3(0.5f, 0, 0), g =>
        {
            g.TargetLocation = target; g.MinigamesColliders = new[] { exit }; g.WinMinigameDialogueID = 12;
        });
        Engine.Step();
        Talk(game);
        WalkTo(exit.transform.position);
        Assert.Null(G.currentMinigame);
        // Leaving through the exit ended the game, so reaching the target afterwards does not win
        // it.
        WalkTo(target.transform.position);
        Assert.Equal(SpiritFragment.SpiritState.Idle, game._SpiritFragment._spiritState);

        // 1.1 s covers the selector's 1 s pause after a conversation.
        WalkTo(Vector3.zero, 1.1f);
        Talk(game);
        game.RestartMinigameRequest();
        Engine.Step();
        Assert.Same(game, G.currentMinigame);
        WalkTo(target.transform.position);
        Assert.Equal(SpiritFragment.SpiritState.Completed, game._SpiritFragment._spiritState);
        // WinTalk is set by entry 12, the WinMinigameDialogueID.
        Assert.True(DialogueLua.GetVariable("WinTalk").asBool);
        Assert.False(game.enabled);
        // Exactly one win message is logged.
        Assert.Single(Engine.Logs, l => l.Contains("Mini Game WON"));
    }

    // The spirit's question: the dial asks for 42; a right answer wins, a wrong one asks again.
    Minigame_NumberQuestion Quiz()
    {
        // Entry 1 starts the game and shows the question, waits for the ValidateAnswer message,
        // then follows 60 or 61 depending on the Quest.Question condition.
        Entry("Quiz", 1, "StartMinigame(); ShowQuestionNumber(42, 0)", "None()@Message(ValidateAnswer)", "", 60, 61);
        Entry("Quiz", 60, "WinMinigame()", cond: "Variable['Quest.Question'] == true");
        // A wrong answer links back to entry 1 and asks again.
        Entry("Quiz", 61, cond: "Variable['Quest.Question'] == false", next: 1);
        Entry("Quiz", 10, "CancelMinigame()");
        // The conversation name is set before Fill, so Fill keeps it.
        var game = Spirit<Minigame_NumberQuestion>(new Vector3(0.5f, 0, 0), g => g.GetComponent<SpiritFragment>().SpiritDialogue = "Quiz");
        Engine.Step();
        Talk(game);
        Engine.RunFor(0.4f);
        return game;
    }

    void Dial(params KeyCode[] keys) { foreach (var k in keys) Press(k); }

    [Fact]
    public void J38_NumberQuestion_DialTheAnswer()
    {
        var game = Quiz();
        var menu = G.UIMANAGER.gameView.numberMinigame;
        Assert.True(menu.DefaultSelectorsContainer.activeSelf);
        Assert.False(DialogueLua.GetVariable("Quest.Question").asBool);

        Dial(KeyCode.D, KeyCode.W, KeyCode.Space);
        // D moves to the second of the four digits and W raises it to 1, so the response reads
        // 0100, which is 100.
        Assert.Equal(100, menu.currentResponse);
        Engine.RunFor(1.5f);
        Assert.Same(game, G.currentMinigame);
        // After the wrong answer the question is asked again and the dial reads 0 once more.
        Assert.Equal("0", menu.defaultSelectors[1].TMP_Number.text);

        Dial(KeyCode.D, KeyCode.D, KeyCode.W, KeyCode.W, KeyCode.W, KeyCode.W, KeyCode.D, KeyCode.S, KeyCode.W, KeyCode.W, KeyCode.W);
        // These moves leave the dial at 0042, the answer the question asks for.
        Assert.Equal("0042", string.Concat(menu.defaultSelectors.Select(d => d.TMP_Number.text)));
        // The answer variable is already true while the dial shows 42, before Space is pressed.
        Assert.True(DialogueLua.GetVariable("Quest.Question").asBool);
        Press(KeyCode.Space);
        Engine.RunFor(1.2f);
        Assert.False(menu.DefaultSelectorsContainer.activeSelf);
        Assert.Equal(SpiritFragment.SpiritState.Completed, game._SpiritFragment._spiritState);
    }

    // Each question wants a move on the dial before it takes an answer; cancelling leaves the game and the dial.
    [Fact]
    public void NumberDial_NeedsAMoveBeforeEachAnswer_AndCancelStopsIt()
    {
        var game = Quiz();
        var menu = G.UIMANAGER.gameView.numberMinigame;
        // Space before any move is not taken, so validation is still possible.
        Press(KeyCode.Space);
        Assert.True(menu.canValidate);
        Dial(KeyCode.D, KeyCode.Space);
        Engine.RunFor(1.5f);
        // After a move and an answer, the buttons are back and the next Space without a move is
        // again not taken.
        Assert.True(menu.UI_buttons.activeSelf);
        Press(KeyCode.Space);
        Assert.True(menu.canValidate);

        // X cancels: the dial closes, the game ends and the spirit returns to Idle.
        Press(KeyCode.X);
        Assert.False(menu.DefaultSelectorsContainer.activeSelf);
        Assert.Null(G.currentMinigame);
        Assert.Equal(SpiritFragment.SpiritState.Idle, game._SpiritFragment._spiritState);
        // After cancelling, the dial keys no longer change the digits.
        Dial(KeyCode.W, KeyCode.W, KeyCode.X);
        Assert.Equal("0000", string.Concat(menu.defaultSelectors.Select(d => d.TMP_Number.text)));
    }
}
