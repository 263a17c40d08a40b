/*
 * Shows a count-over-target counter: Init writes 0 and "/target", and UpdateCount replaces the
 * count and punches its scale.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class UI_FeedSequence : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI TMP_Count;
    [SerializeField] TextMeshProUGUI TMP_Target;

    public void Show()
    {
        gameObject.SetActive(true);    
    }

    public void Hide()
    {
        gameObject.SetActive(false);   
    }


    public void Init(int targetcount)
    {
        TMP_Count.text = "0";
        TMP_Target.text = "/" + targetcount.ToString();
    }

    public void UpdateCount(int count)
    {
        TMP_Count.text = count.ToString();
        // Completing the previous punch first keeps rapid updates from compounding the scale.
        TMP_Count.transform.DOComplete();
        TMP_Count.transform.DOPunchScale(Vector3.one * 0.2f, 0.1f, 1, 0f);
    }
}
