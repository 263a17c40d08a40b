/*
 * Drives the East neighborhood story as numbered steps kept in two Dialogue System Lua variables:
 * a reveal-done boolean and an integer step flag. Start reads both, runs the reveal cutscene if it
 * has not happened yet, and uses the step to pick which intro root is active. Most public step
 * methods set the flag. Then they either update quest-log entries, or raise the Lumion camera
 * priority to 950, disable the selector and start an animated Lumion help conversation by entry
 * number. initCutscene and OnCutsceneEnd bracket a timeline by switching GAMESTATE, blocking and
 * returning controls, and registering or clearing the PlayableDirector.
 */
using Cinemachine;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

public class East_StoryFlow : MonoBehaviour
{
    public NeighborhoodManager manager;

    public Collider CafeDialogueTrigger;
    public Collider KibblinBoxTrigger;

    Transform _currentExitCollider;

    [Header("timelines object")]
    public GameObject cutscene_EastReveal;

    [Header("DialogueRefs")]
    [VariablePopup()]
    public string RevealDone;
    [VariablePopup()]
    public string EastStoryFlag;

    public UI_WorldToScreen QuestBubble;

    [Header("Wifi intro")]
    public int LumionWifiDial;
    public GameObject WifiTLRoot;

    [Header("North intro")]
    public int LumionNorthIntroDial;
    public GameObject NorthIntroRoot;

    [Header("Debug")]
    public int debug_entry;
    public bool Skip_WholeSequence;

    [Button("debug conv")]
    public void DebugCallLumion()
    {
        PlayerGlobalData.Instance.PLAYER.CallLumionHelp(debug_entry);
    }

    public IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();

        bool revealDone =   DialogueLua.GetVariable(RevealDone).AsBool;
        int revealStep =    DialogueLua.GetVariable(EastStoryFlag).AsInt;

        // DemoIntro also calls StartEastReveal after its Submit press.
        if (revealDone == false)
        {
            StartEastReveal();
        }

