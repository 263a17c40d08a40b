/*
 * A collectible the player picks up by entering its trigger. On pickup it reports INDEX and ZONE
 * to the global lightbulb tracker, spawns an effect and hides itself, along with its pot if it
 * sits in one. A hidden bulb can later Reveal with a grow-and-jump tween, and its collider turns
 * on only after 0.65 s, so it cannot be collected while it is still appearing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DarkTonic.MasterAudio;
using DG.Tweening;
using Map.Pins;

using Sirenix.OdinInspector;
using UnityEngine;

public class LightbulbCollectible : MonoBehaviour
{
    [BoxGroup("INDEX")]
    public int INDEX;
    [BoxGroup("INDEX")]
    public TownZone ZONE = TownZone.South;
    [BoxGroup("INDEX")]
    public PinRef Pin;
    public bool hasBeenFound = false;

    public bool isInPot;
    public GameObject pot;

    public GameObject VIZ_collectFX;
    public GameObject VIZ_Appear;

    private Vector3 initPos;

    public Collider collision;


    public bool isHidden;
    private Vector3 initScale;

    public bool overrideEnableAnim;
    [HideInInspector]
    public bool wasVisible;


    /// <summary>
    /// A zone of South turns the name Bulb3 into SouthBulb3. The StartsWith check stops the prefix
    /// from being added again on each validation, but changing the zone adds a new prefix in front
    /// of the old one.
    /// </summary>
    public void OnValidate()
    {
        var local = gameObject.name;
        if (!local.StartsWith(ZONE.ToString()))
        {
            gameObject.name = ZONE.ToString() + local;
        }
    }

    private void Awake()
    {
        initPos = transform.position;
        if (initScale == Vector3.zero) { initScale = transform.localScale; }
        if (overrideEnableAnim) { return;}
        if (isHidden || !gameObject.activeSelf)
        {
            Hide();
        }
    }

    public void Hide()
    {
        collision.enabled = false;        
        gameObject.SetActive(false);
    }

    [Button("reaveal")]
    public void Reveal()
    {
        if (hasBeenFound) return;
        transform.parent= null;
        if (initScale == Vector3.zero) { initScale = transform.localScale; }
        if (!overrideEnableAnim) { transform.localScale = initScale*0.2f;}
        gameObject.SetActive(true);        
        StartCoroutine(RevealSeq());
    }

    public void ForceReveal()
    {
        gameObject.SetActive(true);
        collision.enabled = true;
    }

    IEnumerator RevealSeq()
    {
        if (!overrideEnableAnim)
        {
            transform.DOScale(initScale, 0.8f).SetEase(Ease.OutBack);
            transform.DOLocalJump(initPos, 0.08f, 3, 1.5f);
        }
        SimplePool.Spawn(VIZ_Appear, transform.position, Quaternion.identity);
        yield return new WaitForSeconds(0.65f);
        collision.enabled = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            this.DOComplete();
            PlayerGlobalData.Instance.LIGHTBULBS.LightbulbCollected(INDEX, ZONE);
            SimplePool.Spawn(VIZ_collectFX, transform.position, Quaternion.identity);
            SetFound();
        }
    }

    public void SetFound()
    {
        hasBeenFound = true;
        Hide();
        if (hasBeenFound && isInPot) { pot.gameObject.SetActive(false); }
    }
}
