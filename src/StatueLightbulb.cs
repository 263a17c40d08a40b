/*
 * Shows or hides a lightbulb's glass part and its on-state effect; Awake hides both. ToggleOn
 * animates the glass with DOTween, scaling it from zero to its original size over 0.3 s and moving
 * it from 0.1 units above back down to its recorded local y over 0.5 s. RestoreOn shows both
 * immediately.
 */
using UnityEngine;
using DG.Tweening;

public class StatueLightbulb : MonoBehaviour
{
    public Transform VFX_On;
    public Transform GlassPart;

    public ParticleSystem ps;

    public void ToggleOn()
    {
        // The local position and scale are read before the glass is shrunk and offset, so the
        // tweens return it to these values.
        Vector3 pos = GlassPart.transform.localPosition;
        Vector3 oldScale = GlassPart.localScale;
        GlassPart.localScale = Vector3.zero;
        GlassPart.position += GlassPart.up * 0.1f;
        GlassPart.gameObject.SetActive(true);
        GlassPart.DOScale(oldScale, 0.3f).SetEase(Ease.OutBack);
        GlassPart.DOLocalMoveY(pos.y, 0.5f).SetEase(Ease.InBack);

        VFX_On.gameObject.SetActive(true);
    }

    public void Awake()
    {
        ToggleOff();
    }

    public void ToggleOff()
    {
        VFX_On.gameObject.SetActive(false);
        GlassPart.gameObject.SetActive(false);
    }

    public void RestoreOn()
    {
        VFX_On.gameObject.SetActive(true);
        GlassPart.gameObject.SetActive(true);
    }
}
