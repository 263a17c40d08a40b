/*
 * Builds and runs the quest grid. It makes one tile for each quest whose tracking is available,
 * moves the selection through a three-column layout by menu input or mouse, and fills the title,
 * description and current-entry panels for the selected quest. Submit or a click on an active or
 * grantable quest toggles tracking. Tracking stores the quest name in the Lua variable named by
 * savedTrackedQuest, points the objective marker at the active entry in the current zone, and
 * saves player data. _currentTrackedQuest is shared by the tiles, the track label and the marker,
 * and an empty string means nothing is tracked.
 */
using Cinemachine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using static UnityEngine.GraphicsBuffer;

public class UI_QuestViewManager : MonoBehaviour
{
    /// <summary>
    /// Tiles in build order; a tile's index equals its position here.
    /// </summary>
    List<UI_QuestTile> QuestTiles = new List<UI_QuestTile>();
    public string _currentTrackedQuest;
    [VariablePopup(false)]
    public string savedTrackedQuest;
    public UI_MainQuestTracker QuestTracker;
    public UI_ObjectiveMarker ObjectiveMarker;
    public UI_QuestTile QuestTilePrefab;
    public UI_QuestEntryDescription QuestDescriptionEntryPrefab;
    public Transform QuestGridRoot;
    public Transform QuestEntriesRoot;
    public Transform Description_Locked;
    public Transform Description_Active;
    public UIScrollToSelection ScrollSelect;
    public TextMeshProUGUI TMP_Title;
    public TextMeshProUGUI TMP_QuestEnd;
    public TextMeshProUGUI TMP_DescriptionLocked;
    public TextMeshProUGUI TMP_TrackText;
    public Transform TrackLabelRoot;
    public CanvasGroup descriptionFade;

    public UI_QuestEntryDescription QuestDescriptionTop;
    public TextTable GenericTextQuest;
    public TextTable tableSettings;

    public RectTransform rect;

    public UI_Manager manager;


    public PlayerGlobalData _playerGlobalData;

    int rows = 3;
    int cols = 3;

    /// <summary>
    /// Index of the last navigable tile, set in InitQuests.
    /// </summary>
    int gridSize;

    [Sirenix.OdinInspector.ReadOnly]
    public UI_QuestTile SelectedQuest;
    [Sirenix.OdinInspector.ReadOnly]
    public int SelectedQuestIndex;


    /// <summary>
    /// Entry number used for the marker: the first active entry, 99 for a grantable quest, or -1.
    /// </summary>
    public int _currentTrackedEntry()
    {
        return GetActiveQuestEntry(_currentTrackedQuest);
    }

    public float delayBetweenInputs = 0.25f;


    public void Show()
    {
        gameObject.SetActive(true);
        currentDelay = 1;
        InitQuests();
    }

    public UnityEvent OnQuestSelected;

    void InitQuests()
    {
        // Destroy takes effect at the end of the frame, so the old tiles only leave the hierarchy
        // afterward; the list is cleared now so only new tiles are used.
        QuestTiles.Clear();
        foreach (Transform child in QuestGridRoot)
        {
            Destroy(child.gameObject);
        }
        // The state flags combined here ask for quests in every listed state.
        string[] alQuests = QuestLog.GetAllQuests(QuestState.Unassigned | QuestState.Active | QuestState.Success | QuestState.Failure | QuestState.Abandoned | QuestState.Grantable);
        int i = 0;
        foreach (string q in alQuests)
        {

            // i only counts kept quests, so indexes stay contiguous from 0.
            if (!QuestLog.IsQuestTrackingAvailable(q))
            {
                continue;
            }
            UI_QuestTile newSelect = Instantiate(QuestTilePrefab.gameObject, QuestGridRoot).GetComponent<UI_QuestTile>();
            QuestTiles.Add(newSelect);
            newSelect.questManager = this;
            newSelect.QuestName = q;
            newSelect.index = i;
            newSelect.Init();

            i++;
        }
        // Index of the last built tile, at most 3*3-1 = 8.
        gridSize = Mathf.Min(cols * rows, QuestTiles.Count) - 1;
        // Reselects the previously selected index, so reopening the view keeps the selection's
        // place.
        SelectQuest(SelectedQuestIndex);
    }


