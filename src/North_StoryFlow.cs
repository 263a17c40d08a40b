/*
 * Runs the North neighborhood's one-time reveal. Start waits three frames, then either hides the
 * reveal timeline when the Lua RevealDone flag is already set, or starts it. Starting puts the
 * game into cutscene state, blocks controls, shows black bars and drops the player at the default
 * checkpoint in a grounded state. NorthRevealDone records completion and opens Lumion entry 210.
 * LumionNorthDialogueOver closes the cutscene and returns controls.
 */
using Cinemachine;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

public class North_StoryFlow : MonoBehaviour
{
    public NeighborhoodManager manager;

    [Header("timelines object")]
    public GameObject cutscene_NorthReveal;

    [Header("DialogueRefs")]
    [VariablePopup()]
    public string RevealDone;

    [Header("Debug")]
    public bool Skip_Intro;

    public IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // With the flag set, the timeline object is only deactivated. Game state, controls and UI
        // are left untouched.
        if (DialogueLua.GetVariable(RevealDone).AsBool)
        {
            cutscene_NorthReveal.gameObject.SetActive(false);
        }
        else
        {
            StartNorthReveal();
        }
    }

    // - STEP 0: Intro reveal ------ 
    public void StartNorthReveal()
    {
        initCutscene(cutscene_NorthReveal);
        ReplaceSpawn();
    }

    public void ReplaceSpawn() // north as a whole doesn't have a checkpoint before this, so let the player drop from the start
    {
        PlayerGlobalData.Instance.PLAYER.transform.position = manager.Checkpoint_default.position;
        PlayerGlobalData.Instance.PLAYER.modelRoot.rotation = manager.Checkpoint_default.rotation;

        // just in case
        PlayerGlobalData.Instance.PLAYER.animControllerTEMP.animator.SetBool("IsFalling", false);
        // Setting the animator flag and the controller state together keeps animation and movement
        // in agreement after the teleport.
        PlayerGlobalData.Instance.PLAYER.currentControllerState = BasicWalkerController.ControllerState.Grounded;
    }

    public void NorthRevealDone()
    {
        // The flag is written before the dialogue runs, so a reload after this point skips the
        // reveal in Start.
        DialogueLua.SetVariable(RevealDone, true);
        StartCoroutine(PlayerGlobalData.Instance.PLAYER.CallLumionHelpAnimated(210));
        PlayerGlobalData.Instance.PLAYER.neighbIntroDone = true;
    }

    public void LumionNorthDialogueOver()
    {
        OnCutsceneEnd(cutscene_NorthReveal);
    }

    public void ForceTrackNorthQuestsComplete()
    {
        // Sets the quest log for the finished North step: entries 1 to 6 succeeded and entry 7
        // active, continuing the East methods' pattern.
        QuestLog.SetQuestState("001.The Spirit", QuestState.Active);
        QuestLog.SetQuestEntryState("001.The Spirit", 1, QuestState.Success);
        QuestLog.SetQuestEntryState("001.The Spirit", 2, QuestState.Success);
        QuestLog.SetQuestEntryState("001.The Spirit", 3, QuestState.Success);
        QuestLog.SetQuestEntryState("001.The Spirit", 4, QuestState.Success);
        QuestLog.SetQuestEntryState("001.The Spirit", 5, QuestState.Success);
        QuestLog.SetQuestEntryState("001.The Spirit", 6, QuestState.Success);
        QuestLog.SetQuestEntryState("001.The Spirit", 7, QuestState.Active);
        PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.ForceObjectiveMarker("001.The Spirit");
    }

    // --- HELPERS ---
    // --- CUTSCENES ---
    public void initCutscene(GameObject tar)
    {
        // Unlike the East version, this one shows the black bars itself and hides the UI after the
        // director is registered.
        PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.cutscene;
        PlayerGlobalData.Instance.PLAYER.BLOCKCONTROLS("cutscene");
        tar.SetActive(true);
        PlayerGlobalData.Instance.currentTimelineCutscene = tar.GetComponent<PlayableDirector>();
        PlayerGlobalData.Instance.UIMANAGER.gameView.Hide();
        PlayerGlobalData.Instance.UIMANAGER.gameView.EnergyContainerSetVisibility(false);
        PlayerGlobalData.Instance.UIMANAGER.gameView.ShowBlackBars();
    }

    /// <summary>
    /// Reverses initCutscene, but does not hide the black bars that initCutscene showed.
    /// </summary>
    public void OnCutsceneEnd(GameObject tar)
    {
        PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.Game;
        PlayerGlobalData.Instance.UIMANAGER.gameView.Show();
        PlayerGlobalData.Instance.currentTimelineCutscene = null;
        tar.SetActive(false);
        PlayerGlobalData.Instance.PLAYER.RETURNCONTROLS();
    }
}
