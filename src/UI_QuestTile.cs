/*
 * Drives one tile of the quest grid: its icon, number, completed badge, selection outline and
 * tracked-border animation, all chosen from the quest's Dialogue System state and Lua quest
 * fields. The view manager sets QuestName, questManager and index, then calls Init. Pointer events
 * are forwarded to the manager, which calls back into OnQuestSelected, OnQuestDeselected and the
 * track methods. Unassigned quests keep the off color and their normal picture even when selected.
 * Other quests switch to the selected picture, at full color and without desaturation, while
 * selected.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using Parallax;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_QuestTile : MonoBehaviour
{
    [HideInInspector]
    public string QuestName;
    [HideInInspector]
    public UI_QuestViewManager questManager;

    [HideInInspector]
    public UI_QuestTile left;
    [HideInInspector]
    public UI_QuestTile right;
    [HideInInspector]
    public UI_QuestTile down;
    [HideInInspector]
    public UI_QuestTile top;


    public Image QuestIcon;
    /// <summary>
    /// Position in the manager's tile list; the grid navigation is done by this number.
    /// </summary>
    public int index;

    public Outline outline;
    public TextMeshProUGUI TMP_number;
    public GameObject CompletedBadge;
    public Color QuestIconOffColor;
    public Color QuestIconOnColor;
    public Color QuestIconOnDeselectedColor;
    private Button button;

    public GameObject SFX_Select;

    public Material _mat;
    public Material _matDesat;
    public Animator TrackedBorder;

    public void Desaturate(bool t)
    {
        // True puts on the desaturated material; false restores the normal one.
        QuestIcon.material = t ? _matDesat : _mat;
    }

    public void Init()
    {
        // Resets the tracked border first so a fresh tile starts untracked; the tracked check
        // below can turn it back on.
        OnQuestUntracked();
        Sprite image_ = Resources.Load<Sprite>(DialogueLua.GetQuestField(QuestName, "Pictures").asString);
        QuestState state = QuestLog.GetQuestState(QuestName);
        button = GetComponent<Button>();
        QuestIcon.sprite = image_;
        outline.enabled = false;
        TMP_number.text = DialogueLua.GetQuestField(QuestName, "Number").asString;
        // A succeeded quest is not unassigned, so it also reaches the else branch below, where the
        // tracked check runs again.
        if (state == QuestState.Success)
        {
            CompletedBadge.SetActive(true);
            OnQuestUntracked();
        }
        else
        {
            CompletedBadge.SetActive(false);
        }
        if (state == QuestState.Unassigned)
        {
            QuestIcon.color = QuestIconOffColor;
        }
        else
        {
            QuestIcon.color = QuestIconOnDeselectedColor;
            Desaturate(true);
            // Reads the manager's tracked quest, so questManager must be set before Init is
            // called.
            if (questManager._currentTrackedQuest == QuestName)
            {
                OnQuestTracked();
            }
            else
            {
                OnQuestUntracked();
            }
        }
        SFX_Select.SetActive(false);
    }

    public void OnClickedMouse()
    {
        if (!PlayerGlobalData.Instance.UIMANAGER.canInteractWithUI)
        {
            return;
        }
        questManager.OnQuestClickedMouse(this);
    }

    /// <summary>
    /// Only the tile's look is reset; the manager keeps its SelectedQuest and index, so keyboard
    /// moves continue from this tile.
    /// </summary>
    public void OnPointerExit()
    {
        if (!PlayerGlobalData.Instance.UIMANAGER.canInteractWithUI)
        {
            return;
        }
         OnQuestDeselected();
    }
    public void OnPointerEnter()
    {
        if (!PlayerGlobalData.Instance.UIMANAGER.canInteractWithUI)
        {
            return;
        }
        questManager.SelectQuestMouse(this);
    }
    public void OnQuestSelected()
    {
        if (questManager == null)
        {
            // Falls back to a scene search when no manager has been assigned.
            questManager = FindObjectOfType<UI_QuestViewManager>();
        }
        questManager.UpdateDisplay(QuestName);
        outline.enabled = true;
        SFX_Select.SetActive(true);
        // Unassigned quests skip the highlight and keep the off color and normal picture.
        if (QuestLog.GetQuestState(QuestName) != QuestState.Unassigned)
        {
            Sprite image_ = Resources.Load<Sprite>(DialogueLua.GetQuestField(QuestName, "PicitureSelected").asString);
            QuestIcon.sprite = image_;
            QuestIcon.color = Color.white;
            Desaturate(false);
        }
    }
    public void OnQuestDeselected()
    {
        outline.enabled = false;
        SFX_Select.SetActive(false);
        // Reloads the normal picture, undoing the one that OnQuestSelected set.
        Sprite image_ = Resources.Load<Sprite>(DialogueLua.GetQuestField(QuestName, "Pictures").asString);
        QuestIcon.sprite = image_;
        QuestState state = QuestLog.GetQuestState(QuestName);
        if (state == QuestState.Unassigned)
        {
            QuestIcon.color = QuestIconOffColor;
        }
        else
        {
            QuestIcon.color = QuestIconOnDeselectedColor;
            Desaturate(true);
        }
    }
    public void OnQuestTracked()
    {
        TrackedBorder.SetBool("track", true);
    }
    public void OnQuestUntracked()
    {
        TrackedBorder.SetBool("track", false);
    }
}