    public void Hide()
    {
        // Only disables this component, which stops Update; the object stays active.
        this.enabled = false;
    }
    private void Update()
    {
        if (!manager.canInteractWithUI)
        {
            return;
        }
        if (!Application.isFocused)
        {
            return;
        }

        if (currentDelay < 0.25f)
        {
            currentDelay += Time.unscaledDeltaTime;
        }
        // Stick input must pass 70% of its range before it counts as a press.
        manager.MenuInputs.MoveLeft.StateThreshold = 0.7f;
        manager.MenuInputs.MoveUp.StateThreshold = 0.7f;
        manager.MenuInputs.MoveDown.StateThreshold = 0.7f;
        manager.MenuInputs.MoveRight.StateThreshold = 0.7f;
        // The first press found wins and the frame ends, so one move or submit happens per frame,
        // in the order up, down, right, left, submit.
        if (manager.MenuInputs.MoveUp.WasPressed)
        {
            GridMoveUp();
            currentDelay = 0;
            return;
        }
        if (manager.MenuInputs.MoveDown.WasPressed)
        {
            GridMoveDown();
            currentDelay = 0;
            return;
        }
        if (manager.MenuInputs.MoveRight.WasPressed)
        {
            GridMoveRight();
            currentDelay = 0;
            return;
        }
        if (manager.MenuInputs.MoveLeft.WasPressed)
        {
            GridMoveLeft();
            currentDelay = 0;
            return;
        }
        


        if (manager.MenuInputs.Submit.WasPressed)
        {
            OnQuestClicked();
            currentDelay = 0;
            return;
        }
    }

    float currentDelay = 0;
    void GridMoveLeft()
    {
        int target = SelectedQuestIndex;
        // Example: index 3 moves to 2 at the end of the row above, index 4 moves to 3, and index 0
        // wraps to the last tile.
        if (SelectedQuestIndex % cols == 0) //left edge
        {
            if (SelectedQuestIndex == 0)//corner
            {
                //wrap to right
                target = gridSize;
            }
            else
            {
                //go up 
                target--;
            }
        }
        else
        {
            target--;
        }

        SelectQuest(target);
    }

    void GridMoveRight()
    {
        int target = SelectedQuestIndex;
        // At the right edge, index 2 goes to 3 (start of the row below), and the last tile (8 in a
        // full grid) wraps to 0.
        if ((SelectedQuestIndex + 1) % cols == 0 || SelectedQuestIndex == gridSize) //Right edge
        {
            if (SelectedQuestIndex == gridSize)//corner
            {
                //wrap to left
                target = 0;
            }
            else
            {
                //go down 
                target++;
            }
        }
        else
        {
            target++;
        }
        SelectQuest(target);
    }

    void GridMoveUp()
    {
        int target = SelectedQuestIndex;

        // Indexes 0 to 2 are the top row and do not move; index 5 moves to 2.
        if (SelectedQuestIndex < cols)//up edge
        {
            return;
        }
        else
        {
            target -= cols;
        }
        SelectQuest(target);
    }

    void GridMoveDown()
    {
        // With nine tiles, indexes 6 to 8 stay and 5 moves to 8. With five tiles, gridSize 4
        // blocks anything above 1, so index 2 stays because 5 does not exist, while 0 moves to 3.
        if (SelectedQuestIndex > gridSize - cols)//down edge
        {
            return;
        }
        int target = SelectedQuestIndex;
        target += cols;
        SelectQuest(target);
    }

    public void OnQuestClicked()
    {
        QuestState state = QuestLog.GetQuestState(SelectedQuest.QuestName);
        // Only active or grantable quests respond, the same states isQuestTrackable accepts.
        if (state == QuestState.Active || state == QuestState.Grantable)
        {
            if (SelectedQuest.QuestName == _currentTrackedQuest)
            {
                OnUntrack();
                // Choosing the tracked quest again untracks it and clears the saved variable, so
                // it is not restored.
                DialogueLua.SetVariable(savedTrackedQuest, string.Empty);
                return;
            }
            // Untracks any previous quest first so only one tile shows the tracked border.
            OnUntrack();
            OnTrack(SelectedQuest);
        }
    }

    public void OnQuestClickedMouse(UI_QuestTile tile)
    {
        // Sets the selection without the selection visuals, then handles the click like Submit.
        SelectedQuest = tile;
        SelectedQuestIndex = tile.index;
        OnQuestClicked();

        
    }

