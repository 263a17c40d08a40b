/*
 * Shows localized tutorial text in a pop-up that fades in and slides up from below the screen,
 * then hides it. Show is for gameplay: its tweens run on scaled time, and Update counts scaled
 * seconds up to popupduration before calling Hide. The ShowInPause overloads use unscaled tweens
 * and a realtime AutoHide coroutine, so they animate and close while time is stopped. Each show
 * first completes running tweens and stops AutoHide, so a new pop-up starts from the offscreen
 * position.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using DG.Tweening;
using PixelCrushers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TutorialPopUpManager : MonoBehaviour
{
    public CanvasGroup group;
    public RectTransform popupRoot;
    public TextMeshProUGUI txt;

    public TextMeshProUGUI txt_yes;
    public TextMeshProUGUI txt_no;


    public float popupduration = 10f;
    float _currentShowDuration;

    bool isShowing;

    public PixelCrushers.TextTable table;

    public PixelCrushers.TextTable settings;

    [SerializeField] public float offscreenY = -600f;
    [SerializeField] public float endPosY = -300f;

    [SoundGroup]
    public string soundShow;
    [SoundGroup]
    public string soundHide;

    /// <summary>
    /// Maps each tutorial to its text-table key; a value with no case falls back to the crouch key.
    /// </summary>
    string keyFromTuto(tutos t)
    {
        switch (t)
        {
            case tutos.crouch:
                return "tuto.crouch";

            case tutos.shock:
                return "tuto.shock";

            case tutos.climb:
                return "tuto.climb";

            case tutos.ledges:
                return "tuto.ledges";

            case tutos.treillis:
                return "tuto.treillis";

            case tutos.quest:
                return "tuto.quest";

            case tutos.note:
                return "tuto.note";

            case tutos.map:
                return "tuto.map";

            case tutos.photo:
                return "tuto.photo";

            case tutos.elec:
                return "tuto.elec";

            case tutos.look:
                return "tuto.look";

            case tutos.mapTrack:
                return "tuto.mapKibblin";
            case tutos.squeak:
                return "tuto.squeak";
            case tutos.speakfollower:
                return "tuto.speakFollower";

            default:
                return "tuto.crouch";
        }
    }


    public void Show(tutos targetTuto)
    {
        // As in ShowInPause, an older AutoHide is stopped so it cannot hide this pop-up early.
        this.StopAllCoroutines();
        txt.text = table.GetField(keyFromTuto(targetTuto)).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
        _currentShowDuration = 0;
        
        this.DOComplete();
        group.DOComplete();
        popupRoot.DOComplete();
        popupRoot.gameObject.SetActive(true);
        // Show and Hide use the fixed values -600 and -300, so changing offscreenY and endPosY
        // affects only ShowInPause and AutoHide.
        popupRoot.anchoredPosition = new Vector2(0f, -600f);

        group.DOFade(1, .25f);
        popupRoot.DOAnchorPosY(-300f, 1f).SetEase(Ease.InOutCubic);
        isShowing = true;
        // Enabling the component restarts Update, which runs the timer for this pop-up.
        this.enabled = true;

        MasterAudio.PlaySoundAndForget(soundShow, 0.75f);

    }


    public void ShowInPause(string key,TextTable Overridetable)
    {
        this.StopAllCoroutines();
        txt.text = Overridetable.GetField(key).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
        _currentShowDuration = 0;
        
        this.DOComplete();
        group.DOComplete();
        popupRoot.DOComplete();
        popupRoot.gameObject.SetActive(true);
        popupRoot.anchoredPosition = new Vector2(0f, offscreenY);

        // SetUpdate(true) runs the tween on unscaled time, so it plays while the game is paused.
        group.DOFade(1, .25f).SetUpdate(true);
        popupRoot.DOAnchorPosY(endPosY, .5f).SetEase(Ease.InOutCubic).SetUpdate(true);
        MasterAudio.PlaySoundAndForget(soundShow, 0.75f);

        StartCoroutine(AutoHide());
    }

    public void ShowInPause(string key_body, string key_yes, string key_no, TextTable Overridetable)
    {
        this.StopAllCoroutines();
        txt.text = Overridetable.GetField(key_body).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
        _currentShowDuration = 0;
        
        this.DOComplete();
        group.DOComplete();
        popupRoot.DOComplete();
        popupRoot.gameObject.SetActive(true);
        popupRoot.anchoredPosition = new Vector2(0f, offscreenY);

        group.DOFade(1, .25f).SetUpdate(true);
        popupRoot.DOAnchorPosY(endPosY, .5f).SetEase(Ease.InOutCubic).SetUpdate(true);
        MasterAudio.PlaySoundAndForget(soundShow, 0.75f);

        StartCoroutine(AutoHide());
    }

    IEnumerator AutoHide()
    {
        // The wait is in real time: with popupduration 10, the pop-up closes ten real seconds
        // later even when the time scale is zero.
        yield return new WaitForSecondsRealtime(popupduration);

        group.DOFade(0, .35f).SetUpdate(true);
        popupRoot.DOAnchorPosY(offscreenY, .5f).SetEase(Ease.InCirc).
        OnComplete(() => HideDone()).SetUpdate(true);
        MasterAudio.PlaySoundAndForget(soundHide, 0.5f);
    }

    public void Hide()
    {
        // Disabling the component stops Update, so the timer is not reset here and stays frozen
        // until the next Show clears it.
        this.enabled = false;
        isShowing = false;

        group.DOFade(0, .35f);
        popupRoot.DOAnchorPosY(-600f, .5f).SetEase(Ease.InCirc).
        OnComplete(() => HideDone());
        MasterAudio.PlaySoundAndForget(soundHide, 0.5f);
    }

    public void HideInstant()
    {
        // Acts only when isShowing is true. Only Show sets it, and Hide or HideInstant clear it.
        if (!isShowing) return;

        this.enabled = false;
        isShowing = false;

     
        // Running fade and slide tweens jump to their end values before the root is deactivated.
        group.DOComplete();
        popupRoot.DOComplete();
        popupRoot.gameObject.SetActive(false);
    }

    void HideDone()
    {
        popupRoot.DOComplete();
        popupRoot.gameObject.SetActive(false);
    }

    public void Update()
    {
        if (isShowing)
        {
            // Time.deltaTime is scaled, so this timer stops while the game is paused. With
            // popupduration 10, the pop-up hides after 10 seconds of unpaused play.
            _currentShowDuration += Time.deltaTime;
        }

        // Every show resets the total to 0, so time left over from an earlier pop-up cannot
        // trigger Hide on the next one.
        if (_currentShowDuration >= popupduration)
        {
            Hide();
        }

    }
}
