/*
 * Hatch that moves the player between TopPos and BottomPos when hit by an Eletrick shot. OnHit
 * refuses while the hatch is blocked, playing a dialogue trigger instead, or during a half-second
 * cooldown. Otherwise it tweens the player down or up depending on isInSewers and toggles the
 * sewer camera and reverb. Unblock plays an unlock effect after _activationDelay, and ForceExit
 * moves the player to TopPos at once without a tween.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using DG.Tweening;
using Sirenix.OdinInspector;
using DarkTonic.MasterAudio;

public class FlipdoorGround : EletrickTarget
{
    public bool isBlocked = true;
    /// <summary>
    /// Cleared by moveUp and moveDown and set again by HitCooldown after doorCooldown. HitCooldown
    /// also returns the controls those moves blocked.
    /// </summary>
    private bool canHit = true;
    private float doorCooldown = 0.5f;
    public Transform TopPos; //Exit fromsewer
    public Transform BottomPos;
    public Animator animator;
    public DialogueSystemTrigger BlockedTrigger;
    [SoundGroup]public string enterSound;
    public GameObject reverb;
    public GameObject FX_activatePrefab;
    public float _activationDelay;
    public GameObject SewerCam;

    public  void Block()
    {
        isBlocked = true;
    }

    public void Unblock()
    {
        isBlocked = false;
        GameObject go= Instantiate(FX_activatePrefab,this.transform.position,Quaternion.identity);
        // Spawned inactive so the effect appears only when ActivateSeq enables it after the delay;
        // it is destroyed 5 seconds after that.
        go.SetActive(false);
        StartCoroutine(ActivateSeq(go));
    }

    private IEnumerator ActivateSeq(GameObject go)
    {
        yield return new WaitForSeconds(_activationDelay);
        go.SetActive(true);
        animator.SetTrigger("Unlock");
        Destroy(go,5f);
    }

    public void UnblockInstant()
    {
        isBlocked = false;
    }
   public override void OnHit()
    {
        if(!canHit){return;}
        if(isBlocked)
        {
            Debug.Log("Flipdoor is blocked");
            BlockedTrigger.OnUse();
        }
        else
        {
        base.OnHit();
        animator.SetTrigger("Switch");

        // ForceExit does not do this lookup, so it needs player to be set already.
        if (player == null)
            player = PlayerGlobalData.Instance.PLAYER;

        if (!player.isInSewers)
        {
           moveDown();
        }
        else
        {
            moveUp();
        }
        }
    }

    public void ForceExit()
    {
        //exit sewer
        //moveup
        player.ExitSewer();
        // DOComplete finishes any running tween on the player first, so that tween cannot move the
        // player after the jump to TopPos.
        player.transform.DOComplete();
        player.transform.position=TopPos.position;
        SewerCam.SetActive(false);
        if(reverb!=null)
        {
            reverb.gameObject.SetActive(false);
        }
    }

    public void moveUp()
    {
        canHit = false;
        Invoke(nameof(HitCooldown), doorCooldown);
        //exit sewer
        //moveup
        player.BLOCKCONTROLS("flipdoor go up");
        player.ExitSewer();
        player.transform.DOComplete();
        player.transform.DOMove(TopPos.position, 0.5f);
        SewerCam.SetActive(false);
        MasterAudio.PlaySoundAndForget(enterSound);
         if(reverb!=null)
        {
            reverb.gameObject.SetActive(false);
        }
    }

    public void moveDown()
    {

        canHit = false;
        Invoke(nameof(HitCooldown), doorCooldown);

        //Enter sewer
        player.BLOCKCONTROLS("flipdoor go down");


        player.EnterSewer(SewerCam);
        player.transform.DOComplete();
        player.transform.DOMove(BottomPos.position, 0.5f);
        MasterAudio.PlaySoundAndForget(enterSound);

        SewerCam.SetActive(true);
            if(reverb!=null)
        {
            reverb.gameObject.SetActive(true);
        }
    }
    public void HitCooldown()
    {
        canHit = true;
            player.RETURNCONTROLS();
    }

    public void PlayimpactSFX()
    {
         MasterAudio.PlaySoundAndForget(enterSound);
    }
 
}
