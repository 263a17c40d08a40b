/*
 * Drives a run along a spline where shocking a target speeds up the runner until it reaches 100
 * percent. StartMinigame puts the follower at the start of runSpline, subscribes OnRunnerShocked
 * and starts a once-per-second LoosePower repeat. Shocks add speedPerShock and LoosePower
 * subtracts percentageLostPerSecond, and UpdateSpeed maps the clamped percentage to follow speed,
 * collider radius and objective text. At 100, WinMinigame unsubscribes, stops the repeat and halts
 * the follower. A separate west-break path reuses the follower on westBreakRunSpline at a fixed
 * speed, where a shock simply stops it.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using DG.Tweening;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine.SceneManagement;
using Dreamteck.Splines;
using Cinemachine;
using PathCreation;
using Galaxy.Api;
using InControl;
using PathCreation.Utility;
using TMPro;

public class Minigame_Runner : Minigame
{
    public SplineFollower splineFollower;

    /// <summary>
    /// The speed percentage is an integer kept between 0 and 100.
    /// </summary>
    public int percentageLostPerSecond = 1;
    public int speedPerShock = 25;

    /// <summary>
    /// These are the follow speeds at 0 and at 100 percent.
    /// </summary>
    public float StartSpeed = 0.25f;
    public float MaxSpeed = 1f;
	
	[FoldoutGroup("WEST BREAK")]
	public float westRunspeed = 0.45f;
	
    public SplineComputer runSpline;

    public TrailRenderer KicourtTrail;
    public SphereCollider KicourtCollider;

    public int speedPercentage;
    public AnimationCurve speedCurve;

    public float currentSpeed;

    public GameObject SFX_run;
    public GameObject VFX_Run;

    bool canBeShocked = true;

    /// <summary>
    /// x is the collider radius at 0 percent and y the radius at 100 percent.
    /// </summary>
    [SerializeField]
    private Vector2 ColliderMinMaxRadius;
    /// <summary>
    /// Recorded in Start so that CancelMinigame can undo the radius changes made by UpdateSpeed and
    /// WestBreakStart.
    /// </summary>
    private float _initColliderRadius = 0f;


    public EletrickTarget runnerTarget;

    public MinigameActor Kicoach;
    [BoxGroup("Fade Replace")]
    public Transform KicoachEnd;
    [BoxGroup("Fade Replace")]
    public Transform KicourtEnd;
    [BoxGroup("Fade Replace")]
    public Transform PlayerEnd;

    public override void Start()
    {
        base.Start();
        DialogueLua.SetVariable("Quest.Kicourt.Running", false);
        _initColliderRadius = KicourtCollider.radius;
    }

    /// <summary>
    /// Once PreLeaveForWest sets this, ResumeWestBreakFollower returns early, and nothing here
    /// resets it.
    /// </summary>
    private bool isLeavingForWest = false;
	[FoldoutGroup("WEST BREAK")]
    public SplineComputer westBreakRunSpline;
    /// <summary>
    /// Runs at the fixed westRunspeed with a small collider, and starts the run animation after one
    /// second.
    /// </summary>
    public void WestBreakStart()
    {
        splineFollower.enabled = true;
        
        splineFollower.followSpeed = westRunspeed;
        splineFollower.spline = westBreakRunSpline;

        KicourtCollider.radius = 0.15f;
        ResumeWestBreakFollower();

        // The call is made by method name, so renaming RunAnim stops it from running without a
        // compile error. CancelInvoke in ForceCancel also drops it if it is still pending.
        Invoke("RunAnim", 1.0f);

        runnerTarget.onShocked += OnWestBreakShock;
    }

    public void RunAnim()
    {
        _SpiritFragment._kibblinAnimationController.StartRun();
    }

    /// <summary>
    /// Any shock during the west break halts the runner instead of speeding it up.
    /// </summary>
    public void OnWestBreakShock(EletrickTarget E)
    {
        StopWestBreakFollower();
        // Turning the effect off and then on again restarts it from the beginning.
        VFX_Run.SetActive(false);
        VFX_Run.SetActive(true);
        PlayerGlobalData.Instance.VIBRATION.DoHardVibration();
    }

    public void StopWestBreakFollower()
    {
        splineFollower.motion.applyPosition = false;
        splineFollower.follow = false;
        _SpiritFragment._kibblinAnimationController.Idle();
        SFX_run.SetActive(false);
    }

    /// <summary>
    /// Disables the whole follower component, not just its motion flags.
    /// </summary>
    public void PreLeaveForWest()
    {
        isLeavingForWest = true;
        splineFollower.enabled = false;
    }

    public void ResumeWestBreakFollower()
    {
        if (isLeavingForWest) {return;}
        splineFollower.motion.applyPosition = true;
        splineFollower.follow = true;
        _SpiritFragment._kibblinAnimationController.StartRun();
    }

    /// <summary>
    /// Stops pending invokes and pauses the run before CancelMinigame undoes the run setup.
    /// </summary>
    public override void ForceCancel()
    {
        base.ForceCancel();
        CancelInvoke();
        PauseRun();
        CancelMinigame();
    }

    /// <summary>
    /// Reverses the setup done by StartMinigame, restoring the trigger state, collider radius,
    /// trail, usable component and dialogue variable.
    /// </summary>
    public override void CancelMinigame()
    {
        runnerTarget.onShocked -= OnRunnerShocked;
        KicourtCollider.isTrigger = false;
        KicourtCollider.radius = _initColliderRadius;

        KicourtTrail.enabled = false;
        _SpiritFragment.usable.enabled = true;
        DialogueLua.SetVariable("Quest.Kicourt.Running", false);
        CancelInvoke();
        base.CancelMinigame();
    }

    /// <summary>
    /// Stops the drain and pauses but keeps the shock subscription. Resume later restarts a single
    /// drain repeat.
    /// </summary>
    public override void CancelMinigameRequest()
    {
        CancelInvoke();
        base.CancelMinigameRequest();
        PauseRun();
    }

    public override void RestartMinigame()
    {

        base.RestartMinigame();
    }

    public override void RestartMinigameRequest()
    {

        CancelInvoke();
        base.RestartMinigameRequest();
    }

    /// <summary>
    /// Restarts the drain that CancelMinigameRequest or RestartMinigameRequest cancelled, so only
    /// one repeat runs at a time.
    /// </summary>
    public override void Resume()
    {
        InvokeRepeating("LoosePower", 1f, 1f);
        splineFollower.motion.applyPosition = true;
        splineFollower.follow = true;
        _SpiritFragment._kibblinAnimationController.StartRun();
        SFX_run.SetActive(true);
        base.Resume();
    }

    private void PauseRun()
    {
        splineFollower.motion.applyPosition = false;
        splineFollower.follow = false;
        _SpiritFragment._kibblinAnimationController.Idle();
        SFX_run.SetActive(false);
    }

    /// <summary>
    /// Snaps the runner, the coach and the player to their end transforms.
    /// </summary>
    public override void ReplaceDuringFade()
    {
        base.ReplaceDuringFade();
        transform.position = KicourtEnd.position;
        transform.rotation = KicourtEnd.rotation;
        Kicoach.transform.position = KicoachEnd.position;
        Kicoach.transform.rotation = KicoachEnd.rotation;
        PlayerGlobalData.Instance.PLAYER.transform.position = PlayerEnd.position;
        PlayerGlobalData.Instance.PLAYER.transform.rotation = PlayerEnd.rotation;
        _SpiritFragment._kibblinAnimationController.Idle();
        Kicoach.kibblinAnimationController.IdleSad();
    }

    public override void StartMinigame()
    {
        base.StartMinigame();
        _SpiritFragment.usable.enabled = false;


        splineFollower.spline = runSpline;
        splineFollower.motion.direction = Spline.Direction.Forward;
        // Places the runner back at the start of the spline for every run.
        splineFollower.SetPercent(0f);
        splineFollower.motion.applyPosition = true;
        splineFollower.follow = true;
        splineFollower.followSpeed = StartSpeed;


        // Subscribed here and removed in both WinMinigame and CancelMinigame; a restart starts again
        // without either, so any earlier subscription is removed first and one run holds one.
        runnerTarget.onShocked -= OnRunnerShocked;
        runnerTarget.onShocked += OnRunnerShocked;

        // Removes trail points left from an earlier run before the trail shows again.
        KicourtTrail.Clear();
        KicourtTrail.enabled = true;
        KicourtCollider.isTrigger = true;
        _SpiritFragment._kibblinAnimationController.StartRun();
        SFX_run.SetActive(true);

        // Resets the percentage and then calls UpdateSpeed, so speed, radius and objective all
        // start from 0 percent.
        speedPercentage = 0;
        currentSpeed = StartSpeed;
        UpdateSpeed();

       

        // The first drain comes after one second, then one follows every second.
        InvokeRepeating("LoosePower", 1f, 1f);
    }

    /// <summary>
    /// For example, 30 becomes 29 with the default loss of 1, and the clamp holds 0 at 0.
    /// </summary>
    public void LoosePower()
    {
        canBeShocked = true;
        speedPercentage -= percentageLostPerSecond;
        speedPercentage = Mathf.Clamp(speedPercentage, 0, 100);
        UpdateSpeed();
    }

    /// <summary>
    /// With the default 25 per shock, four shocks take the percentage from 0 to 100 if no drain
    /// falls between them. If one drain turns 75 into 74, the next shock reaches only 99, so a
    /// fifth shock is needed.
    /// </summary>
    public void OnRunnerShocked(EletrickTarget E)
    {
        if (!canBeShocked)
            return;

        speedPercentage += speedPerShock;
        speedPercentage = Mathf.Clamp(speedPercentage, 0, 100);
        UpdateSpeed();
        VFX_Run.SetActive(false);
        VFX_Run.SetActive(true);

        //if max increased, we win
        if (speedPercentage >= 100)
        {
            WinMinigame();
            PlayerGlobalData.Instance.VIBRATION.DoHardVibration();
            return;
        }


        PlayerGlobalData.Instance.VIBRATION.DoMediumVibration();
    }

    /// <summary>
    /// Speed follows speedCurve at percentage / 100, computed with 100f so the division is not an
    /// integer one. With a linear curve, 50 percent gives 0.25 + 0.5 × 0.75 = 0.625. The collider
    /// radius scales linearly and does not go through the curve.
    /// </summary>
    public void UpdateSpeed()
    {
        currentSpeed = Mathf.Lerp(StartSpeed, MaxSpeed, speedCurve.Evaluate(speedPercentage / 100f));

        //update collider size
        KicourtCollider.radius = Mathf.Lerp(ColliderMinMaxRadius.x, ColliderMinMaxRadius.y, speedPercentage / 100f);

        splineFollower.followSpeed = currentSpeed;

        if (PlayerGlobalData.Instance.currentMinigame == this)
        {
            UpdateMinigameObjective(speedPercentage.ToString() + "%");
        }
    }

    public override void UpdateMinigameObjective(string textToAppend)
    {
        base.UpdateMinigameObjective(textToAppend);
    }

    /// <summary>
    /// Unsubscribes and cancels the drain before base.WinMinigame, so no further shock or drain
    /// changes the finished run.
    /// </summary>
    public override void WinMinigame()
    {
        runnerTarget.onShocked -= OnRunnerShocked;
        CancelInvoke();
        base.WinMinigame();
        splineFollower.follow = false;
        splineFollower.motion.applyPosition = false;

        KicourtTrail.enabled = false;
        SFX_run.SetActive(false);
    }
}
