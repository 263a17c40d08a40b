/*
 * Shows a minigame's title, objective and progress, with the text looked up by key in a localized
 * TextTable for the current language ID. Show stores both keys so a language change can re-render
 * the same entries while the panel is visible. UpdateObjective swaps the objective and progress
 * text, and Hide and Win close the panel after firing their hooks. Each change to the text ends
 * with RefreshFitter so the layout recomputes its size.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using InControl;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.SequencerCommands;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_MinigameObjective : MonoBehaviour
{
    [FoldoutGroup("hooks")] public UnityEvent OnShow;
    [FoldoutGroup("hooks")] public UnityEvent OnHide;
    [FoldoutGroup("hooks")] public UnityEvent OnUpdate;
    [FoldoutGroup("hooks")] public UnityEvent OnWin;

    [SoundGroup] public string sfx_KibblinQuestStart;

    [SerializeField] private ContentSizeFitter fitter;
    public TextMeshProUGUI TMP_Title, TMP_objective, TMP_Progress;
    public GameObject CancelButton;
    public TextTable objectiveTable;
    private bool isShowing;
    string lastTitle, lastObjectiveKey;
    public PlayerGlobalData _playerGlobalData;

    /// <summary>
    /// Progress comes from the current minigame unless hideProgress is set. OnShow fires before the
    /// object is activated, and the start sound plays at 0.45 volume.
    /// </summary>
    public void Show(string TitleKey, string ObjectiveKey, bool hideProgress, bool showCancel)
    {
        isShowing = true;
        lastTitle = TitleKey;
        lastObjectiveKey = ObjectiveKey;
        TMP_Title.text = objectiveTable.GetField(TitleKey).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
        TMP_objective.text = FormattedText.Parse(objectiveTable.GetField(ObjectiveKey)
            .GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID)).text;

        //set progress
        if (hideProgress == true)
        {
            TMP_Progress.text = "";
        }
        else
        {
            TMP_Progress.text = PlayerGlobalData.Instance.currentMinigame.currentProgress;
        }

        CancelButton.SetActive(showCancel);

        OnShow?.Invoke();
        gameObject.SetActive(true);

        //AUDIO
        MasterAudio.PlaySound(sfx_KibblinQuestStart, 0.45f);



        RefreshFitter();
    }

    /// <summary>
    /// Coroutines cannot start on an inactive object, so the delayed rebuild runs only when the
    /// panel is active in the hierarchy.
    /// </summary>
    public void RefreshFitter()
    {
        fitter.SetLayoutHorizontal();
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(refreshFitterwaitFrame());
        }
    }

    public void RefreshText()
    {
        TMP_Title.text = objectiveTable.GetField(lastTitle).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
        TMP_objective.text = FormattedText.Parse(objectiveTable.GetField(lastObjectiveKey)
            .GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID)).text;
    }

    /// <summary>
    /// Subscribes in Start and unsubscribes in OnDestroy, so a destroyed panel is not called on
    /// later language changes.
    /// </summary>
    private void Start()
    {
        _playerGlobalData.LOCALIZATION.OnLanguageChanged += LanguageChanged;
    }

    private void OnDestroy()
    {
        _playerGlobalData.LOCALIZATION.OnLanguageChanged -= LanguageChanged;
    }

    /// <summary>
    /// A hidden panel is skipped; its next Show looks the text up again anyway.
    /// </summary>
    private void LanguageChanged()
    {
        if (isShowing)
        {
            RefreshText();
        }
    }

    /// <summary>
    /// Turning the fitter object off and on at the end of the frame forces its size to be
    /// recalculated from the newly set text.
    /// </summary>
    public IEnumerator refreshFitterwaitFrame()
    {
        yield return new WaitForEndOfFrame();
        fitter.gameObject.SetActive(false);
        fitter.gameObject.SetActive(true);
    }

    public void Hide()
    {
        OnHide?.Invoke();
        gameObject.SetActive(false);
        isShowing = false;
    }

    public void Win()
    {
        OnWin?.Invoke();
        gameObject.SetActive(false);
        isShowing = false;
    }

    /// <summary>
    /// The progressText argument is discarded when the current minigame hides progress. DOComplete
    /// finishes any earlier punch before starting a new one, so rapid updates do not stack scale.
    /// </summary>
    public void UpdateObjective(string ObjectiveKey, string progressText)
    {
        OnUpdate?.Invoke();

        TMP_objective.text = FormattedText.Parse(objectiveTable.GetField(ObjectiveKey)
            .GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID)).text;
        TMP_Progress.text = progressText;

        if (PlayerGlobalData.Instance.currentMinigame.hideProgress == true)
        {
            TMP_Progress.text = "";
        }

        TMP_Progress.transform.DOComplete(false); ;
        TMP_Progress.transform.DOPunchScale(Vector3.one * 0.1f, 1.5f, 5, 0);

        RefreshFitter();
    }


    /// <summary>
    /// Changes only the progress text, with no punch animation and no fitter refresh.
    /// </summary>
    public void refreshrogress(string s)
    {
        TMP_Progress.text = s;
    }

}