    public void OnTrack(UI_QuestTile tile)
    {
        _currentTrackedQuest = tile.QuestName;

        tile.OnQuestTracked();
        manager.isTrackingQuest = true;

        // Completes any running punch first so repeated punches don't stack and leave the scale
        // off.
        tile.transform.DOComplete();
        // Punches the scale by 0.2 over 0.3 seconds on unscaled time.
        tile.transform.DOPunchScale(Vector3.one * 0.2f, 0.3f, 2,1).SetUpdate(true);
        UpdateObjectiveMarkerLoc();
        ObjectiveMarker.gameObject.SetActive(true);
        UpdateTrackLabelButton();
        DialogueLua.SetVariable(savedTrackedQuest, _currentTrackedQuest);
        _playerGlobalData.SaveData();
    }

    /// <summary>
    /// Does what OnTrack does for state, marker and save, but without tile visuals, punch or label
    /// update, so it works without a built grid.
    /// </summary>
    public void ForceObjectiveMarker(string quest)
    {
        _currentTrackedQuest = quest;
        manager.isTrackingQuest = true;

        UpdateObjectiveMarkerLoc();
        ObjectiveMarker.gameObject.SetActive(true);
        DialogueLua.SetVariable(savedTrackedQuest, _currentTrackedQuest);
        _playerGlobalData.SaveData();
    }

    public void UpdateObjectiveMarkerLoc()
    {
        // A succeeded quest is untracked instead of given a marker.
        if (QuestLog.GetQuestState(_currentTrackedQuest) == QuestState.Success)
        {
            OnUntrack();
            return;
        }
        ObjectiveMarker.TargetWorldTransform = 
            ObjectiveMarker.GetMarkerForQuestEntry(_currentTrackedQuest, _currentTrackedEntry(), _playerGlobalData.CurrentZone);
    }

    /// <summary>
    /// Sets the tracked quest and its Lua variable only: no marker, tile visuals or save.
    /// </summary>
    public void TrackQuest(string quest)
    {
        _currentTrackedQuest = quest;
        manager.isTrackingQuest = true;
        DialogueLua.SetVariable(savedTrackedQuest, quest);
    }

    public void OnUntrack()
    {
        // An empty name means nothing is tracked, so there is nothing to undo.
        if (_currentTrackedQuest == string.Empty)
        {
            return;
        }
        ObjectiveMarker.TargetWorldTransform = null;
        // The tile can be missing when the grid is not built or the quest was filtered out.
        UI_QuestTile tileCurrent = getTileFromQuestName(_currentTrackedQuest);
        if (tileCurrent != null)
        {
            tileCurrent.OnQuestUntracked();
        }
        _currentTrackedQuest = string.Empty;
        manager.isTrackingQuest = false;
        UpdateTrackLabelButton();
    }

    public void UpdateTracker()
    {
        QuestTracker.Resume();
    }

    public void UpdateTrackLabelButton()
    {
        if (SelectedQuest==null)
        {
            return;
        }
        // A rich-text style prefix that goes in front of the localized track or untrack word.
        string startString = "<style=\"menu/submit\"> ";
        if (_currentTrackedQuest == SelectedQuest.QuestName)
        {
            TMP_TrackText.text = startString +  tableSettings.GetField("untrack").GetTextForLanguage(_playerGlobalData.LANGUAGE_ID);
            TrackLabelRoot.gameObject.SetActive(true);
            return;
        }
        if (_currentTrackedQuest != SelectedQuest.QuestName)
        {
            // A quest that is neither tracked nor trackable hides the label.
            if (isQuestTrackable(SelectedQuest))
            {
                TMP_TrackText.text = startString + tableSettings.GetField("track").GetTextForLanguage(_playerGlobalData.LANGUAGE_ID);
                TrackLabelRoot.gameObject.SetActive(true);
                return;
            }
            TrackLabelRoot.gameObject.SetActive(false);
            return;
        }
        
    }

    public void SelectQuest(int q)
    {
        // The old tile is deselected only when the index changes, so reselecting the same tile
        // leaves it highlighted.
        if (SelectedQuestIndex != q)
        {
            DeselectQuest();
        }
        SelectedQuestIndex = q;
        SelectedQuest = QuestTiles[q];
        // The tile's selection also calls UpdateDisplay, which refills the description panels.
        SelectedQuest.OnQuestSelected();

        ScrollSelect.CurrentSelectedGameObject = SelectedQuest.gameObject;

        OnQuestSelected?.Invoke();

        UpdateTrackLabelButton();
    }

