/*
 * Manages one end of a spline wire the player travels through. It plays the wire box's enter and
 * exit animations, keeps lock and traveled state paired with the anchor at the other end, and
 * moves a dolly camera along the wire. Awake finds the spline, the linked anchor and the dolly.
 * AnimEnter and AnimExit set isWaitingToExit, which keeps AnimGetNear and AnimIdle from playing
 * until AnimEnterEnd or AnimExitEnd clears it. AnimExitEnd then finishes by calling SetTraveled.
 */
using System;
using System.Collections;
using Cinemachine;
using DarkTonic.MasterAudio;
using Dreamteck.Splines;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

public class WireAnchor : EletrickTarget
{
    public enum WireAnchorMode
    {
        Beginning = 0,
        End = 1
    }
	
	public bool IsLocked;

	/// <summary>
	/// SetTraveled keeps this equal on both linked anchors, so a wire counts once toward the stat
	/// whichever end is used.
	/// </summary>
	public bool Traveled;
	
    public bool ignoreForAchievement;

    public bool isControllerBox;
    public bool isQuickTravelWire;

    [ShowIf("isControllerBox", true)] public InteractableWireTrigger targetTrigger;

    public Action OnAnimExitEnd;

    public Action OnEnter;

    [EnumToggleButtons]
    public WireAnchorMode Position;
    public SplineComputer Wire;
    
    public GameObject CameraRig;
    public Transform ExitPosition;
    public Transform VFXPos;
    
    [HideInInspector] public InteractableElement BoxBlocker;
    /// <summary>
    /// Set by Awake to the other anchor under the same spline, or to this anchor itself when NoExit
    /// is set.
    /// </summary>
    [HideInInspector] public WireAnchor LinkedAnchor;

    public bool NoExit;

    [Title("VISUAL")]
    public Animator WireBoxAnimator;
	
	public bool isWaitingToExit = false;
	public GameObject FxUnlock;
	
    public UnityEvent OnEnterWire;
    public UnityEvent OnEnterHit;
    public UnityEvent OnLock;
    public UnityEvent OnUnlock;
    public UnityEvent OnExit;
    
    CinemachineTrackedDolly dollyCamera;
    public AnimationCurve dollyPathFollowCurve;

    public bool doRecenterCamOnExit;
    
    [Range(0f,360f)]
    public float ExitCamValue;
    
    [SoundGroup]
    public string SFX_ExitWire;

	[SoundGroup]
    public string SFX_EnterWire;

    public void OnDrawGizmosSelected()
    {
	  
    }
	
    [Button("Align Wire")]
    public void UpdatePos()
    {
        if (Wire == null)
        {
            Wire = this.GetComponentInParent<SplineComputer>();
        }

        switch (Position)
        {
            case WireAnchorMode.Beginning:
                // Spline percents 0 and 1 are the start and end, so the anchor snaps to the end
                // that matches Position.
                transform.position = Wire.EvaluatePosition(0);
                break;
            case WireAnchorMode.End:
                transform.position = Wire.EvaluatePosition(1);
                break;
        }
    }

    public float targetPercent;

    public void UpdateCamera(float percent)
    {
        if (dollyCamera == null)
        {
            return;
        }
        
        // The curve output is clamped: a curve value of 1.3 puts the dolly at 1, and -0.2 puts it
        // at 0.
        dollyCamera.m_PathPosition = Mathf.Clamp01(dollyPathFollowCurve.Evaluate(percent));
    }
    

    
    public void Awake()
    {
        if (Wire == null)
        {
            Wire = GetComponentInParent<SplineComputer>();
        }

        if (NoExit)
        {
            LinkedAnchor = this;
        }
        else
        {
            // Links only when exactly two anchors sit under the spline. With any other count,
            // LinkedAnchor keeps whatever value it already had.
            WireAnchor[] anchors = Wire.GetComponentsInChildren<WireAnchor>();

            if (anchors.Length == 2)

            {
                for (int i = 0; i < anchors.Length; i++)
                {
                    if (anchors[i] != this)
                    {
                        LinkedAnchor = anchors[i];
                    }
                }
            }
            
        }
        
    
        
        if(ExitPosition == null)
        {
            ExitPosition = this.transform;
        }

        // Caches the tracked dolly of the first virtual camera under CameraRig. If any link in
        // that chain is missing, dollyCamera stays null and UpdateCamera does nothing.
        if (CameraRig != null)
        {
            CinemachineVirtualCamera camera = CameraRig.GetComponentInChildren<CinemachineVirtualCamera>();

            if (camera != null)
            {
                CinemachineTrackedDolly dolly = camera.GetCinemachineComponent<CinemachineTrackedDolly>();

                if (dolly != null)
                {
                    dollyCamera = dolly;
                }
            }
        }
      


    }

    public void DeactivateCamera(float delay)
    {
        StartCoroutine(DeactivateCameraDelay(delay));    
    }

