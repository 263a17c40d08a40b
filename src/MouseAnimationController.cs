/*
 * Drives the mouse character's Animator, bone bends, eye blinks and ground-following from the
 * state of a MousePlayerController on the same object. Awake caches parameter hashes and
 * subscribes handlers to the controller's events. Those handlers play one-off clips and switch
 * model rotation, ground snapping and tail physics on or off. Update feeds smoothed horizontal
 * speed, signed vertical speed, falling, climbing and sleep flags to the Animator each frame.
 * LateUpdate runs a timer-driven blink that writes a blend shape, and FixedUpdate eases the model
 * root toward the ground point. Auto-climb hands the animator to root motion between
 * OnAutoClimbHeightReached and OnAutoClimbEnd.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;
using FIMSpace.FTail;

public class MouseAnimationController : MonoBehaviour
{
    /// <summary>
    /// Fetched from this same GameObject in Awake, so the component cannot work without a
    /// MousePlayerController beside it.
    /// </summary>
    MousePlayerController controller;

    public Animator animator;
    Transform animatorTransform;

    /// <summary>
    /// Share of the new horizontal velocity taken each frame in Update; 0.8 keeps 20% of the
    /// previous frame's value as smoothing.
    /// </summary>
    float smoothingFactor = 0.8f;
    Vector3 oldMovementVelocity = Vector3.zero;

    /// <summary>
    /// Toggled together with doTurningSpine by ModelRotation, so both kinds of facing adjustment
    /// switch on and off as a pair.
    /// </summary>
    public TurnTowardControllerVelocity ModelRootTurnVelocity;
    public FTail_AnimatorBlending tail;

    Transform tr;

    /// <summary>
    /// Written by both Update and TurnSpine, each overwriting it before use, so it carries no value
    /// between the two.
    /// </summary>
    Vector3 _velocity;
    Vector3 initPos;

    [SerializeField, SoundGroup]
    string squeakSound;
    [SerializeField, SoundGroup]
    string squeakSoundReverb;

    public Transform ModelRoot;
    public Transform Spine2;
    public Transform Spine3;
    public Transform Neck;

    /// <summary>
    /// smoothSpineRotation scales Time.deltaTime to give the per-call lerp factor in TurnSpine,
    /// e.g. 0.016 s × 5 = 0.08.
    /// </summary>
    [Title("SpineBend")]
    public float smoothSpineRotation = 5f;
    [Range(0, 10)]
    public float SpineBendIntensity = 1.5f;
    public float MaxTurnAngle = 180f;

    [Range(0.01f, 50)]
    public float WeightSpine2;
    [Range(0.01f, 50)]
    public float WeightSpine3;
    [Range(0.01f, 50)]
    public float WeightNeck;

    [Title("debug values"), ReadOnly]
    public float angleDifference;
    [ReadOnly]
    public float targetAngle;

    Vector3 currentModelDirection;
    /// <summary>
    /// Fixed world up, used as the plane normal and rotation axis in TurnSpine regardless of the
    /// model's tilt.
    /// </summary>
    Vector3 up;

    Transform animatorParent;

    /// <summary>
    /// Last bent bone rotations, so each TurnSpine call blends from the previous bent pose rather
    /// than starting over.
    /// </summary>
    Quaternion previousSpine2Rot;
    Quaternion previousSpine3Rot;
    Quaternion previousNeckRot;

    Quaternion initSpine2Rot;
    Quaternion initSpine3Rot;
    Quaternion initNeckRot;

    public SkinnedMeshRenderer Lila_Body;

    int
    anim_VerticalSpeed,
    anim_HorizontalSpeed,
    anim_idleStandStart,
    anim_idle,
    anim_squeak,
    anim_falling,
    anim_climbing,
    anim_Shock,
    anim_ClimbVineStart,
    anim_LandFall,
    anim_FallCatchStart,
    anim_FallCatchClimb,
    anim_ClimbXSpeed,
    anim_ClimbYSpeed,
    anim_StandLookup_start,
    anim_sleep,
    anim_AutoClimbStart,
    anim_ClimbAnimSpeed,
    anim_AutoClimbEnd,
    anim_Dig,
    anim_Mouse_Fall;

    bool isInitialized;

    private void Awake()
    {
        // Runs before anything else reads controller, animator or the spine bones; all of them
        // must be assigned or found here or later calls throw.
        controller = GetComponent<MousePlayerController>();
        if (animator == null)
            animator = GetComponentInChildren<Animator>();
        animatorTransform = animator.transform;
        // Hashes are set up before any handler can fire, and isInitialized also gates Update and
        // LateUpdate.
        initAnimatorHashes();
        // The model root's up axis, not world up, splits velocity into horizontal and vertical
        // parts in Update.
        tr = controller.modelRoot;
        //subscirbe to events
        {
            controller.OnLand += OnLand;
            controller.OnFallImpact += OnFallImpact;
            controller.OnJump += OnJump;
            controller.OnShockExplosion += OnShockExplosion;
            controller.OnAutoClimbStart += OnAutoClimbStart;
            controller.OnAutoClimbHeightReached += OnAutoClimbHeightReached;
            controller.OnAutoClimbJump += OnAutoClimbJump;
            controller.OnQuickJump += OnQuickJump;
            controller.OnQuickJumpEnd += OnQuickJumpEnd;
            controller.OnWallClimbStart += OnClimbWallStarted;
            controller.OnWallClimbExit += OnClimbWallExit;
            controller.OnControlReturned += Controller_OnControlReturned;
            controller.OnControlBlocked += Controller_OnControlBlocked;
            controller.OnFallCatchStart += OnFallCatchStart;
            controller.OnFallCatchClimb += OnFallCatchClimb;
        }
        // Captures the animator's original parent so OnAutoClimbEnd can re-attach it after the
        // animator is detached for root motion.
        initPos = animator.transform.localPosition;
        animatorParent = animator.transform.parent;
        initSpine2Rot = Spine2.localRotation;
        initSpine3Rot = Spine3.localRotation; 
        initNeckRot = Spine2.localRotation; 
        up = Vector3.up;
    }

    public void initAnimatorHashes()
    {
        // Public and guarded, so extra calls, including calls made before Awake, only compute the
        // hashes once.
        if (isInitialized)
        {
            return;
        }
        anim_VerticalSpeed = Animator.StringToHash("VerticalSpeed");
        anim_HorizontalSpeed = Animator.StringToHash("HorizontalSpeed");
        anim_idleStandStart = Animator.StringToHash("IdleStandStart");
        anim_idle = Animator.StringToHash("mouseIdle");
        anim_squeak = Animator.StringToHash("squeak");
        anim_falling = Animator.StringToHash("IsFalling");
        anim_climbing = Animator.StringToHash("IsClimbing");
        anim_Shock = Animator.StringToHash("Shock");
        anim_ClimbVineStart = Animator.StringToHash("ClimbVineStart");
        anim_LandFall = Animator.StringToHash("LandFall");
        anim_FallCatchStart = Animator.StringToHash("FallCatchStart");
        anim_FallCatchClimb = Animator.StringToHash("FallCatchClimb");
        anim_ClimbXSpeed = Animator.StringToHash("ClimbXSpeed");
        anim_ClimbYSpeed = Animator.StringToHash("ClimbYSpeed");
        anim_StandLookup_start = Animator.StringToHash("StandLookup_start");
        anim_sleep = Animator.StringToHash("sleep");
        anim_AutoClimbStart = Animator.StringToHash("AutoClimbStart");
        anim_ClimbAnimSpeed = Animator.StringToHash("ClimbAnimSpeed");
        anim_AutoClimbEnd = Animator.StringToHash("AutoClimbEnd");
        anim_Dig = Animator.StringToHash("Dig");
        anim_Mouse_Fall = Animator.StringToHash("Mouse_Fall");
        isInitialized = true;
    }

    private void Controller_OnControlBlocked()
    {
        // Saves the current speeds so Controller_OnControlReturned can restore them, then zeroes
        // them so the blocked character stops its locomotion blend.
        lastAnimVertSpeed = animator.GetFloat(anim_VerticalSpeed);
        lastAnimHorizSpeed = animator.GetFloat(anim_HorizontalSpeed);
        animator.SetFloat(anim_VerticalSpeed, 0);
        animator.SetFloat(anim_HorizontalSpeed, 0);

        ModelRotation(false);
        ModelSmoothPOsition(false);
        doTurningSpine = false;

        targetAngle = 0f;

        angleDifference = 0f;

        // Snapshots the bones so the next TurnSpine blend starts from the current pose instead of
        // a stale stored bend.
        previousSpine2Rot = Spine2.rotation;
        previousSpine3Rot = Spine3.rotation;
        previousNeckRot = Neck.rotation;
    }

    private void Controller_OnControlReturned()
    {
        animator.SetFloat(anim_VerticalSpeed, lastAnimVertSpeed);
        animator.SetFloat(anim_HorizontalSpeed, lastAnimHorizSpeed);

        ModelRotation(true);
        ModelSmoothPOsition(true);

        targetAngle = 0f;
        angleDifference = 0f;

        previousSpine2Rot = Spine2.rotation;
        previousSpine3Rot = Spine3.rotation;
        previousNeckRot = Neck.rotation;
        doTurningSpine = true;

        // Also re-enables tail physics, which SleepStart may have switched off.
        SetTailMode(true);
    }

    void Update()
    {
        if (!isInitialized)
        {
            return;
        }
        // Outside Game, map and the enum's zero value, the speeds are zeroed and nothing else is
        // updated.
        if (PlayerGlobalData.Instance.GAMESTATE != PlayerGlobalData.GameState.Game && PlayerGlobalData.Instance.GAMESTATE != PlayerGlobalData.GameState.map && PlayerGlobalData.Instance.GAMESTATE != 0)
        {
            animator.SetFloat(anim_VerticalSpeed, 0);
            animator.SetFloat(anim_HorizontalSpeed, 0);
            return;
        }

        switch (controller.currentPlayerState)
        {
            case MousePlayerController.PlayerState.Normal:
                {
                    _velocity = controller.GetVelocity();
                    // Removes the component along the model root's up, leaving the horizontal
                    // part; the vertical part is the remainder.
                    Vector3 HorizontalMovement = VectorMath.RemoveDotVector(_velocity, tr.up);
                    Vector3 verticalMovement = _velocity - HorizontalMovement;
                    // Lerp toward the new horizontal velocity. Example: previous (0,0,0), new
                    // (3,0,4), factor 0.8 gives (2.4,0,3.2), magnitude 4 instead of 5.
                    HorizontalMovement = Vector3.Lerp(oldMovementVelocity, HorizontalMovement, smoothingFactor);
                    oldMovementVelocity = HorizontalMovement;


                    // Gives signed vertical speed: the magnitude times ±1 from the dot with the
                    // object's up. Velocity (0,-2,0) with up (0,1,0) gives -2.
                    _lastVVel = verticalMovement.magnitude * VectorMath.GetDotProduct(verticalMovement.normalized, transform.up);
                    _lastHVel = HorizontalMovement.magnitude;

                    // While the controller overrides movement, the Animator keeps whatever speeds
                    // were set elsewhere.
                    if (!controller.OVERRIDEMOVEMENT)
                    {
                        animator.SetFloat(anim_VerticalSpeed, _lastVVel);
                        animator.SetFloat(anim_HorizontalSpeed, _lastHVel);
                    }

                    // Sleep is entered only after more than 30 units of timeSinceLastInput, with
                    // no override, in the Moving state and in Game or photo state; any other case
                    // wakes the mouse.
                    if (controller.timeSinceLastInput > 30 && !controller.OVERRIDEMOVEMENT && controller.currentControllerState == BasicWalkerController.ControllerState.Moving)
                    {
                        if (PlayerGlobalData.Instance.GAMESTATE == PlayerGlobalData.GameState.Game || PlayerGlobalData.Instance.GAMESTATE == PlayerGlobalData.GameState.photo)
                        {
                            SleepStart();
                        }
                        else
                        {
                            SleepEnd();
                        }
                    }
                    else
                    {
                        SleepEnd();
                    }


                    // Falling is suppressed during auto-climb, vine-climb start and climbing so
                    // those clips are not cut by the fall blend.
                    animator.SetBool(anim_falling, controller.currentControllerState == BasicWalkerController.ControllerState.Falling && !controller.isInAutoClimbAnim && !controller.isClimbing && !controller.isInVineClimbStartAnim);
                    animator.SetBool(anim_climbing, controller.isClimbing);
                    if (controller.isClimbing)
                    {
                        animator.SetFloat(anim_ClimbXSpeed, VineClimbDir.x);
                        animator.SetFloat(anim_ClimbYSpeed, VineClimbDir.y);
                    }
                    break;
                }
            // Does nothing, so the speeds and clips set by the conversation methods stay in place.
            case MousePlayerController.PlayerState.inConversation:
                {
                    break;
                }
            case MousePlayerController.PlayerState.inWire:
                animator.SetFloat(anim_VerticalSpeed, 0);
                animator.SetFloat(anim_HorizontalSpeed, 0);
                break;
            default:
                break;
        }


    }

    /// <summary>
    /// Supplied from outside this component and sent to the climb blend parameters only while
    /// climbing.
    /// </summary>
    [HideInInspector]
    public Vector2 VineClimbDir = Vector2.zero;

    float _lastHVel;
    float _lastVVel;
    /// <summary>
    /// Hold the Animator speeds captured when control is blocked, for restoring on return.
    /// </summary>
    float lastAnimVertSpeed;
    float lastAnimHorizSpeed;

    public bool doTurningSpine;
    /// <summary>
    /// Bends Spine2, Spine3 and Neck toward the planar velocity. angleDifference is the negated
    /// signed angle from facing to velocity about world up. targetAngle simplifies to 2/3 of
    /// angleDifference. Example: 90° gives 60°; with intensity 1.5 that becomes a -90° rotation
    /// about up, clamped to ±MaxTurnAngle.
    /// </summary>
    public void TurnSpine(Vector3 currentfwd, Vector3 currentVelocity, Quaternion currentRotation)
    {
        _velocity = Vector3.ProjectOnPlane(currentVelocity, up);
        currentModelDirection = Vector3.ProjectOnPlane(currentfwd, up);

        angleDifference = Vector3.SignedAngle(currentModelDirection, _velocity, up) * -1;
        // angleDifference is still computed while turning is off, so the debug value stays live.
        if (doTurningSpine)
        {
            targetAngle = 180 - ((540 - 2 * angleDifference) / 3);   //here's the magic formula for calculating each bone's angle

            Quaternion difference = Quaternion.AngleAxis(Mathf.Clamp(-targetAngle * SpineBendIntensity, -MaxTurnAngle, MaxTurnAngle), Vector3.up);

            // Each bone lerps from its stored bent rotation toward the offset applied to its
            // current rotation, by deltaTime × smoothSpineRotation, so the bend eases in over
            // frames.
            Spine2.rotation = Quaternion.Lerp(previousSpine2Rot, difference * Spine2.rotation, Time.deltaTime * smoothSpineRotation);
            Spine3.rotation = Quaternion.Lerp(previousSpine3Rot, difference * Spine3.rotation, Time.deltaTime * smoothSpineRotation);
            Neck.rotation = Quaternion.Lerp(previousNeckRot, difference * Neck.rotation, Time.deltaTime * smoothSpineRotation);
            previousSpine2Rot = Spine2.rotation;
            previousSpine3Rot = Spine3.rotation;
            previousNeckRot = Neck.rotation;
        }
    }

    public void LateUpdate()
    {
        if (!isInitialized)
        {
            return;
        }
        //update blink
        if (canBlink)
        {
            if (!sleeping && !isBlinking)
            {
                if (currentBlinkCooldown <= currentBlinkWaitTime)
                {
                    currentBlinkCooldown += Time.deltaTime;
                }
                else
                {
                    StartCoroutine(BlinkEyes());
                }
            }
            // Written in LateUpdate so the blink weight is set after the frame's animation update.
            if (isBlinking && !sleeping)
            {
                Lila_Body.SetBlendShapeWeight(0, blinkValue);
            }
        }
    }

    /// <summary>
    /// Starts true, so the first SleepEnd call from Update actually runs and turns tail physics on
    /// and clears the sleep flag.
    /// </summary>
    public bool sleeping = true;
    public void SleepEnd()
    {
        // Both SleepEnd and SleepStart return early when already in the target state, so Update
        // can call them every frame without re-setting the Animator.
        if (!sleeping)
        {
            return;
        }
        sleeping = false;
        SetTailMode(true);
        animator.SetBool(anim_sleep, false);
    }
    [Button("allow blink")]
    public void AllowBlink(bool b)
    {
        if (b)
        {
            canBlink = true;
        }
        else
        {
            canBlink = false;
            Lila_Body.enabled = false;
            if (isBlinking)
            {
                StopCoroutine(BlinkEyes());
            }
            ResetAllBlends();
            Lila_Body.enabled = true;
        }
    }

    public void SleepStart()
    {
        if (sleeping)
        {
            return;
        }
        sleeping = true;
        SetTailMode(false);
        animator.SetBool(anim_sleep, true);
    }

    bool canBlink = true;
    [SerializeField]
    Vector2 BlinkMinMaxWait = new Vector2(2,5);
    [SerializeField]
    Vector2 BlinkMinMaxDuration = new Vector2(0.5f, 1.5f);
    [SerializeField]
    AnimationCurve BlinkCurve;
    [SerializeField]
    AnimationCurve BlinkCurve2;
    float currentBlinkCooldown = 0;
    float currentBlinkWaitTime = 2;
    public bool isBlinking;

    [ReadOnly]
    float blinkValue = 0;
    /// <summary>
    /// Picks a random duration and one of two curves at even odds, then sets blinkValue to 100 ×
    /// curve(t/duration) each frame. Example: duration 1 s at t = 0.5 s gives 100 × curve(0.5). It
    /// ends at 0, draws a new wait and resets the cooldown.
    /// </summary>
    public IEnumerator BlinkEyes()
    {
        isBlinking = true;
        float duration = UnityEngine.Random.Range(BlinkMinMaxDuration.x, BlinkMinMaxDuration.y);
        AnimationCurve curve;
        if (UnityEngine.Random.value > 0.5f)
        {
            curve = BlinkCurve;
        }
        else
        {
            curve = BlinkCurve2;
        }
        for (float t = 0; t < duration; t += Time.deltaTime)
        {
            blinkValue = 100 * (curve.Evaluate(t / duration));
            yield return null;
        }
        blinkValue = 0;
        currentBlinkWaitTime = Random.Range(BlinkMinMaxWait.x, BlinkMinMaxWait.y);
        currentBlinkCooldown = 0;
        isBlinking = false;
    }

    public float groundSnapSmooth = 5;
    bool doGroundSnap = true;
    Vector3 groundPos;
    public void FixedUpdate()
    {
        // Skipped while climbing or when ModelSmoothPOsition(false) has disabled snapping.
        if (controller.IsGrounded() && doGroundSnap && !controller.isClimbing)
        {
            groundPos = controller.mover.GetGroundPoint();
            // In FixedUpdate, Time.deltaTime is the fixed step. With 0.02 s and groundSnapSmooth
            // 5, the root moves 10% of the way to the ground point each step.
            ModelRoot.transform.position = Vector3.Lerp(ModelRoot.transform.position, groundPos, Time.deltaTime * groundSnapSmooth);
        }
    }

    private void OnAutoClimbJump()
    {
    }

    public void ForceFall()
    {
        animator.Play(anim_Mouse_Fall);
    }

    /// <summary>
    /// First step of auto-climb: blocks controls and freezes rotation and ground snapping while the
    /// start clip plays.
    /// </summary>
    public void OnAutoClimbStart()
    {
        animator.Play(anim_AutoClimbStart);
        controller.BLOCKCONTROLS("autoclimb animation start");
        ModelRotation(false);
        ModelSmoothPOsition(false);
    }

    int ID_feedTick = Animator.StringToHash("feedTick");
    public void OnAutoClimbUpdate()
    {

        // Follows the animator only while root motion is on, which is between
        // OnAutoClimbHeightReached and OnAutoClimbEnd.
        if ((animator.applyRootMotion))
        {
            controller.transform.position = animator.transform.position;
        }
    }

    public void OnAutoClimbHeightReached()
    {
        animator.SetFloat(anim_ClimbAnimSpeed, controller.targetAnimClipSpeed);
        // Detaching the animator and enabling root motion lets the end clip move it in world
        // space; OnAutoClimbUpdate copies that position to the controller.
        animator.transform.parent = null;
        animator.applyRootMotion = true;
        animator.Play(anim_AutoClimbEnd);
    }

    public void OnQuickJump()
    {
        ModelRotation(false);
    }
    public void OnQuickJumpEnd()
    {
        ModelRotation(true);
    }

    /// <summary>
    /// Undoes OnAutoClimbHeightReached: turns root motion off, re-parents the animator with a zero
    /// local offset, and restores rotation before handing back to the controller. Ground snapping
    /// stays off until ReactivateSmoothPosition.
    /// </summary>
    public void OnAutoClimbEnd()
    {
        animator.applyRootMotion = false;
        animator.transform.parent = animatorParent;
        animator.transform.localPosition = Vector3.zero;
        animator.transform.localRotation = Quaternion.identity;
        ModelRotation(true);
        controller.EndAutoClimbAnim();
    }

    public void ReactivateSmoothPosition()
    {
        ModelSmoothPOsition(true);
    }

    private void OnShockExplosion()
    {
        animator.SetTrigger(anim_Shock);
    }

    public void OnFeedTick()
    {
        // Restarts the clip at its halfway point on layer 0.
        animator.Play(ID_feedTick,0,0.5f);
    }

    private void OnShockChargeStarted()
    {

    }

    public void DigAnimation()
    {
        animator.Play(anim_Dig);
    }

    public void onShockCharge()
    {
        animator.SetTrigger(anim_Shock);
    }

    void onShockChargeImpact()
    {
        
    }

    private void OnClimbWallStarted()
    {
        // Sets the controller flag that keeps the falling bool off while the vine-climb start clip
        // plays from its beginning.
        controller.isInVineClimbStartAnim = true;
        controller.BLOCKCONTROLS("climb vine animation start");
        ModelRotation(false);
        ModelSmoothPOsition(false);
        animator.Play(anim_ClimbVineStart, 0, 0);
    }

    public void OnClimbVineReached()
    {
        // Ground snapping returns here, but rotation only returns on OnClimbWallExit.
        controller.WallClimbReached();
        ModelSmoothPOsition(true);
    }

    private void OnClimbWallExit()
    {
        ModelRotation(true);
    }

    private void OnLand(Vector3 _v)
    {
        animator.SetFloat(anim_VerticalSpeed, 0);
    }

    private void OnFallImpact()
    {
        // Plays the landing clip directly and zeroes vertical speed so the fall blend does not
        // resume after it.
        animator.Play(anim_LandFall);
        animator.SetFloat(anim_VerticalSpeed, 0);
    }

    private void OnFallCatchStart()
    {
        // Rotation and ground snapping stay off through the catch-and-climb clips; nothing in this
        // component turns them back on for this sequence.
        animator.Play(anim_FallCatchStart);
        ModelRotation(false);
        ModelSmoothPOsition(false);
    }

    private void OnFallCatchClimb()
    {
        animator.Play(anim_FallCatchClimb);
    }


    private void OnJump(Vector3 _v)
    {
        animator.SetTrigger("OnJump");
    }

    public void OnConversationStart()
    {
        ModelRotation(false);
        // If the animator's object is inactive, the call is retried after 0.1 s through
        // DelayedConv. This repeats until it is active. Invoke finds the method by its name
        // string, so renaming DelayedConv breaks the retry.
        if (!animator.gameObject.activeInHierarchy)
        {
            Invoke("DelayedConv", 0.1f);
            return;
        }
        animator.SetFloat(anim_VerticalSpeed, 0);
        animator.SetFloat(anim_HorizontalSpeed, 0);
        animator.CrossFade(anim_idleStandStart, 0.05f);
    }
    public void DelayedConv()
    {
        OnConversationStart();
    }

    [Button("Stand")]
    public void AnimStandUp()
    {
        animator.CrossFade(anim_StandLookup_start, 0.25f);
    }

    /// <summary>
    /// Same Animator changes as OnConversationStart but without the activity check or disabling
    /// rotation.
    /// </summary>
    public void ForceConversationAnim()
    {
        animator.SetFloat(anim_VerticalSpeed, 0);
        animator.SetFloat(anim_HorizontalSpeed, 0);
        animator.CrossFade(anim_idleStandStart, 0.05f);
    }

    public void Idle()
    {
        animator.CrossFade(anim_idle, 0.25f);
    }

    public void OnConversationEnd()
    {
        ModelRotation(true);
        animator.CrossFade(anim_idle, 0.1f);
    }

    /// <summary>
    /// Couples spine bending with the model-root turning component so both are on or off together.
    /// </summary>
    public void ModelRotation(bool b)
    {
        doTurningSpine = b;
        ModelRootTurnVelocity.enabled = b;
    }
    public void ModelSmoothPOsition(bool b)
    {
        doGroundSnap = b;
    }
    public void SetTailMode(bool dynamic)
    {
        // Tail physics is disabled while sleeping and re-enabled on waking or when control
        // returns.
        tail.enabled = dynamic;
    }

    public void Squeak()
    {
        // The reverb variant plays only when the hat data asks for reverb and a hat is shown.
        if (PlayerGlobalData.Instance.HATS.DoReverb && PlayerGlobalData.Instance.HATS.isShowingHat)
        {
            MasterAudio.PlaySound3DAtTransform(squeakSoundReverb, transform);
        }
        else 
        {
            MasterAudio.PlaySound3DAtTransform(squeakSound, transform);
        }
        // Clearing the trigger first means a squeak still pending is replaced rather than left
        // queued alongside the new one.
        animator.ResetTrigger(anim_squeak);
        animator.SetTrigger(anim_squeak);
    }

    public void ResetAllBlends()
    {
        // Clears the first four blend shapes of Lila_Body; index 0 is the one the blink and
        // ForceAnim drive.
        Lila_Body.SetBlendShapeWeight(0, 0);
        Lila_Body.SetBlendShapeWeight(1, 0);
        Lila_Body.SetBlendShapeWeight(2, 0);
        Lila_Body.SetBlendShapeWeight(3, 0);
    }

    public void ForceAnim(string animName, float nmTime, bool closeEyes = false)
    {
        // Playing the state and then manually stepping the animator applies the pose in the same
        // frame instead of on the next update.
        animator.Play(animName, 0, nmTime);
        animator.Update(Time.deltaTime);
        ModelRotation(false);
        if (closeEyes)
        {
            Lila_Body.SetBlendShapeWeight(0, 100);
        }
    }
}
