/*
 * Shows the tracked quest's title and current objective, but only while the Dialogue System
 * reports the quest as Active or Grantable. The objective comes from targetTable under the key
 * "quest.entryIndex", in the current language, and is passed through FormattedText.Parse.
 * isShowing records whether the tracker should be visible. Hide clears it, while TemporaryHide and
 * Win leave it unchanged. Layout is refreshed by an immediate horizontal pass plus an end-of-frame
 * toggle of the fitter object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using DG.Tweening;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.UnityGUI;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class UI_MainQuestTracker : MonoBehaviour {

    [FoldoutGroup("hooks")]
    public UnityEvent OnShow;
    [FoldoutGroup("hooks")]
    public UnityEvent OnHide;
    [FoldoutGroup("hooks")]
    public UnityEvent OnUpdate;
    [FoldoutGroup("hooks")]
    public UnityEvent OnWin;

    /// <summary>
    /// Its GameObject is toggled off and on to force a layout rebuild after text changes.
    /// </summary>
    [SerializeField] private ContentSizeFitter fitter;
    public TextMeshProUGUI TMP_Title;
    public TextMeshProUGUI TMP_objective;

    public TextTable targetTable;
    public UI_QuestViewManager questlog;
    public bool isShowing;

    /// <summary>
    /// Resume decides visibility from the tracked quest and the current game context.
    /// </summary>
    public void Resume() {
       

        if (questlog._currentTrackedQuest == string.Empty) {
            // With no tracked quest, the tracker is hidden only if it was showing; otherwise
            // nothing changes.
            if (isShowing) { //in case the tracker is showing when the player loads, force the UI to reset by force hiding
                Hide();
            }
            return;
            
        }

        if (PlayerGlobalData.Instance.UIMANAGER.gameView.isShowingZoneObjective || PlayerGlobalData.Instance.currentMinigame != null) {
            // A zone objective on screen or a running minigame hides the tracker without clearing
            // isShowing.
            TemporaryHide();
            return;
        }
        
        
        string questName = questlog._currentTrackedQuest;

        //ONLY SHOW THE TRACKER UI IF THE QUEST IS ACTIVE OR GRANTABLE
        QuestState state = PixelCrushers.DialogueSystem.QuestLog.GetQuestState(questName);
        switch (state) {
            case QuestState.Active:
            case QuestState.Grantable:
                //ok, show me
                int entryIndex = questlog._currentTrackedEntry() ;

                // The end-of-frame toggle this schedules runs after the new texts below are
                // assigned.
                RefreshFitter();
                
  

                // For example, quest "q" at entry 2 gives the key "q.2".
                string fieldKey = questName +"."+entryIndex.ToString();
                TMP_Title.text = PixelCrushers.DialogueSystem.QuestLog.GetQuestTitle(questName);
                
                TMP_objective.text = FormattedText.Parse(targetTable.GetField(fieldKey).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID)).text;
                OnShow?.Invoke();
                // The objective marker is updated before the tracker is activated.
                questlog.UpdateObjectiveMarkerLoc();
                gameObject.SetActive(true);
                isShowing = true;
                break;

            // Any other state, such as Success or Failure, hides the tracker and clears isShowing.
            default:
                //stop immediately
                Hide();
                break;
        }
       
    }

    /// <summary>
    /// Follows the same show path as Resume but skips the empty-quest, zone-objective and minigame
    /// checks.
    /// </summary>
    public void ForceShow() {
        string questName = questlog._currentTrackedQuest;

        //ONLY SHOW THE TRACKER UI IF THE QUEST IS ACTIVE OR GRANTABLE
        QuestState state = PixelCrushers.DialogueSystem.QuestLog.GetQuestState(questName);
        switch (state) {
            case QuestState.Active:
            case QuestState.Grantable:
                //ok, show me
                int entryIndex = questlog._currentTrackedEntry() ;

                RefreshFitter();
                
  

                string fieldKey = questName +"."+entryIndex.ToString();
                TMP_Title.text = PixelCrushers.DialogueSystem.QuestLog.GetQuestTitle(questName);
                
                TMP_objective.text = FormattedText.Parse(targetTable.GetField(fieldKey).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID)).text;
                OnShow?.Invoke();
                questlog.UpdateObjectiveMarkerLoc();
                gameObject.SetActive(true);
                isShowing = true;
                break;

            default:
                //stop immediately
                Hide();
                break;
        }
       
    }

    [Button("test change")]
    public void changetext(string s) {
        RefreshFitter();
        TMP_objective.text = s;
        RefreshFitter();
    }

    public void RefreshFitter() {
        fitter.SetLayoutHorizontal();
        // Unity cannot start a coroutine on an inactive object, so only the immediate horizontal
        // pass runs while hidden.
        if (gameObject.activeInHierarchy) {
            StartCoroutine(refreshFitterwaitFrame());
        }
    }

     IEnumerator refreshFitterwaitFrame() {
        yield return new WaitForEndOfFrame();
        // Disabling and re-enabling forces the fitter to recompute its size after the frame's text
        // changes.
        fitter.gameObject.SetActive(false); //to force refresh the layout
        fitter.gameObject.SetActive(true);
        yield break;
    }
    public void Hide() {
        OnHide?.Invoke();
        gameObject.SetActive(false);
        isShowing = false;
    }

    public void TemporaryHide() {
        // Leaves isShowing as it was.
        OnHide?.Invoke();
        gameObject.SetActive(false);
    }

    public void Win() {
        // Leaves isShowing as it was.
        OnWin?.Invoke();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Updates only the objective text and not the title, and does not check the quest state.
    /// </summary>
    public void UpdateObjective() {
        RefreshFitter();
        
        string title = questlog._currentTrackedQuest;
        int entryIndex = questlog._currentTrackedEntry() ;
        string fieldKey = title +"."+entryIndex.ToString();
        TMP_objective.text = FormattedText.Parse(targetTable.GetField(fieldKey).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID)).text;
        OnUpdate?.Invoke();
        questlog.UpdateObjectiveMarkerLoc();
        gameObject.SetActive(true);
        isShowing = true;
        // This second call runs after activation, so the end-of-frame refresh happens even if the
        // first call was skipped while the tracker was inactive.
        RefreshFitter();
    }
}
