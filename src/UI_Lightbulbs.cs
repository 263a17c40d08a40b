/*
 * Slides a lightbulb counter panel in from the left with a "/total" label, and slides it out after
 * three seconds. GetLightbulb plays a gain animation from the previous count to the current one,
 * hides the panel, then refreshes the quest tracker. Pausing, once subscribed after a two-second
 * delay, stops any sequence and hides the panel instantly. Counts below ten get a leading zero;
 * counts up to 199 and above 99 show three digits.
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

public class UI_Lightbulbs : MonoBehaviour {
    public TextMeshProUGUI TMP_Count;
    /// <summary>
    /// Holds the game-wide total prefixed with a slash, for example "/120".
    /// </summary>
    public TextMeshProUGUI TMP_Total;
    public Color FoundColor;
    public RectTransform root;

    public void Awake() {
        TMP_Count.text = "00";
    }

    public IEnumerator Start() {
        yield return new WaitForSeconds(2.0f);
        PlayerGlobalData.Instance.UIMANAGER.OnPause += OnPause;
    }

    void OnDestroy() {
        PlayerGlobalData.Instance.UIMANAGER.OnPause -= OnPause;
    }

    [Button("Show")]
    public void Show() {
        CancelInvoke();
        // The total is re-read on every show, so changes to the game total appear the next time
        // the panel opens.
        TMP_Total.text = "/" + GetTotalCountString();
        // Snaps any running slide to its end before the 240-unit offset, so the offset starts from
        // a settled position.
        DOTween.Complete(root);
        StopAllCoroutines();
        Vector2 pos = root.anchoredPosition;
        pos.x -= 240;
        root.anchoredPosition = pos;
        gameObject.SetActive(true);
        root.DOAnchorPosX(0,1.0f, false).SetEase(Ease.OutExpo).OnComplete(ShowDone);
    }

    void ShowDone() {
        // Hide is invoked by name after a three-second hold; Show cancels it with CancelInvoke.
        Invoke("Hide",3.0f);
    } 

    public string GetTotalCountString() {
        // Unpadded, unlike the found count.
        return PlayerGlobalData.Instance.LIGHTBULBS.TotalGameLightbulbs().ToString();
    }

    public void Hide() {
        Vector2 pos = root.anchoredPosition;
        pos.x = 0;
        root.anchoredPosition = pos;
        DOTween.Complete(root);
        // Slides out to -260 over one second, then HideDone deactivates the panel and rewrites the
        // count.
        root.DOAnchorPosX(-260,1.0f, false).SetEase(Ease.OutExpo).OnComplete(HideDone);
    }

     public void HideInstant() {
         DOTween.Complete(this);
        StopAllCoroutines();
        gameObject.SetActive(false);
        // Writes the found count minus one, clamped to 0..199. For example, 1 found gives "00" and
        // 15 gives "14".
        int count = Mathf.Clamp(PlayerGlobalData.Instance.LIGHTBULBS.TotalLightbulbsFound() - 1,0,199);
        string str =  count.ToString();
        if (count < 10) {
            str = "0" + count.ToString();
        }
        TMP_Count.text = str;
    }

    public void HideDone() {
        gameObject.SetActive(false);
        // Writes the current found count, padded: 7 gives "07".
        int count = PlayerGlobalData.Instance.LIGHTBULBS.TotalLightbulbsFound();
        string str =  count.ToString();
        if (count < 10) {
            str = "0" + count.ToString();
        }
        TMP_Count.text = str;
    }

    [Button("GetLightbulb")]
    public void GetLightbulb() {
        // Cancels the show timer and any earlier sequence, so rapid pickups restart the animation
        // cleanly.
        DOTween.Complete(root);
        CancelInvoke();
        StopAllCoroutines();
        Vector2 pos = root.anchoredPosition;
        pos.x -= 240;
        root.anchoredPosition = pos;
        gameObject.SetActive(true);
        StartCoroutine(GetLightbulbSequence());
    }

    void OnPause() {
        StopAllCoroutines();
        HideInstant();
    }

    public void RefreshLightbulbCount() {
        // Same padding as HideDone: 3 gives "03" and 42 stays "42".
        int count = PlayerGlobalData.Instance.LIGHTBULBS.TotalLightbulbsFound();
        string str =  count.ToString();
        if (count < 10) {
            str = "0" + count.ToString();
        }
        TMP_Count.text = str;
    }

    IEnumerator GetLightbulbSequence() {
        TMP_Total.text = "/" + GetTotalCountString();
        int count = PlayerGlobalData.Instance.LIGHTBULBS.TotalLightbulbsFound();
        // Derived from the same read as count, so the two values always differ by one unless count
        // is 0.
        int prevcount = Mathf.Clamp(count - 1,0,199);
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
        // Swaps the text at 0.9 s, just before the one-second slide-in completes. For example,
        // with 12 found, "11" turns into "12".
        yield return new WaitForSeconds(0.9f);
        TMP_Count.text = str;
        TMP_Count.transform.DOPunchScale(Vector3.one * 0.25f,0.5f,5,1.0f);
        TMP_Count.color = FoundColor;
        TMP_Count.DOColor(Color.white,1.0f).SetEase(Ease.OutQuad);
        yield return new WaitForSeconds(2.0f);
        Hide();
        // Runs after the slide-out has started.
        PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.UpdateTracker();
    }

    public void FoundAll() {
    }
}