    public IEnumerator DeactivateCameraDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (CameraRig != null)
        {
            CameraRig.SetActive(false);
        }
    }

    
    public void FocusCamera(bool t)
    {
    }

  


    // Animations!
    public void AnimGetNear()
    {
        if (isWaitingToExit)
        {
            return;
        }

        if (WireBoxAnimator != null)
        {
            WireBoxAnimator.enabled = true;
            WireBoxAnimator.Play("GetNear");
        }

    }
    
    public void AnimEnterEnd()
    {
        isWaitingToExit = false;
        if (WireBoxAnimator != null)
        {
            WireBoxAnimator.enabled = true;
            // The player's sequence end and OnEnterWire only run when a box animator is assigned,
            // but isWaitingToExit is cleared either way.
            player.EnterWireSequenceEnd();
           
            OnEnterWire?.Invoke();
            
        }

    
    }

    public void SetTraveled()
    {
        IsLocked = false;
        // Requires LinkedAnchor, which Awake sets. With NoExit it is this anchor, so both writes
        // land on the same object.
        LinkedAnchor.IsLocked = false;
        
        // After the first traversal from either end, later ones only force the achievement check
        // and do not save. For example, the first exit raises stat_wireboxes by 1 and saves, and
        // exiting again from either anchor skips both.
        if (Traveled || LinkedAnchor.Traveled)
        {
            if (!ignoreForAchievement)
            {
                PlayerGlobalData.Instance.ACHIEVEMENTS.ForceCheckWireAchievement();
            }
            return;
        }
        
        if (!ignoreForAchievement)
        {
            PlayerGlobalData.Instance.ACHIEVEMENTS.IncrementIntStat(PlayerGlobalData.Instance.ACHIEVEMENTS.stat_wireboxes); 
        }
        
        Traveled = true;
        LinkedAnchor.Traveled = true;
        PlayerGlobalData.Instance.SaveData();
    }

    public void AnimExit()
    {
        isWaitingToExit = true;
        
        if (WireBoxAnimator != null)
        {
            WireBoxAnimator.enabled = true;
            WireBoxAnimator.Play("Exit");
            
            OnExit?.Invoke();
            
            MasterAudio.PlaySoundAndForget(SFX_ExitWire);
        }

        else
        {
            // With no animator nothing plays, so the flag is cleared at once and OnExit and the
            // exit sound are skipped.
            isWaitingToExit = false;
        }
    }

    public void AnimExitEnd()
    {
        // When the player holds no current anchor, this returns before clearing isWaitingToExit,
        // so the flag stays set.
        if (player.currentWireAnchor == null)
        {
            return;
        }
        
        // Cleared before the AnimIdle call below, which would otherwise return without playing.
        isWaitingToExit = false;
       
        player.ShowPlayerVisual();
        player.ExitWireTryEnableRadar();
        
        if (isControllerBox)
        {

            targetTrigger.ToggleBox();
            AnimIdle();
            player.ExitWireSequenceEnd();
            player.GetFarWire();

            if (targetTrigger.DoOnce)
            {
                // A DoOnce trigger deactivates this anchor's GameObject after its single use.
                this.gameObject.SetActive(false);
            }

        }
        else if (!isQuickTravelWire)
        {
            // Quick-travel wires skip both branches, so ExitWireSequenceEnd is not called for them
            // here. They still reach the event, the vibration and SetTraveled below.
            isWaitingToExit = false;
            WireBoxAnimator.enabled = true;

            // UnlockVFX only plays while IsLocked is set, so it runs before UnlockWire clears it.
            if (IsLocked)
            {
                UnlockVFX();
                UnlockWire();
            }

            player.ExitWireSequenceEnd();

            FocusCamera(true);
        }
        
        OnAnimExitEnd?.Invoke();

        PlayerGlobalData.Instance.VIBRATION.DoSmallVibration();
        

        SetTraveled();
    }

    public void OnTryEnterLocked()
    {
        // Shows the alert table's "alert.lockside" entry in the current language for 2 seconds.
        DialogueManager.ShowAlert(PlayerGlobalData.Instance.AlertTable.GetField("alert.lockside").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID), 2f);
        
    }
    
    
    public void AnimIdle()
    {
        
        if(isWaitingToExit)
        {
            return;
        }
        if (WireBoxAnimator != null)
        {
            WireBoxAnimator.Play("Idle");
        }
    }
    
    public void AnimEnter()
    {
        OnEnter?.Invoke();
        OnEnterHit?.Invoke();
   
        MasterAudio.PlaySoundAndForget(SFX_EnterWire);
        
        // Set even without an animator, so GetNear and Idle stay blocked until AnimEnterEnd.
        isWaitingToExit = true;
        
         if (WireBoxAnimator != null)
        {
            WireBoxAnimator.enabled = true;
            WireBoxAnimator.Play("Enter");
            FocusCamera(false);
        }
        
     
    }
    
    public void TeleportToPercent()
    {
        // Starts the follower at targetPercent, moving forward when entered from the beginning and
        // backward when entered from the end.
        player.EletrikSplineFollower.SetPercent(targetPercent);

        switch (Position)
        {
            case WireAnchorMode.Beginning:
                player.EletrikSplineFollower.direction = Spline.Direction.Forward;
                break;
            case WireAnchorMode.End:
                player.EletrikSplineFollower.direction = Spline.Direction.Backward;
                break;
        }
    }

    [Button("LOCK")]
    public void LockWire()
    {
        IsLocked = true;
        OnLock?.Invoke();
    }
    
    [Button("UNLOCK")]
    public void UnlockWire()
    {
        if (!IsLocked)
        {
            return;
        }

        IsLocked = false;
        OnUnlock?.Invoke();
    }

    public void ForceUnlockHook()
    {
        // Fires OnUnlock without changing IsLocked, unlike UnlockWire.
        OnUnlock?.Invoke();
    }

    public void UnlockVFX()
    {
        if (IsLocked)
        {
            PlayFX();
        }
        
    }

	
    public void PlayFX()
    {
        if(FxUnlock != null)
        {
            // Spawned from SimplePool at the anchor's position with no rotation. Nothing spawns
            // when FxUnlock is unset.
            SimplePool.Spawn(FxUnlock, transform.position, Quaternion.identity);
        }
    }

    public float travelSpeed = 1f;
}
