/*
 * Exercises the Lua functions that conversation scripts call and the game's sequencer commands,
 * against a built persistent scene and a spirit town. Check runs one Lua line and Play runs one
 * sequence; neither asserts. Both add the failing line to the shared failed list, so one test
 * reports every broken command together in its final assert. The large tests run commands in a
 * fixed order because each relies on state left by earlier ones: a quest is activated before it is
 * tracked, a conversation is started before box or spirit functions act on its speaker, and
 * tracking is entered before it is validated or cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using DarkTonic.MasterAudio;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The functions CustomLuaFunctions registers for the conversations' scripts, and the game's sequencer commands.
public class DialogueCommandsTests : EngineTest
{
    /// <summary>
    /// Holds the script lines and sequences whose check failed. xUnit creates a new instance for
    /// each test, so the list never carries over between tests.
    /// </summary>
    readonly List<string> failed = new List<string>();

    // Runs a conversation script line; the line fails when its effect is missing or it raised an error.
    void Check(string lua, Func<bool> effect, float seconds = 0)
    {
        // Error and exception log lines are counted before the run, so only lines this script adds
        // make it fail, not errors logged earlier.
        int errors = Engine.Logs.Count(l => l != null && (l.StartsWith("Error") || l.StartsWith("Exception")));
        Lua.Run(lua);
        if (seconds > 0) Engine.RunFor(seconds);
        bool ok;
        // An effect that throws counts as a missing effect, and the remaining checks still run.
        try { ok = effect(); } catch (Exception) { ok = false; }
        if (!ok || Engine.Logs.Count(l => l != null && (l.StartsWith("Error") || l.StartsWith("Exception"))) > errors) failed.Add(lua);
    }

    static void Speak(string conversation, Component actor)
    {
        // Any running conversation is stopped first, so the new one is the current conversation
        // whose speaker the Lua functions act on.
        DialogueManager.StopConversation();
        DialogueManager.StartConversation(conversation, actor.transform, actor.transform, SpiritTown.Hold);
    }

    [Fact]
    public void J23_LuaFunctions_EachHasItsEffect()
    {
        PersistentScene.Build();
        var g = PersistentScene.Global;
        var town = SpiritTown.Build();
        var ui = g.UIMANAGER;
        var player = PersistentScene.Get<MousePlayerController>();
        var note = ScriptableObject.CreateInstance<NoteJournalEntryData>();
        (note.ID, note.savedClueVariable) = (7, "Clue7");
        g.NOTES.JournalEntries.Add(7, note);
        ui.pauseView.questView.savedTrackedQuest = "TrackedQuest";
        // Text table fields for language 0 give the checks known strings to compare, such as
        // "Quest complete" and "Open the map".
        PersistentScene.Get<UI_QuestStartEndNotification>().table.SetFieldTextForLanguage("questcomplete", 0, "Quest complete");
        g.TUTORIALS.table.SetFieldTextForLanguage("tuto.mapKibblin", 0, "Open the map");
        (g.LIGHTBULBS.LightbulbsSouth, g.LIGHTBULBS.LightbulbsSouth_track) = (new bool[1], new bool[1]);
        g.LIGHTBULBS.LightbulbsSouth_pins = new[] { ScriptableObject.CreateInstance<Map.Pins.PinData>() };
        var menu = ui.gameView.numberMinigame;
        // Digits builds n number selectors, each filled like a town component. The menu gets four
        // default selectors and three price selectors.
        UI_NumberSelector[] Digits(int n) => Enumerable.Range(0, n).Select(i => SpiritTown.Fill(new GameObject("Digit" + i).AddComponent<UI_NumberSelector>())).ToArray();
        (menu.defaultSelectors, menu.priceSelectors) = (Digits(4), Digits(3));
        ui.gameView.minigameObjective.objectiveTable.SetFieldTextForLanguage("obj.kib", 0, "Bring KibA home");
        g.MUSIC.kibblinBoxMusic = "KibblinBox";
        player.LumionHelp_dialogue = "Lumion";
        Engine.RunFor(0.5f);
        // Reads one key of save slot 0 from the save storer. An absent key becomes an empty
        // string, so the Contains checks fail instead of throwing.
        string Saved(string key) => SaveSystem.storer.RetrieveSavedGameData(0).GetData(key) ?? "";
        var cutsceneMusic = PlaylistController.Instances.First(c => c.name == "_CutscenePlaylistController");

        // Activation must reach the quest, its entry 1, the tracked quest in the quest view and
        // the saved dialogue data.
        Check("ActivateQuest('BoxQuest')", () => QuestLog.GetQuestState("BoxQuest") == QuestState.Active && QuestLog.GetQuestEntryState("BoxQuest", 1) == QuestState.Active
            && ui.pauseView.questView._currentTrackedQuest == "BoxQuest" && Saved("ds").Contains("\"State\":\"active\""));
        Check("ForceTracking('BoxQuest')", () => ui.pauseView.questView.ObjectiveMarker.gameObject.activeSelf && DialogueLua.GetVariable("TrackedQuest").asString == "BoxQuest");
        Check("ShowQuestNotification('BoxQuest')", () => ui.gameView.questNotification.gameObject.activeSelf);
        Check("FinishQuest('BoxQuest')", () => QuestLog.GetQuestState("BoxQuest") == QuestState.Success
            && ui.gameView.questStartEndNotification.TMP_QuestStatus.text == "Quest complete" && Saved("ds").Contains("\"State\":\"success\""));
        Check("SetNoteState(7, 1)", () => DialogueLua.GetVariable("Clue7").asInt == 1 && ui.gameView.noteJournalNotification.gameObject.activeSelf);
        Check("Variable['Clues'] = CanPurchaseClues()", () => DialogueLua.GetVariable("Clues").asBool);
        Check("Achievement('ACH_BOX')", () => GalaxyManager.Instance.StatsAndAchievements.GetAchievement("ACH_BOX"));
        // Checked half a second later: the number menu is open, awaits 120 and shows the price
        // selectors container.
        Check("ShowQuestionNumber(120, 1)", () => menu.gameObject.activeSelf && menu.awaitedResponse == 120 && menu.PriceSelectorsContainer.activeSelf, 0.5f);
        Check("ShowTrackingUI()", () => ui.gameView.kibblinTrackScreen.gameObject.activeSelf);
        // No effect is checked here, but a Lua error it raises still fails the test through the
        // throw check in Dispose.
        Lua.Run("UpdateEnergy()");

        // The box conversation makes the box the speaker for the tracking and box sequence
        // functions that follow.
        Speak("Box", town.Box);
        // The activation sequence gets 7 seconds to switch the box on and show every spirit.
        Check("StartSpiritBoxActivationSequence()", () => town.Box.isOn && town.Spirits.All(s => s.gameObject.activeSelf), 7f);
        Check("SpiritBoxActivationSequenceDone()", () => cutsceneMusic.CurrentSong?.songName == "KibblinBox");
        Check("EnterTrackingMode()", () => town.View.isFocused && g.isInTrackingView);
        // Validation must track slot 0 in both the neighborhood and the slot, and write the new
        // slot states under the South_Box save key.
        Check("ValidateTracking()", () => town.Hood.TrackedSlot == town.Slots[0] && town.Slots[0].currentState == KibblinSlotState.Tracked
            && Saved("South_Box").Contains("\"slotStates\":[3,0]"));
        Check("ValidateTrackingConvEnd()", () => g.TUTORIALS.txt.text == "Open the map");
        Check("CancelTracking()", () => town.Slots[0].currentState == KibblinSlotState.Lost && town.Hood.TrackedSlot == null);
        Check("ExitTrackingMode()", () => !town.View.isFocused && !g.isInTrackingView && town.Box.usable.enabled);
        // Tracking is entered again so that ForceExitTrackingMode has a mode to leave.
        Lua.Run("EnterTrackingMode()");
        Check("ForceExitTrackingMode()", () => !town.View.isFocused && !g.isInTrackingView);
        int energy = g.ENERGY;
        // Feed holds Space until the feed sequence closes, for up to 5 seconds, then releases it.
        // In the check below, the && order requires the sequence to be visible before feeding, and
        // energy must then drop by exactly the 3 that was passed in.
        bool Feed() { Engine.SetKey(KeyCode.Space, true); bool fed = Engine.RunUntil(() => !ui.gameView.feedSequence.gameObject.activeSelf, 5); Engine.SetKey(KeyCode.Space, false); return fed; }
        Check("StartFeedBoxSequence(3)", () => ui.gameView.feedSequence.gameObject.activeSelf && Feed() && g.ENERGY == energy - 3, 0.5f);
        // Run unchecked, after the feed sequence has already closed.
        Lua.Run("StopFeedBoxSequence()");
        Check("EndBoxCompleteSequence()", () => town.Box.isComplete);
        Check("EndBoxFinishedSequence()", () => town.Box.isFinished && g.HATS.currentHatData.Unlocked[3]);
        // Within 2 seconds the Lumion conversation must have started, shown its line and raised
        // the Lumion cam to priority 950.
        Check("LumionRedirectFlow()", () => DialogueManager.lastConversationStarted == "Lumion" && SpiritTown.Said == "Lumion hears you." && player.LumionCam.Priority == 950, 2f);

        var kib = town.Spirits[0];
        (kib._miniGame.KeyObjective, kib._miniGame.autoStartOnGameStart, kib._miniGame.autoStopOnFadeReposition) = ("obj.kib", true, true);
        Speak("KibA", kib);
        Check("StartMinigame()", () => kib._spiritState == SpiritFragment.SpiritState.Started && g.currentMinigame == kib._miniGame);
        Check("RefreshObjective('2/5')", () => kib._miniGame.currentProgress == "2/5" && ui.gameView.minigameObjective.TMP_objective.text == "Bring KibA home");
        Check("AttachToPlayer()", () => kib._miniGame.isFollowingPlayer, 1.2f);
        Check("DetachFromPlayer()", () => !kib._miniGame.isFollowingPlayer);
        // After 1.1 seconds of the reposition, the cutscene playlist volume must be down to 0.
        Check("RepositionDuringFade()", () => cutsceneMusic.PlaylistVolume == 0, 1.1f);
        Check("ResumeMinigame()", () => Engine.Logs.Last() == "Mini Game Resumed : KibA game");
        Check("RestartMinigame()", () => Engine.Logs.Last() == "Mini Game RESTARTED : KibA game");
        // CancelRequestDenied needs an exit collider on the spirit. The player must then end 0.15
        // units along world +z from where it stood, within a thousandth.
        kib.currentExitCollider = new GameObject("Exit").transform;
        var before = player.transform.position;
        Check("CancelRequestDenied()", () => Vector3.Distance(player.transform.position, before + Vector3.forward * 0.15f) < 0.001f);
        Check("CancelMinigame()", () => g.currentMinigame == null && kib._spiritState == SpiritFragment.SpiritState.Idle);
        // Started again because CancelMinigame left the spirit idle.
        Lua.Run("StartMinigame()");
        Check("WinMinigame()", () => kib._spiritState == SpiritFragment.SpiritState.Completed && !kib._miniGame.enabled);
        Check("EndSpiritFragment()", () => kib.spiritIsComplete && town.Slots[0].currentState == KibblinSlotState.On);
        // Spirit 1 becomes the speaker, so DisableKibblin hides that spirit and not spirit 0.
        Speak("KibB", town.Spirits[1]);
        Check("DisableKibblin()", () => !town.Spirits[1].gameObject.activeSelf);

        // The teleport timeline plays, then the level load to the Lumion spawn point starts.
        Check("TeleportToLumion()", () => player.TL_teleport.state == UnityEngine.Playables.PlayState.Playing && player.OVERRIDEMOVEMENT
            && Engine.RunUntil(() => SaveSystem.isLoadingScene, 7));
        // One message lists every failed line, separated by semicolons.
        Assert.True(failed.Count == 0, "Failed: " + string.Join("; ", failed));
    }

    // Plays a sequence as a conversation would; it fails when the effect is missing or the sequence never ends.
    void Play(string sequence, Func<bool> effect, Transform speaker = null, float seconds = 1, bool effectAtOnce = false)
    {
        var seq = DialogueManager.PlaySequence(sequence, speaker, null);
        // With effectAtOnce, the effect is checked right after the sequence starts; otherwise it
        // is checked after the sequence ends. In both cases the sequence must stop playing within
        // seconds, 1 by default.
        bool ok = !effectAtOnce || effect();
        ok &= Engine.RunUntil(() => !seq.isPlaying, seconds);
        ok &= effectAtOnce || effect();
        if (!ok) failed.Add(sequence);
    }

    [Fact]
    public void J24_SequencerCommands_RunFromASequenceAndEnd()
    {
        PersistentScene.Build();
        var g = PersistentScene.Global;
        // This town's spirits use the hide-and-seek minigame, whose own text table and UI the
        // ShowMinigameUI check reads.
        var town = SpiritTown.Build(minigame: typeof(Minigame_HideSeek));
        var player = PersistentScene.Get<MousePlayerController>();
        var kib = town.Spirits[0];
        var box = town.Box.transform;
        var fog = g.sceneFogAnim;
        // A red FogB colour lets LumionFogStart be checked by the fog colour's red channel rising
        // above 0.9.
        fog.FogB._color = Color.red;
        // A bare subtitle panel becomes the default NPC panel, so ShakeBubble has an anchored
        // position to move.
        var panel = new GameObject("Bubble", typeof(RectTransform)).AddComponent<StandardUISubtitlePanel>();
        panel.panel = (RectTransform)panel.transform;
        DialogueManager.standardDialogueUI.conversationUIElements.standardSubtitleControls.defaultNPCSubtitlePanel = panel;
        g.UIMANAGER.gameView.minigameObjective.objectiveTable.SetFieldTextForLanguage("obj.hide", 0, "Find them");
        ((Minigame_HideSeek)kib._miniGame).table.SetFieldTextForLanguage("alert.hideseek", 0, "Hide and seek!");
        kib._miniGame.KeyObjective = "obj.hide";
        var zone = g.MUSIC.GetComponentsInChildren<PlaylistController>().First(c => c.name == "_ZoneMusicPlaylistController");
        var target = new GameObject("Target").transform;
        target.position = new Vector3(1, 0, 2);
        Engine.RunFor(0.5f);
        var animator = player.animControllerTEMP.animator;

        // Checked at once: index 1 must have put the animator in the Speak Yes state.
        Play("PlayerAnim(1)", () => animator.GetCurrentAnimatorStateInfo(0).IsName("Speak Yes"), effectAtOnce: true);
        // With the box as speaker, the dialogue cam's priority 30 must end above the player cam's
        // 20.
        Play("PlayerCamLookAt(speaker)", () => player.defaultDialogueCam.Priority == 30 && player.playerCam.Priority == 20, box);
        Play("PlayerCamRecenterY(0.3)", () => Mathf.Approximately(player.defaultDialogueCam.m_YAxis.Value, 0.3f));
        Play("PlayerCamSet(90, 0.7)", () => player.playerCam.m_XAxis.Value == 90 && Mathf.Approximately(player.playerCam.m_YAxis.Value, 0.7f));
        // Using the box and then stopping the conversation leaves the selector holding the box,
        // which PlayerClearSelector must clear at once.
        SpiritTown.Use(town.Box.usable);
        DialogueManager.StopConversation();
        Play("PlayerClearSelector()", () => player.selector.CurrentUsable == null, effectAtOnce: true);
        // The player is put in a sewer with a fresh camera object, so PlayerExitSewer has a sewer
        // to leave and a camera to deactivate.
        player.EnterSewer(new GameObject("SewerCam"));
        Play("PlayerExitSewer()", () => !player.isInSewers && !player.currentSewerCam.activeSelf);
        // The turn may finish after the sequence ends, so the effect waits up to one more second
        // for the model to face Target within 1 degree on the horizontal plane.
        Play("PlayerLookAt(Target)", () => Engine.RunUntil(() => Vector3.Angle(player.modelRoot.forward, Vector3.ProjectOnPlane(target.position - player.transform.position, Vector3.up)) < 1f, 1));
        // The player must stand exactly on Target at (1, 0, 2) once the sequence ends, which is
        // allowed up to 2 seconds.
        Play("PlayerMoveTo(Target, 0.5)", () => player.transform.position == target.position, seconds: 2);
        Play("PlayerVisible(false)", () => !player.modelRoot.gameObject.activeSelf);
        Play("PlayerVisible(true)", () => player.modelRoot.gameObject.activeSelf);
        Play("LumionFogStart()", () => Engine.RunUntil(() => RenderSettings.fogColor.r > 0.9f && fog.bgSprite.gameObject.activeSelf, 2));
        Play("LumionFogEnd()", () => Engine.RunUntil(() => !fog.bgSprite.gameObject.activeSelf, 3));
        // The fog is started directly so that LumionFog has a running fog to end.
        fog.StartFog();
        Play("LumionFog()", () => Engine.RunUntil(() => !fog.bgSprite.gameObject.activeSelf, 3));

        // The spirit is revealed and attached, with 1.2 seconds to follow, before KibblinDetach
        // names it.
        kib.RevealSpirit();
        Engine.Step();
        kib.AttachToPlayer();
        Engine.RunFor(1.2f);
        Play("KibblinDetach(KibA)", () => !kib._miniGame.isFollowingPlayer);
        // Slot 0 is restored as On, and Glow must play on that slot only, not on slot 1.
        town.Slots[0].RestoreFromSave((int)KibblinSlotState.On);
        Play("KibbulbsPlay(Box, Glow)", () => town.Slots[0].KibbulbAnimator.GetCurrentAnimatorStateInfo(0).IsName("Glow")
            && !town.Slots[1].KibbulbAnimator.GetCurrentAnimatorStateInfo(0).IsName("Glow"));
        var hide = (Minigame_HideSeek)kib._miniGame;
        // The hide-and-seek minigame is made current so that the UI commands act on it.
        g.currentMinigame = hide;
        Play("ShowMinigameUI()", () => hide.UI_HideSeek.gameObject.activeSelf && DialogueManager.lastAlert == "Hide and seek!");
        Play("HideUniqueMinigameUI()", () => !hide.UI_HideSeek.gameObject.activeSelf);

        // A running conversation makes the bubble panel the one ShakeBubble shakes.
        DialogueManager.StartConversation("Box", box, box, SpiritTown.Hold);
        var anchor = panel.panel.anchoredPosition;
        // The bubble must move within half a second of starting, and the sequence must end within
        // 2 seconds, after which the panel is back at its starting anchor.
        Play("ShakeBubble(5)", () => Engine.RunUntil(() => panel.panel.anchoredPosition != anchor, 0.5f), effectAtOnce: true, seconds: 2);
        Assert.Equal(anchor, panel.panel.anchoredPosition);
        Play("TelepathySFX(true)", () => MasterAudio.PlayedSounds.Contains("Lumion_looping_pad"));
        Play("TelepathySFX(false)", () => MasterAudio.StoppedSounds.Contains("Lumion_looping_pad"));

        // A South clip plays first, so MAStopPlaylist has a song to stop.
        zone.TriggerPlaylistClip("South");
        Play("MAStopPlaylist(_ZoneMusicPlaylistController)", () => zone.CurrentSong == null);
        zone.isMuted = true;
        Play("MAUnmutePlaylist(_ZoneMusicPlaylistController)", () => !zone.isMuted);
        Play("MASetPlaylistVolume(0.4)", () => Mathf.Approximately(MasterAudio.PlaylistMasterVolume, 0.4f));
        Assert.True(failed.Count == 0, "Failed: " + string.Join("; ", failed));
    }

    [Fact]
    public void PlayerAnim_OutOfRangeIndexEndsWithoutAnimating()
    {
        PersistentScene.Build();
        Engine.RunFor(0.2f);
        var animator = PersistentScene.Get<MousePlayerController>().animControllerTEMP.animator;
        var before = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        // Index 7 is outside the range PlayerAnim handles: the animator state is unchanged right
        // after the call, and the sequence still ends within a second.
        var seq = DialogueManager.PlaySequence("PlayerAnim(7)");
        Assert.Equal(before, animator.GetCurrentAnimatorStateInfo(0).shortNameHash);
        Assert.True(Engine.RunUntil(() => !seq.isPlaying, 1));
    }

    [Fact]
    public void LuaFunctions_ActOnTheSpeakersBoxOrSpirit()
    {
        PersistentScene.Build();
        var town = SpiritTown.Build();
        var kib = town.Spirits[0];
        MinigameActor friend = null;
        // The bystander is built in the engine's build step and takes part in spirit 0's minigame,
        // with the spirit as its forced actor.
        Engine.Build(() =>
        {
            friend = new GameObject("Friend").AddComponent<MinigameActor>();
            (friend.PartOfMinigame, friend.ForceActor) = (kib._miniGame, kib.transform);
        });
        Engine.RunFor(0.5f);
        kib.RevealSpirit();
        Engine.Step();

        // EnterTrackingMode returns -1 both with no conversation and with a spirit as speaker, and
        // the view stays unfocused.
        Assert.Equal(-1, Lua.Run("return EnterTrackingMode()").asInt);
        Speak("KibA", kib);
        Assert.Equal(-1, Lua.Run("return EnterTrackingMode()").asInt);
        Assert.False(town.View.isFocused);
        // A bystander of the minigame speaks for its spirit.
        Speak("KibA", friend);
        // Through the bystander, StartMinigame and EndSpiritFragment return 0 and act on spirit 0,
        // while AttachToPlayer returns -1.
        Assert.Equal(0, Lua.Run("return StartMinigame()").asInt);
        Assert.Equal(SpiritFragment.SpiritState.Started, kib._spiritState);
        Assert.Equal(-1, Lua.Run("return AttachToPlayer()").asInt);
        Assert.Equal(0, Lua.Run("return EndSpiritFragment()").asInt);
        Assert.True(kib.spiritIsComplete);
        Assert.Equal(KibblinSlotState.On, town.Slots[0].currentState);
    }
}
