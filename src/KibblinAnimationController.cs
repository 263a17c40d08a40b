/*
 * Wraps an Animator for a character: parameterless public methods play named Animator states or
 * set its doIdleBreak and Speed parameters. Other methods play a MasterAudio sound, raise
 * UnityEvent hooks, or run the disappear sequence that swaps VFX objects and deactivates this
 * GameObject. Idle breaks are requested at random, unless they are disabled or a conversation is
 * in progress. SetUnscaledTime temporarily lets the Animator run independently of Time.timeScale.
 */
using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.Universal;
using UnityEngine.Timeline;
using XftWeapon;

public class KibblinAnimationController : MonoBehaviour
{
    public Animator animator;
    bool isInConversation;

    [SerializeField]
    bool doIdleBreaks = true;

    [SerializeField, Range(0,1)]
    float idleBreakChange = 0.6f;

    [BoxGroup("Disappears refs", true, false)]
    public GameObject VFX_Disappear;
    [BoxGroup("Disappears refs", true, false)]
    public GameObject VFX_Body;

    [FoldoutGroup("AnimEvents")]
    [MasterAudio.SoundGroup]
    public string SFX_sound01;

    [FoldoutGroup("AnimEvents")]
    public string SFX_sound01_variation;
    [FoldoutGroup("AnimEvents")]
    public bool non2Dsound;
    [FoldoutGroup("AnimEvents")]
    [Range(0, 1)]
    public float SFX_sound01_volume;

    [FoldoutGroup("Hooks")]
    public UnityEvent OnDisappear, Special1, Special2;

    public void EV_sound01()
    {
        // When non2Dsound is true, the sound plays without a position. Otherwise it plays in 3D at
        // this transform. Both calls pass the same volume and variation, a pitch of 1 and no
        // delay.
        if(non2Dsound)
            MasterAudio.PlaySoundAndForget(SFX_sound01, SFX_sound01_volume, 1, 0.0f, SFX_sound01_variation);
        else
            MasterAudio.PlaySound3DAtTransformAndForget(SFX_sound01, transform, SFX_sound01_volume, 1, 0, SFX_sound01_variation);       
    }

    public void EV_Special1()
    {
        Special1?.Invoke();
    }

    public void EV_Special2()
    {
        Special2?.Invoke();
    }

    public void Ev_Disapear()
    {
        // Listeners run before the object is deactivated, while it is still active.
        OnDisappear?.Invoke();

        if (VFX_Disappear != null)
            VFX_Disappear.gameObject.SetActive(true);

        if(VFX_Body != null)
            VFX_Body.gameObject.SetActive(false);

        // Deactivating this GameObject also stops any coroutine running on this component,
        // including a pending ResetAnimatorTimeMode.
        gameObject.SetActive(false);
    }

    public void Ev_ShakeCamLight()
    {

    }

    public void Ev_ShakeCamStrong()
    {

    }


    public void ResetTransform()
    {
        // Needs a parent. The rotation is cleared on the parent, but the position is cleared on
        // this transform.
        transform.parent.localRotation = Quaternion.identity;
        transform.localPosition = Vector3.zero;
    }
       

    public void SetConversationState(bool b)
    {
        isInConversation = b;
    }


    public void IdleBreakTry()
    {
        if (!doIdleBreaks)
            return;

        // The random check comes before the conversation check. Either one can cancel the attempt.
        if (Random.value < idleBreakChange)
            return;

        if (isInConversation)
            return;

        animator.SetBool("doIdleBreak", true);
    }

    public void IdleBreakStop()
    {
        animator.SetBool("doIdleBreak", false);
    }

    public void SetIdleBreak(bool b)
    {
        doIdleBreaks = b;
        // Writing the Animator bool here also starts or stops a break immediately, while the flag
        // alone only gates IdleBreakTry.
        animator.SetBool("doIdleBreak", b);
    }

    public void SetSpeed(float s)
    {
        animator.SetFloat("Speed", s);
    }

    public void StartRun()
    {
        // Speed is set before the Movement state plays, so the state starts at run speed, where 0
        // means walk.
        SetSpeed(1);
        animator.Play("Movement");
    }

    public void StartWalk()
    {
        SetSpeed(0);
        animator.Play("Movement");
    }


    public void EjectUp()
    {
        animator.Play("EjectUp");
    }
    
    public void Thinking()
    {
        animator.Play("Thinking");
    }

    public void Idea()
    {
        animator.Play("Idea");
    }

    public void Stunned()
    {
        animator.Play("Idle stun");
    }

    [Button("Idle")]
    public void Idle()
    {
        animator.Play("Idle");
    }
    [Button("Idle break")]
    public void IdleBreak()
    {
        animator.Play("Idle break");
    }
    [Button("Idle special")]
    public void IdleSpecial()
    {
        animator.Play("Idle special");
    }
    [Button("Action1")]
    public void Action1()
    {
        animator.Play("Action1");
    }

    [Button("Action2")]
    public void Action2()
    {
        animator.Play("Action2");
    }

    public void ActionLoop()
    {
        animator.Play("ActionLoop");
    }


    [Button("ActionStart")]
    public void ActionStart()
    {
        animator.Play("ActionStart");
    }

    [Button("FlyEnter")]
    public void FlyEnter()
    {
        animator.Play("Fly Enter");
    }

    [Button("FlyExit")]
    public void FlyExit()
    {
        animator.Play("Fly Exit");
    }

    [Button("Speak")]
    public void Speak()
    {
        animator.Play("Speak");
    }
    [Button("Speak sad")]
    public void SpeakSad()
    {
        animator.Play("Speak sad");
    }

    public void IdleSad()
    {
        animator.Play("Idle sad");
    }

    [Button("Speak happy")]
    public void SpeakHappy()
    {
        animator.Play("Speak happy");
    }
    [Button("Speak special")]
    public void SpeakSpecial()
    {
        animator.Play("Speak special");
    }
    [Button("Speak loose")]
    public void SpeakLoose()
    {
        animator.Play("Speak loose");
    }
    [Button("WIN")]
    public void Win()
    {
        animator.Play("Win");
    }

    public void SetUnscaledTime(float duration)
    {
        animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        // Each call starts its own restore coroutine. With overlapping calls, the first one to
        // finish switches the Animator back to Normal.
        StartCoroutine(ResetAnimatorTimeMode(duration));
    }

    public IEnumerator ResetAnimatorTimeMode(float t)
    {
         // Realtime wait, so the restore still happens while Time.timeScale is 0.
         yield return new WaitForSecondsRealtime(t);
         animator.updateMode = AnimatorUpdateMode.Normal;
    }
}
