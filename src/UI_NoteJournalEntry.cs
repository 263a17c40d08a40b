/*
 * Fills one journal row from a NoteJournalEntryData and shows its selection state. InitData writes
 * the localized zone name and description, the actor, the answer and an optional clue picture,
 * then dims the row. Keyboard or gamepad selection and pointer hover both go to the same
 * OnSelected/OnDeselected pair, which toggle a border and fade the canvas group between 1 and
 * 0.25. A click on the picture hands selection to the owning view manager, which InitData must
 * have set, and asks it to zoom only when a picture exists.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using UnityEngine.EventSystems;

public class UI_NoteJournalEntry : MonoBehaviour, IDeselectHandler, ISelectHandler, IPointerEnterHandler, IPointerExitHandler
{

    public GameObject PictureContainer;
    public GameObject AnswerContainer;

    public TextMeshProUGUI TMP_ZoneLabel;
    public TextMeshProUGUI TMP_ZoneName;
    public TextMeshProUGUI TMP_FromLabel;
    public TextMeshProUGUI TMP_FromActor;
    public TextMeshProUGUI TMP_Desc;
    public TextMeshProUGUI TMP_AnswerLabel;
    public TextMeshProUGUI TMP_Answer;
    public TextMeshProUGUI TMP_Zoom;

    public Image CluePicture;

    public CanvasGroup Border;
    public CanvasGroup canvasGroup;

    UI_NoteJournalViewManager _manager;

    public NoteJournalEntryData _data;

    public RectTransform rect;

    private bool hasPicture;


    /// <summary>
    /// Must run before any click reaches OnImageClicked, because _manager is only set here. The
    /// description is looked up in the manager's NotesTextTable, so manager._noteManager must
    /// already be assigned.
    /// </summary>
    public void InitData(NoteJournalEntryData data, bool showAnswer, UI_NoteJournalViewManager manager)
    {
        _manager = manager;
        _data = data;
        TMP_Answer.text = data.answer;
        AnswerContainer.SetActive(showAnswer);
        TMP_ZoneName.text = PlayerGlobalData.Instance.GlobalTextTable.GetField(data.zone).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
        TMP_FromActor.text = data.actor;

        string desc = _manager._noteManager.NotesTextTable.GetField(data.key_desc).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
        // Runs the localized description through the Dialogue System's text formatter with no
        // database and shows the resulting text.
        TMP_Desc.text = PixelCrushers.DialogueSystem.FormattedText.Parse(desc, null).text;
        // Alpha starts at 1 and the OnDeselected call below fades it to 0.25 over 0.25 seconds, so
        // a new row appears bright and then dims.
        canvasGroup.alpha = 1;
        if (data.picture != null)
        {
            CluePicture.sprite = data.picture;
            PictureContainer.gameObject.SetActive(true);
            hasPicture = true;
        }
        else
        {
            PictureContainer.gameObject.SetActive(false);
        }

        // Every row ends unselected and without a border. The manager's SelectEntry then
        // highlights the chosen one.
        OnDeselected();
    }

    public bool CanZoom()
    {
        return hasPicture;
    }

    public void OnSelected()
    {
        Border.gameObject.SetActive(true);
        // DOComplete ends any running fade first, so a quick select then deselect does not leave
        // two tweens driving alpha. SetUpdate(true) runs the fade on unscaled time, so it still
        // plays while the game is paused.
        canvasGroup.DOComplete();
        canvasGroup.DOFade(1, 0.25f).SetUpdate(true);
    }

    public void OnDeselected()
    {
        Border.gameObject.SetActive(false);
        canvasGroup.DOComplete();
        canvasGroup.DOFade(0.25f, 0.25f).SetUpdate(true);
    }

     public void OnPointerEnter(PointerEventData eventData)
    {
        OnSelected(); 
    }
 
    public void OnPointerExit(PointerEventData eventData) 
    {
        OnDeselected();
    }

    /// <summary>
    /// Selection goes through the manager so that its currentIndex and previously highlighted row
    /// stay in step with the click.
    /// </summary>
    public void OnImageClicked()
    {
        _manager.SelectFromMouse(this);

        if(CanZoom())
        {
            _manager.Zoom();
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        OnSelected();
    }

    public void OnDeselect(BaseEventData data)
    {
        OnDeselected();
    }


}
