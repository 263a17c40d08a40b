/*
 * Pages through a set of canvas-group pages with matching nav indicators, showing one page at a
 * time. Show resets to the first page through Start, fades the root in and takes the shared menu
 * inputs. Update then waits initDelay seconds of unscaled time before reacting to left or
 * page-left and right or page-right presses. GoLeft and GoRight fade the current page out and its
 * clamped neighbour in, punch its scale, and restart that side's sound object. All tweens use
 * SetUpdate(true), so they run even when Time.timeScale is zero.
 */
using System;
using DG.Tweening;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

public class DEMO_UI_ControlPageSwap : MonoBehaviour
{
    public Action OnClosed;
    float initDelay = 0.2f;
    public CanvasGroup[] Pages;
    public ProceduralImage[] nav;
    public Color navDisabledColor;
    /// <summary>
    /// Indexes both Pages and nav, so nav must be at least as long as Pages.
    /// </summary>
    int currentPage;
    MenuActionsSet MenuInputs;
    public CanvasGroup root;
    public GameObject SFX_L;
    public GameObject SFX_R;
    float fadeDuration = 0.2f;
    float currentDelay = 0f;
    /// <summary>
    /// Runs as Unity's Start and again from Show, so each Show returns to page 0 with every other
    /// page invisible and its indicator dimmed.
    /// </summary>
    public void Start()
    {
        for (int i = 0; i < Pages.Length; i++)
        {
            Pages[i].alpha = 0;
            nav[i].color = navDisabledColor;
        }
        currentPage = 0;
        Pages[currentPage].alpha = 1;
        nav[currentPage].color = Color.white;
    }

    public void Show()
    {
        Start();
        currentDelay = 0;
        MenuInputs = PlayerGlobalData.Instance.UIMANAGER.MenuInputs;
        root.DOComplete();
        root.alpha = 0;
        gameObject.SetActive(true);
        root.DOFade(1, fadeDuration).SetUpdate(true);
    }


    public void Hide()
    {
        gameObject.SetActive(false);
        if (OnClosed != null)
            OnClosed();
    }

    public void Update()
    {
        // MenuInputs is assigned only in Show, so no input is read before the first Show.
        if (MenuInputs == null) return;
        if (currentDelay < initDelay)
        {
            currentDelay += Time.unscaledDeltaTime;
            return;
        }



        MenuInputs.MoveLeft.StateThreshold = 0.7f;
        MenuInputs.MoveUp.StateThreshold = 0.7f;
        MenuInputs.MoveDown.StateThreshold = 0.7f;
        MenuInputs.MoveRight.StateThreshold = 0.7f;


        if (MenuInputs.MoveLeft.WasPressed || MenuInputs.PageLeft.WasPressed) GoLeft();
        if (MenuInputs.MoveRight.WasPressed || MenuInputs.PageRight.WasPressed) GoRight();
    }

    public void GoLeft()
    {
        StopTweens();
        Pages[currentPage].DOFade(0, fadeDuration).SetUpdate(true);
        nav[currentPage].color = navDisabledColor;
        currentPage -= 1;
        // Clamped, not wrapped: on page 0 the same page fades out and back in, and the sound still
        // plays.
        if (currentPage < 0)
            currentPage = 0;
        Pages[currentPage].DOFade(1, fadeDuration).SetUpdate(true);
        Pages[currentPage].transform.DOPunchScale(Vector3.one * 0.05f, fadeDuration, 10, 1).SetUpdate(true);
        nav[currentPage].color = Color.white;
        nav[currentPage].transform.DOPunchScale(Vector3.one * 0.25f, fadeDuration, 10, 1).SetUpdate(true);
        // Turning the object off and on again retriggers whatever it does on enable, even if it
        // was already active.
        SFX_L.SetActive(false);
        SFX_L.SetActive(true);
    }

    public void GoRight()
    {
        StopTweens();
        Pages[currentPage].DOFade(0, fadeDuration).SetUpdate(true);
        nav[currentPage].color = navDisabledColor;
        currentPage += 1;
        if (currentPage > Pages.Length - 1)
            currentPage = Pages.Length - 1;
        Pages[currentPage].DOFade(1, fadeDuration).SetUpdate(true);
        Pages[currentPage].transform.DOPunchScale(Vector3.one * 0.05f, fadeDuration, 10, 1).SetUpdate(true);
        nav[currentPage].color = Color.white;
        nav[currentPage].transform.DOPunchScale(Vector3.one * 0.25f, fadeDuration, 10, 1).SetUpdate(true);
        SFX_R.SetActive(false);
        SFX_R.SetActive(true);
    }

    void StopTweens()
    {
        for (int i = 0; i < Pages.Length; i++)
        {
            Pages[i].DOComplete();
            Pages[i].transform.DOComplete();
            nav[currentPage].transform.DOComplete();
        }
    }
}
