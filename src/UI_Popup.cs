/*
 * Shows a modal yes/no popup that fades in and out on unscaled time while it sets the UI manager's
 * popup and pause-transition flags. Show and Hide each start a 0.3-second fade. The fade callbacks
 * clear the transition flag, and the exit callback also hides the object and clears the popup
 * flag. Once the input delay has passed and no fade is running, Update turns Submit or Cancel into
 * Answer, which invokes OnAccept or OnRefuse and then hides.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class UI_Popup : MonoBehaviour
{
    [SerializeField] CanvasGroup group;
    [SerializeField] RectTransform content;
    [SerializeField] TextMeshProUGUI txt_body;
    [SerializeField] UI_Manager manager;

    public System.Action OnAccept;
    public System.Action OnRefuse;
    private bool isInFade;
    private float currentInputDelay = 0;
    /// <summary>
    /// Seconds of unscaled time after Show or Hide during which Answer and Update ignore input, so
    /// the press that opened the popup cannot also answer it.
    /// </summary>
    private float inputDelay = 0.35f;
    private void Start()
    {
        manager = PlayerGlobalData.Instance.UIMANAGER;
    }
    public void Show(string desc)
    {
        // Looks up the manager reference if it is not set yet; Show does nothing while it is still
        // null.
        if (manager == null)
        {
            manager = PlayerGlobalData.Instance.UIMANAGER;
        }
        if (manager == null)
        {
            return;
        }
        // Jumps any running fade to its end so two fades never run at once on the group.
        group.DOComplete();
        currentInputDelay = 0;
        isInFade = true;
        txt_body.text = desc;
        gameObject.SetActive(true);
        manager.isInPopup = true;
        manager._inPauseTransition = true;
        group.alpha = 0;

        // SetUpdate(true) makes the fade ignore the time scale, so it still plays while the game
        // is paused.
        group.DOFade(1, 0.3f).SetUpdate(true).OnComplete(EndFade); ;
    }

    public void EndFade()
    {
        isInFade = false;
        manager._inPauseTransition = false;
    }
    public void Answer(bool b)
    {
        if(currentInputDelay <= inputDelay)
        {
            return;
        }
        if (b)
        {
            OnAccept?.Invoke();
        }
        else
        {
            OnRefuse?.Invoke();
        }
        Hide();
    }

    public void Hide()
    {
        group.DOComplete();
        isInFade = true;
        currentInputDelay = 0;
        group.alpha = 1;
        manager._inPauseTransition = true;
        group.DOFade(0, 0.3f).SetUpdate(true).OnComplete(EndFadeExit);
    }

    private void EndFadeExit()
    {
        manager._inPauseTransition = false;
        gameObject.SetActive(false);
        manager.isInPopup = false;

    }

    public void Update()
    {
        if(currentInputDelay <= inputDelay)
        {
            // Uses unscaled time so the delay also runs out while the time scale is zero.
            currentInputDelay += Time.unscaledDeltaTime; ; ;
            return;
        }
        if (manager == null)
        {
            return;
        }

        if (isInFade)
        {
            return;
        }
        if (manager.MenuInputs.Submit.IsPressed)
        {
            Answer(true);
        }
        if (manager.MenuInputs.Cancel.IsPressed)
        {
            Answer(false);
        }
    }

}
