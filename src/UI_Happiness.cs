/*
 * Slides a happiness counter panel in from the left, keeps it on screen, then slides it back out
 * and deactivates it. Show only displays the panel. GetHappiness plays a gain animation: it shows
 * the previous value, swaps in the current value with a punch and a colour flash, hides the panel,
 * then refreshes the quest tracker. Once OnPause is subscribed, pausing cancels any running
 * sequence and hides the panel at once. Counts are written with two digits, so values below ten
 * get a leading zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.UnityGUI;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class UI_Happiness : MonoBehaviour {
    public TextMeshProUGUI TMP_Count;
    public Color FoundColor;
    public RectTransform root;

    public void Awake() {
        // Placeholder until a hide or a gain sequence writes the real count.
        TMP_Count.text = "00";
    }

    /// <summary>
    /// Start runs as a coroutine, so pause subscription waits two seconds, and a pause in that
    /// window never reaches OnPause.
    /// </summary>
    public IEnumerator Start() {
        yield return new WaitForSeconds(2.0f);
        PlayerGlobalData.Instance.UIMANAGER.OnPause += OnPause;
    }

    void OnDestroy() {
        PlayerGlobalData.Instance.UIMANAGER.OnPause -= OnPause;
    }

    [Button("Show")]
    public void Show() {
        // Completing the tween snaps root to its end position, so the 240-unit offset below is
        // taken from a settled spot rather than from mid-slide.
        DOTween.Complete(root);
        // Drops a pending Hide queued by ShowDone and any running gain sequence, so each show
        // restarts the timing from zero.
        CancelInvoke();
        StopAllCoroutines();
        Vector2 pos = root.anchoredPosition;
        pos.x -= 240;
        root.anchoredPosition = pos;
        gameObject.SetActive(true);
        root.DOAnchorPosX(0,1.0f, false).SetEase(Ease.OutExpo).OnComplete(ShowDone);
    }

    void ShowDone() {
        // The panel stays up for three seconds after the slide-in ends; Hide is invoked by name,
        // so renaming it silently breaks this call.
        Invoke("Hide",3.0f);
    } 

    public void Hide() {
        // Snapping x to 0 first makes the one-second slide-out always start from the shown
        // position.
        Vector2 pos = root.anchoredPosition;
        pos.x = 0;
        root.anchoredPosition = pos;
        DOTween.Complete(root);
        root.DOAnchorPosX(-240,1.0f, false).SetEase(Ease.OutExpo).OnComplete(HideDone);
    }

    public void HideInstant() {
        DOTween.Complete(this);
        StopAllCoroutines();
        gameObject.SetActive(false);
        // The resting text is HAPPINESS minus one, clamped to 0..99. For example, 5 gives "04" and
        // 0 gives "00".
        int count = Mathf.Clamp(PlayerGlobalData.Instance.HAPPINESS - 1,0,99);
        string str =  count.ToString();
        if (count < 10) {
            str = "0" + count.ToString();
        }
        TMP_Count.text = str;
    }

    public void HideDone() {
        gameObject.SetActive(false);
        int count = Mathf.Clamp(PlayerGlobalData.Instance.HAPPINESS - 1,0,99);
        string str =  count.ToString();
        if (count < 10) {
            str = "0" + count.ToString();
        }
        TMP_Count.text = str;
    }

    [Button("GetHapiness")]
    public void GetHappiness() {
        DOTween.Complete(root);
        CancelInvoke();
        StopAllCoroutines();
        Vector2 pos = root.anchoredPosition;
        pos.x -= 240;
        root.anchoredPosition = pos;
        gameObject.SetActive(true);
        PlayerGlobalData.Instance.UIMANAGER.gameView.Show();

        StartCoroutine(GetHappinessSequence());
    }

    void OnPause() {
        StopAllCoroutines();
        HideInstant();
    }

    public void RefreshHappinessCount() {
        TMP_Count.text = PlayerGlobalData.Instance.HAPPINESS.ToString();
    }

    /// <summary>
    /// Example with HAPPINESS 10: prevcount is 9, so "09" shows during the one-second slide-in. At
    /// 0.9 s the text becomes "10", punch-scales by 0.25 for 0.5 s, and fades from FoundColor to
    /// white over 1 s. Hide follows two seconds later.
    /// </summary>
    IEnumerator GetHappinessSequence() {
        
        int count = PlayerGlobalData.Instance.HAPPINESS;
        int prevcount = Mathf.Clamp(PlayerGlobalData.Instance.HAPPINESS - 1,0,99);
        string str =  count.ToString();
        string prestr =  prevcount.ToString();
        if (count < 10) {
            str = "0" + count.ToString();
        }

        if (prevcount < 10) {
            prestr = "0" + prevcount.ToString();
        }
        TMP_Count.text = prestr;
        DOTween.Complete(root);
        root.DOAnchorPosX(0,1.0f, false).SetEase(Ease.OutExpo);
        yield return new WaitForSeconds(0.9f);
        TMP_Count.text = str;
        TMP_Count.transform.DOPunchScale(Vector3.one * 0.25f,0.5f,5,1.0f);
        TMP_Count.color = FoundColor;
        TMP_Count.DOColor(Color.white,1.0f).SetEase(Ease.OutQuad);
        yield return new WaitForSeconds(2.0f);
        Hide();
        // Runs right after the slide-out starts, not after it finishes.
        PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.UpdateTracker();
    }

    public void FoundAll() {
    }
}
