/*
 * Shows one save slot on the save-selection screen. Initialize snaps the slot to its rest height
 * and reads the slot's "GameSummary" record through the PixelCrushers SaveSystem. It then shows
 * either the New Save view or the existing save's stats, and records which in emptySave and
 * summaryData. The confirm and cancel methods slide the slot to UI_SaveSelection's center and back
 * with unscaled DOTween tweens. EraseRequestAccepted switches the view to New Save and deletes the
 * slot. Selection events forward slotNum to UI_SaveSelection.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System;
using PixelCrushers;
using UnityEngine.EventSystems;

public class UI_SaveSlot : MonoBehaviour, ISelectHandler
{
    public CanvasGroup group;
    public RectTransform rect;

    public TextMeshProUGUI TMP_location;
    public TextMeshProUGUI TMP_happiness;
    public TextMeshProUGUI TMP_lighbulbs;
    public TextMeshProUGUI TMP_energy;
    public TextMeshProUGUI TMP_date;
    public TextMeshProUGUI TMP_playtime;

    public UI_SaveSelection saveSelection;
    public GameObject completedGameIndicator;

    public int slotNum;

    public GameObject NewSave;
    public GameObject ExistingSave;
    public CanvasGroup NewSaveGrp;

    public Button button;

    public TownZone targetTown;
    public string checkpointName;

    public float YAnchorPosition;

    /// <summary>
    /// Holds the loaded summary for an existing save and is null whenever the slot shows New Save.
    /// [NonSerialized] keeps Unity from saving it with the component.
    /// </summary>
    [NonSerialized]
    public GameSummarySaver.Data summaryData;

    public bool emptySave=true;

    public void Initialize()
    {
        // DOKill stops any running slide without finishing it, so no leftover tween moves the slot
        // after it is snapped back to YAnchorPosition.
        rect.DOKill();
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, YAnchorPosition);
        if (SaveSystem.HasSavedGameInSlot(slotNum))
        {
            // Only the GameSummary entry of the stored game is deserialized. A null result counts
            // as an empty slot.
            GameSummarySaver.Data loadedSummary = SaveSystem.Deserialize<GameSummarySaver.Data>(SaveSystem.storer.RetrieveSavedGameData(slotNum).GetData("GameSummary"), null);
            if (loadedSummary == null)   // No data in slot; show New Game button:
            {
                showNewSave();
                return;
            }
            DisplaySaveData(loadedSummary);
        } 
        else
        {
            showNewSave();
        }
    }

    void showNewSave()
    {
        emptySave = true;
        NewSave.SetActive(true);
        completedGameIndicator.gameObject.SetActive(false);
        ExistingSave.SetActive(false);
        // Pairs with emptySave = true, so other code can test either one for an empty slot.
        summaryData = null;
    }

    public void ConfirmStartSelected()
    {
        // The button is disabled so it cannot be pressed again while the start is being confirmed.
        button.interactable = false;
        rect.DOComplete();
        rect.DOAnchorPosY(saveSelection.YAnchorCenter, 0.5f).SetUpdate(true);
    }
    
    public void ConfirmStartHide()
    {
        group.DOComplete();
        group.DOFade(0, 0.2f).SetUpdate(true);
    }

    public void CancelStartUnHide()
    {
        button.interactable = true;
        rect.DOComplete();
        // The return time grows with slot number: slot 1 takes 0.1 s and slot 3 takes 0.3 s, so
        // lower slots settle first.
        rect.DOAnchorPosY(YAnchorPosition, 0.1f*slotNum).SetUpdate(true);
        group.DOComplete();
        group.DOFade(1, 0.2f).SetUpdate(true);
        group.blocksRaycasts = false;
    }

    public void OnEnable()
    {
        // Raycast blocking starts off on each enable and is switched back on by EraseDone.
        group.blocksRaycasts = false;
    }

     public void OnDisable()
    {
        group.blocksRaycasts = false;
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, YAnchorPosition);
        rect.DOComplete();
    }

    private void DisplaySaveData(GameSummarySaver.Data d)
    {
        // Each <sprite=N> tag inserts a glyph from the TextMeshPro sprite asset before its number.
        TMP_happiness.text = "<sprite=1> "+ d.happiness.ToString();
        TMP_lighbulbs.text = "<sprite=4> " + d.lightulb.ToString();
        TMP_energy.text = "<sprite=0> " + d.energy.ToString();
        TMP_date.text = d.saveTime;

        TimeSpan t = TimeSpan.FromSeconds(d.playTime);
        // playTime is in seconds: 3725 gives 1 h 2 min 5 s, shown as 01:02:05.
        TMP_playtime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);

        targetTown = d.currentZone;
        checkpointName = d.lastCheckpoint;

        string townkey = "";
        TextTable tt = PlayerGlobalData.Instance.GlobalTextTable;
        // The location label is the localized text for the zone's key. A zone with no case here
        // leaves the label empty.
        switch(targetTown)
        {
            case TownZone.Hub:
                townkey = tt.GetField("neigh.south").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
                break;
            case TownZone.North:
                townkey = tt.GetField("neigh.north").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
                break;
            case TownZone.East:
                townkey = tt.GetField("neigh.east").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
                break;
            case TownZone.West:
                townkey = tt.GetField("neigh.west").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
                break;
            case TownZone.South:
                townkey = tt.GetField("neigh.south").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
                break;
        }
        TMP_location.text = townkey;

        completedGameIndicator.gameObject.SetActive(d.gameComplete);
        emptySave = false;
        NewSave.SetActive(false);
        ExistingSave.SetActive(true);
        summaryData = d;
    }

    public void EraseRequestAccepted()
    {
        group.blocksRaycasts = false;
        // The view switches to New Save before the slot's stored data is deleted.
        ExistingSave.SetActive(false);
        emptySave = true;
        EraseDone();
        SaveSystem.DeleteSavedGameInSlot(slotNum);
    }

    void EraseDone()
    {
        completedGameIndicator.SetActive(false);
        // New Save is reset to transparent and fades in over 0.5 s on unscaled time.
        NewSaveGrp.alpha = 0;
        NewSave.SetActive(true);
        NewSaveGrp.DOFade(1, 0.5f).SetUpdate(true);

        // Clicks are only accepted again if no start confirmation is in progress.
        if(saveSelection.isInStartConfirmation)
        {
            group.blocksRaycasts = false;
        }
        else
        {
            group.blocksRaycasts = true;
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        //This is to avoid the window focus system to call this function all the time, defeating the purpose of said window focus fix.
        //Ultimately, sometimes the window looses focus if you alt+tab, thus all the UI loosing selection and then refocusing the window and
        //calling again OnSelect, OnDeselect badly, this can block inputs or other things
        //Return if app is not currently in focus
        if (!Application.isFocused)
            return;

        saveSelection.SelectSlot(slotNum);
    }
}
