/*
 * Shows and hides one settings page for a UI_SettingViewManager. Show blocks the manager's input,
 * resets each option, activates the page and fades it in. Input comes back only when the fade's
 * OnComplete calls ShowFadeDone. Hide finishes the fade and deactivates the page, and titles are
 * read from a localization table.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Audio;
using PixelCrushers;
using InControl;
using UnityEngine.SceneManagement;

public class UI_SettingsSubview : MonoBehaviour
{  
    public UI_SettingViewManager manager;
    public CanvasGroup canvasGroup;
    public SettingMenuOption[] options;
    public SettingMenuOption selectedOption;
    public SettingMenuOption_EnumList screenResOptions;

    public ScrollRectFocusSelection focusSelection;
    public string ViewTitle;

    public int currentIndex;
    public RectTransform rect;
    public AudioMixer masterMixer;
    public bool resetPosShow = true;

    public TextTable tableSettings;

    public void Show()
    {
        // Input stays off until the fade-in completes, so no selection is made on a half-visible
        // page.
        manager.canInteract = false;
        manager.currentDelay = manager.delayBetweenInputs;

        if(resetPosShow)
        rect.anchoredPosition = new Vector2(0, 0);

        currentIndex = 0;
        canvasGroup.alpha = 0f;

        // Each option reloads its current value and starts unselected before the page appears.
        for (var i = 0; i < options.Length; i++)
        {
            options[i].InitValues();

            options[i].OnDeselected();
        }
        gameObject.SetActive(true);

        if (PlayerGlobalData.Instance.ControllerInputs)
        {
            manager.SelectButton(0);
        }
        else if (!PlayerGlobalData.Instance.ControllerInputs && PlayerGlobalData.Instance.UsingKeyboard)
        {
            manager.SelectButton(0);
        }

        // SetUpdate(true) runs the fade on unscaled time, so it still plays while the game is
        // paused; it lasts one input delay.
        canvasGroup.DOFade(1f, manager.delayBetweenInputs).SetUpdate(true).OnComplete(ShowFadeDone);
        canvasGroup.interactable = true;

        RefreshTitle();
    }

    public void RefreshTitle()
    {
        manager.tmp_viewTitle.text = GetLoc(tableSettings, ViewTitle);
    }

    public void ShowFadeDone()
    {
        manager.canInteract = true;
    }

    public void Hide()
    {
        canvasGroup.interactable = false;
        // Ends any running fade at once, before the object is deactivated.
        canvasGroup.DOComplete();
        manager.currentDelay = manager.delayBetweenInputs;
        this.enabled = false;
        gameObject.SetActive(false);
    }

    [Button("Get Options")]
    public void GetChildrenOptions()
    {
        // Editor button that fills options from every SettingMenuOption under this object.
        options = gameObject.GetComponentsInChildren<SettingMenuOption>();
    }
    public void CloseSubView()
    {
        manager.GoBack(this);
    }

    public void ForceRefreshValues()
    {

    }

    public string GetLoc(TextTable table, string key)
    {
        // Looks up the key's field and returns its text for the player's current language ID.
        return table.GetField(key).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
    }
}