    public void SelectQuestMouse(UI_QuestTile tile)
    {
        // Hover is ignored while the window is unfocused.
        if (!Application.isFocused)
        {
            return;
        }
        if (SelectedQuestIndex != tile.index)
        {
            DeselectQuest();
        }
        SelectedQuest = tile;
        SelectedQuestIndex = tile.index;
        SelectedQuest.OnQuestSelected();

        ScrollSelect.CurrentSelectedGameObject = SelectedQuest.gameObject;

        OnQuestSelected?.Invoke();

        UpdateTrackLabelButton();
    }

    public bool isQuestTrackable(UI_QuestTile q)
    {
        QuestState state = QuestLog.GetQuestState(q.QuestName);
        if (state == QuestState.Grantable || state == QuestState.Active)
        {
            return true;
        }
        return false;
    }

    public void DeselectQuest()
    {
        SelectedQuest.OnQuestDeselected();
    }

    public UI_QuestTile getTileFromQuestName(string questName)
    {
        // Linear search returning the first match, or null if there is none.
        foreach(UI_QuestTile tile in QuestTiles)
        {
            if (tile.QuestName == questName)
            {
                return tile;
            }
        }
        return null;
    }

    public int GetActiveQuestEntry(string quest)
    {
        if (string.IsNullOrEmpty(quest))
        {
            return -1;
        }
        int entryCount = QuestLog.GetQuestEntryCount(quest);
        // A grantable quest returns 99 whatever its entries are.
        if (QuestLog.GetQuestState(quest) == QuestState.Grantable)
        {
            return 99;
        }
        // Entries are numbered from 1. Example: entry 1 succeeded, 2 active, 3 unassigned gives 2;
        // no active entry gives -1.
        for (int index = 1; index <= entryCount; index++)
        {
            if (QuestLog.GetQuestEntryState(quest, index) == QuestState.Active)
            {
                return index;
            }
        }
        return -1;
    }

    public void UpdateDisplay(string questName)
    {
        QuestState state = QuestLog.GetQuestState(questName);
        TMP_Title.text = QuestLog.GetQuestTitle(questName);

        bool showDescription = false;
        TMP_QuestEnd.gameObject.SetActive(false);
        // Active, Success and Grantable show the description. Any other state, including the
        // combined-flag case, leaves it false and shows the locked panel.
        switch (state)
        {
            case QuestState.Unassigned:

            break;
            case QuestState.Active:
                showDescription = true;
            break;
            case QuestState.Success:
                TMP_QuestEnd.gameObject.SetActive(true);
                showDescription = true;
                break;
            case QuestState.Grantable:
                showDescription = true;
                break;
            case QuestState.Unassigned | QuestState.Active:
                break;
        }

        // The top description is written for every state, locked ones included.
        QuestDescriptionTop.TMP_EntryDescription.text = FormattedText.Parse(QuestLog.GetQuestDescription(questName), null).text;

        if (showDescription)
        {
            Description_Locked.gameObject.SetActive(false);
            Description_Active.gameObject.SetActive(true);


            foreach (Transform child in QuestEntriesRoot.transform)
            {
                Destroy(child.gameObject);
            }
            string text = "";
            // For an unfinished quest the shown text is the first active entry, or stays empty if
            // none is active.
            if (state != QuestState.Success)
            {

                for (int entries = QuestLog.GetQuestEntryCount(questName), i = 1; i <= entries; ++i)
                {
                    if (QuestLog.GetQuestEntryState(questName, i) == QuestState.Active)
                    {
                        text = QuestLog.GetQuestEntry(questName, i);
                        break;
                    }
                }
            }
            else
            {
                // A completed quest shows its description here instead of an entry.
                text = QuestLog.GetQuestDescription(questName);
            }

            // Exactly one entry is added after the old ones are queued for destruction.
            Instantiate(QuestDescriptionEntryPrefab.gameObject, QuestEntriesRoot).GetComponent<UI_QuestEntryDescription>().InitEntry(text);

            return;
        }
        Description_Locked.gameObject.SetActive(true);
        Description_Active.gameObject.SetActive(false);
        TMP_DescriptionLocked.text = GenericTextQuest.GetField("Locked").GetTextForLanguage(_playerGlobalData.LANGUAGE_ID);
    }
}