        // Step 3 enables only the Wifi intro and step 4 only the North intro. Any other value,
        // such as 0 to 2 or 5, leaves both roots disabled.
        WifiTLRoot.SetActive        (revealStep == 3);
        NorthIntroRoot.SetActive    (revealStep == 4);
    }

    // - STEP 0: Intro reveal ------ 
    public void StartEastReveal()
    {
        // The player is moved only after initCutscene has blocked controls. Position goes on the
        // transform, while rotation goes on modelRoot.
        initCutscene(cutscene_EastReveal);
        HideQuestBubble();
        PlayerGlobalData.Instance.UIMANAGER.gameView.Hide();
        PlayerGlobalData.Instance.UIMANAGER.gameView.ShowBlackBars();
        PlayerGlobalData.Instance.PLAYER.transform.position = manager.Checkpoint_default.position;
        PlayerGlobalData.Instance.PLAYER.modelRoot.rotation = manager.Checkpoint_default.rotation;
    }

    public void SouthRevealDone()
    {
        // The step is reset to 0 while the reveal is marked done. Lumion entry 1 then plays, and
        // FirstLumionDialogueOver later closes the reveal timeline.
        DialogueLua.SetVariable(RevealDone, true);
        DialogueLua.SetVariable(EastStoryFlag, 0);
        PlayerGlobalData.Instance.PLAYER.neighbIntroDone = true;
        StartCoroutine(PlayerGlobalData.Instance.PLAYER.CallLumionHelpAnimated(1));
    }

    public void ShowQuestBubble()
    {
        QuestBubble.OnGameResumed();
    }

    public void HideQuestBubble()
    {
        QuestBubble.ForceHide();
    }

    /// <summary>
    /// Ends the reveal cutscene and moves quest "001.The Spirit" to entry 1 succeeded and entry 2
    /// active. It then forces a save of that progress.
    /// </summary>
    public void FirstLumionDialogueOver()
    {
        OnCutsceneEnd(cutscene_EastReveal);
        QuestLog.SetQuestState("001.The Spirit", QuestState.Active);
        QuestLog.SetQuestEntryState("001.The Spirit", 1, QuestState.Success);
        QuestLog.SetQuestEntryState("001.The Spirit", 2, QuestState.Active);
        PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.ForceObjectiveMarker("001.The Spirit");
        PlayerGlobalData.Instance.FORCESave();
    }

    // ----- STEP 1: Standing outside the coffee shop -----
    public void TryExit_AfterIntro(Transform trigger)
    {
        // This flag makes the exit call fire once per component lifetime. It is a plain field, so
        // it starts false again whenever the component is created.
        if (tryExitIntroTriggered)
        {
            return;
        }

        tryExitIntroTriggered = true;

        trigger.gameObject.SetActive(false);
        PlayerGlobalData.Instance.PLAYER.ActivateLumionCall(3);
    }

    bool tryExitIntroTriggered;
    bool tryExitCafeTriggered;

    public void CafeFirstDialogueDone()
    {
        // The cafe trigger stays disabled while Lumion entry 4 plays. CafeExplanationDone turns it
        // back on.
        CafeDialogueTrigger.enabled = false;
        DialogueLua.SetVariable(EastStoryFlag, 1);
        DialogueManager.StopConversation();

        PlayerGlobalData.Instance.PLAYER.LumionCam.Priority = 950;
        PlayerGlobalData.Instance.PLAYER.DisableSelector();
        PlayerGlobalData.Instance.PLAYER.CallLumionVfx();
        StartCoroutine(PlayerGlobalData.Instance.PLAYER.CallLumionHelpAnimated(4));
    }

    public void CafeExplanationDone()
    {
        CafeDialogueTrigger.enabled = true;
        PlayerGlobalData.Instance.PLAYER.ClearSelector();

        PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.ForceObjectiveMarker("002.Cafe Owner");
    }

    public void TryExit_AfterCafe(Transform trigger)
    {
        if (tryExitCafeTriggered)
        {
            return;
        }

        tryExitCafeTriggered = true;

        // The trigger object is deactivated before Lumion call 16 so it cannot fire again.
        trigger.gameObject.SetActive(false);
        PlayerGlobalData.Instance.PLAYER.ActivateLumionCall(16);
    }

    // - STEP 2: Kibblin box reached ------
    public void KibblinBoxReached()
    {
        // Step 2 marks that the box has been reached. Start enables no intro root for this value.
        DialogueLua.SetVariable(EastStoryFlag, 2);
    }

    public void KibblinBoxAwaitEnergy()
    {
    }

    public void TryExit_AwaitEnergy(Transform collider)
    {
    }

    public void TryExit_AwaitEnergy_Done(Vector3 pos)
    {
    }

    public void KibblinBoxActivated()
    {
        // The box trigger stays disabled while Lumion entry 158 plays. KibblinBoxExplanationOver
        // re-enables it.
        KibblinBoxTrigger.enabled = false;
        DialogueLua.SetVariable(EastStoryFlag, 3);
        DialogueManager.StopConversation();

        PlayerGlobalData.Instance.PLAYER.LumionCam.Priority = 950;
        PlayerGlobalData.Instance.PLAYER.DisableSelector();
        PlayerGlobalData.Instance.PLAYER.CallLumionVfx();
        StartCoroutine(PlayerGlobalData.Instance.PLAYER.CallLumionHelpAnimated(158));
    }

    public void KibblinBoxExplanationOver()
    {
        KibblinBoxTrigger.enabled = true;
        PlayerGlobalData.Instance.PLAYER.ClearSelector();

        // Writes 3 again, the same value KibblinBoxActivated already set.
        DialogueLua.SetVariable(EastStoryFlag, 3);
    }

    public void ForceTrackCafeQuestComplete()
    {
        // Sets the quest log to match a finished cafe step: entries 1 and 2 succeeded, entry 3
        // active.
        QuestLog.SetQuestState("001.The Spirit", QuestState.Active);
        QuestLog.SetQuestEntryState("001.The Spirit", 1, QuestState.Success);
        QuestLog.SetQuestEntryState("001.The Spirit", 2, QuestState.Success);
        QuestLog.SetQuestEntryState("001.The Spirit", 3, QuestState.Active);
        PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.ForceObjectiveMarker("001.The Spirit");
    }

    public void ForceTrackWifiQuestComplete()
    {
        // Sets the quest log to match a finished Wifi step: entries 1 to 4 succeeded, entry 5
        // active.
        QuestLog.SetQuestState("001.The Spirit", QuestState.Active);
        QuestLog.SetQuestEntryState("001.The Spirit", 1, QuestState.Success);
        QuestLog.SetQuestEntryState("001.The Spirit", 2, QuestState.Success);
        QuestLog.SetQuestEntryState("001.The Spirit", 3, QuestState.Success);
        QuestLog.SetQuestEntryState("001.The Spirit", 4, QuestState.Success);
        QuestLog.SetQuestEntryState("001.The Spirit", 5, QuestState.Active);
        PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.ForceObjectiveMarker("001.The Spirit");
    }

    // - STEP 3: Wifi intro ------
    public void StartWifiIntro()
    {
        // The flag becomes 4 before the conversation starts. A reload from here on therefore
        // leaves WifiTLRoot off, because Start enables it only at step 3.
        DialogueLua.SetVariable(EastStoryFlag, 4);

        PlayerGlobalData.Instance.PLAYER.LumionCam.Priority = 950;
        PlayerGlobalData.Instance.PLAYER.DisableSelector();
        PlayerGlobalData.Instance.PLAYER.CallLumionVfx();
        StartCoroutine(PlayerGlobalData.Instance.PLAYER.CallLumionHelpAnimated(LumionWifiDial));
    }

    public void WifiIntroDone()
    {
        WifiTLRoot.gameObject.SetActive(false);
        PlayerGlobalData.Instance.PLAYER.ClearSelector();

        DialogueLua.SetVariable(EastStoryFlag, 4);

        PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.ForceObjectiveMarker("001.The Spirit");
    }

    // - STEP 4: North intro ------
    public void StartNorthIntro()
    {
        DialogueLua.SetVariable(EastStoryFlag, 5);

        PlayerGlobalData.Instance.PLAYER.LumionCam.Priority = 950;
        PlayerGlobalData.Instance.PLAYER.DisableSelector();
        PlayerGlobalData.Instance.PLAYER.CallLumionVfx();
        StartCoroutine(PlayerGlobalData.Instance.PLAYER.CallLumionHelpAnimated(LumionNorthIntroDial));
    }

    public void NorthIntroDone()
    {
        // The North intro root is destroyed rather than deactivated. Once the flag is 5, Start
        // would also leave it disabled.
        Destroy(NorthIntroRoot);
        PlayerGlobalData.Instance.PLAYER.ClearSelector();

        DialogueLua.SetVariable(EastStoryFlag, 5);
    }


    // --- HELPERS ---
    // --- CUTSCENES ---
    public void initCutscene(GameObject tar)
    {
        // The state switch, control block and UI hiding come before the timeline object is
        // activated. OnCutsceneEnd undoes the same things.
        PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.cutscene;
        PlayerGlobalData.Instance.UIMANAGER.gameView.Hide();
        PlayerGlobalData.Instance.UIMANAGER.gameView.EnergyContainerSetVisibility(false);
        PlayerGlobalData.Instance.PLAYER.BLOCKCONTROLS("cutscene");
        tar.SetActive(true);
        // The director is registered on the shared global data, so only one cutscene director is
        // tracked at a time.
        PlayerGlobalData.Instance.currentTimelineCutscene = tar.GetComponent<PlayableDirector>();
    }

    public void OnCutsceneEnd(GameObject tar)
    {
        PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.Game;
        PlayerGlobalData.Instance.UIMANAGER.gameView.Show();
        // Clearing the director before deactivating the timeline leaves no reference to an
        // inactive cutscene.
        PlayerGlobalData.Instance.currentTimelineCutscene = null;
        tar.SetActive(false);
        PlayerGlobalData.Instance.PLAYER.RETURNCONTROLS();
    }

    private void TryExit(Transform collider)
    {
        // The player's velocity, not its facing, is passed as the movement direction.
        PlayerGlobalData.Instance.PLAYER.transform.position = findCorrectExitPosition(PlayerGlobalData.Instance.PLAYER.transform.position,
                                                                                      PlayerGlobalData.Instance.PLAYER.GetVelocity(),
                                                                                      collider.forward);
    }

    /// <summary>
    /// Picks a landing point just past an exit collider. The default result is 0.2 units along the
    /// collider's forward. A downward ray of length 2, ignoring triggers, starts 0.1 up and 0.3
    /// along the collider's forward when the flattened movement points the same way, otherwise 0.3
    /// back against the movement. Example: position (0,0,0), collider forward (0,0,1) and velocity
    /// (0,-1,2) flatten to (0,0,1). The dot product is 1, so the ray starts at (0,0.1,0.3), and
    /// ground at y=0 gives (0,0,0.3).
    /// </summary>
    public Vector3 findCorrectExitPosition(Vector3 playerPos, Vector3 playerForward, Vector3 colliderForward)
    {
        playerForward.y = 0;
        playerForward.Normalize();
        colliderForward.Normalize();

        Vector3 retVal = playerPos + colliderForward * .2f;

        Vector3 rayStart = playerPos + Vector3.up * .1f;

        // Zero horizontal velocity normalizes to a zero vector. The dot product is then 0, so the
        // else branch adds no sideways offset.
        if (Vector3.Dot(colliderForward.normalized, playerForward.normalized) > 0)
        {
            rayStart += colliderForward * .3f;
        }
        else
        {
            rayStart += -playerForward * .3f;
        }

        if (Physics.Raycast(rayStart, Vector3.down, out RaycastHit hit, 2, ExitColliderMask.value, QueryTriggerInteraction.Ignore))
        {
            retVal = hit.point;
            Debug.DrawLine(rayStart, hit.point, Color.yellow, .5f);
        }

        // The model is also turned to face against the movement. Callers therefore get a rotation
        // side effect besides the returned position.
        PlayerGlobalData.Instance.PLAYER.modelRoot.rotation = Quaternion.LookRotation(-playerForward);

        return retVal;
    }


    /// <summary>
    /// Layers that the exit ground ray may hit.
    /// </summary>
    public LayerMask ExitColliderMask;
}
