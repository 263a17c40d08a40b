/*
 * Runs a relay in which this object shuttles between a coach actor, a central antenna point and
 * the player, speeding up as hits accumulate. StartMinigame places both actors and calls
 * KicoachLaunch. Update then moves this transform toward targetPos each frame and, on arrival,
 * advances currentState through KicoachToCenter, CenterToMouse, MouseToCenter and CenterToKicoach.
 * OnAntennaReached places each outgoing target on a ring of radius circleRad around centerPos,
 * pushed sideways by a random offset that grows with hits. On the leg toward the player, a shock
 * explosion near the target sends the runner back and counts a hit, while crossing the ring is a
 * miss that resets the hits and plays FailSequence.
 */
using System.Collections;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

public class Minigame_AntennaPower : Minigame
{
    public MinigameActor Kicoach;
    public int hitsToWin = 10;

    public Transform VIZ_Antenna;
    public MeshRenderer[] AntennaRenderers;

    [HeaderAttribute("game values")]
    public float detectDist = 0.1f;
    [ReadOnlyAttribute]
    public Vector3 targetPos;
    [ReadOnlyAttribute]
    public float currentSpeed;

    /// <summary>
    /// Leg of the loop the runner is on; Update and OnAntennaReached advance it in the declared
    /// order, and KicoachLaunch wraps it back to the first leg.
    /// </summary>
    public enum KisprintState
    {
        KicoachToCenter,
        CenterToMouse,
        MouseToCenter,
        CenterToKicoach
    }

    //events
    public UnityEvent OnPlayerLaunch;
    public UnityEvent OnKicoachLaunch;
    public UnityEvent OnAntennaPass;
    public UnityEvent OnFailed;

    public float minSpeed;
    public float maxSpeed;
    public AnimationCurve speedCurve;

    public Transform kisprint_initPos;
    public Transform kicoach_initPos;
    public Transform centerPos;
    public Transform collisions;

    [ReadOnlyAttribute]
    public int currentHits = 0;

    /// <summary>
    /// Squared distance from this transform to targetPos, refreshed at the start of each running
    /// Update and read by the shock handler.
    /// </summary>
    private float _currentDist;
    public KisprintState currentState;

    /// <summary>
    /// Gates movement in Update and hits in the shock handler; false while FailSequence plays.
    /// </summary>
    public bool canRun;

    public GameObject VFX_hitrun;
    public GameObject VFX_antennaBase;
    public GameObject SFX_runSteps;

    /// <summary>
    /// Radius of the ring around centerPos on which outgoing targets are placed; reaching it while
    /// heading to the player counts as a miss.
    /// </summary>
    public float circleRad;
    /// <summary>
    /// Sideways offset length: x at zero hits, rising to y at hitsToWin.
    /// </summary>
    public Vector2 minMaxAngleOffset;

    public override void CancelMinigame()
    {
        // Stops FailSequence if it is running and drops a pending KirunIdeaComplete, so neither
        // touches the actors after cancelling.
        StopAllCoroutines();
        CancelInvoke("KirunIdeaComplete");
        SFX_runSteps.gameObject.SetActive(false);
        base.CancelMinigame();
        _player.OnShockExplosion -= _player_OnShockExplosion;
        collisions.gameObject.SetActive(false);
        Kicoach._usable.enabled = true;
        _SpiritFragment.usable.enabled = true;
        _SpiritFragment.TriggerCollider.enabled = true;
        _SpiritFragment._kibblinAnimationController.Idle();
    }
    public override void CancelMinigameRequest()
    {
        base.CancelMinigameRequest();
    }
    public override void HideUniqueMinigameUI()
    {
        base.HideUniqueMinigameUI();
    }
    public override void InterruptMinigame()
    {
        base.InterruptMinigame();
    }
    public override void OnMinigameExitZone(CollisionEventsListener sourceCol, Collider other)
    {
        base.OnMinigameExitZone(sourceCol, other);
    }
    public override void RefreshObjective(string s)
    {
        base.RefreshObjective(s);
    }
    public override void ReplaceDuringFade()
    {
        base.ReplaceDuringFade();
    }
    public override void RestartMinigame()
    {
        base.RestartMinigame();
    }
    public override void RestartMinigameRequest()
    {
        base.RestartMinigameRequest();
    }
    public override void RestoreMinigameLoad()
    {
        base.RestoreMinigameLoad();     
    }
    public override void Resume()
    {
        base.Resume();
    }
    public override void ShowUniqueMinigameUI()
    {
        base.ShowUniqueMinigameUI();
    }
    public override void StartMinigame()
    {
        base.StartMinigame();
        currentHits = 0;
        transform.position = kisprint_initPos.position;
        transform.LookAt(centerPos, Vector3.up);

        Kicoach.transform.position = kicoach_initPos.position;
        Kicoach.transform.LookAt(centerPos, Vector3.up);

        collisions.gameObject.SetActive(true);

        // Starts the first leg from the coach toward centerPos; canRun is set just after, so
        // Update starts moving it next frame.
        KicoachLaunch();

        canRun = true;

        Kicoach._usable.enabled = false;
        _SpiritFragment.usable.enabled = false;
        _SpiritFragment.TriggerCollider.enabled = false;

        // Removing before adding keeps a single subscription if StartMinigame runs again without a
        // cancel or win in between.
        _player.OnShockExplosion -= _player_OnShockExplosion;
        _player.OnShockExplosion += _player_OnShockExplosion;

    }

    private void _player_OnShockExplosion()
    {
        // Hits count only on the leg toward the player and not while FailSequence plays.
        if (currentState != KisprintState.CenterToMouse || !canRun) return;

        // _currentDist is the squared distance as last computed in Update, so the press must land
        // within about 0.32 units of the ring target.
        if (_currentDist <= 0.1f)
        {
            OnPlayerLaunch?.Invoke();
            PlayerLaunch();
            OnSpeedBoost();
        }
    }

    /// <summary>
    /// Begins the KicoachToCenter leg; called at start and whenever the runner reaches the coach's
    /// ring point.
    /// </summary>
    public void KicoachLaunch()
    {
        SFX_runSteps.gameObject.SetActive(true);
        targetPos = centerPos.position;
        currentState = KisprintState.KicoachToCenter;

        // Turns over 0.45 s rather than snapping; OnAntennaReached completes this tween on
        // arrival.
        transform.DOLookAt(targetPos, 0.45f, AxisConstraint.None, null);
        _SpiritFragment._kibblinAnimationController.StartRun();
        Kicoach.kibblinAnimationController.Action2();
        OnSpeedBoost();
        OnKicoachLaunch?.Invoke();

    }

    /// <summary>
    /// Begins the MouseToCenter leg and counts the hit; reaching hitsToWin ends the game here
    /// instead of restarting the footstep sound.
    /// </summary>
    public void PlayerLaunch()
    {
        targetPos = centerPos.position;
        currentState = KisprintState.MouseToCenter;
        currentHits++;

        transform.DOLookAt(targetPos, 0.45f, AxisConstraint.None, null);
        _SpiritFragment._kibblinAnimationController.StartRun();

        PlayerGlobalData.Instance.VIBRATION.DoMediumVibration();

        if (currentHits >= hitsToWin)
        {
            SFX_runSteps.gameObject.SetActive(false);
            WinMinigame();

            return;
        }

        

        SFX_runSteps.gameObject.SetActive(true);

    }

    /// <summary>
    /// Halts running and clears progress; FailSequence later restarts the loop toward the centre.
    /// </summary>
    public void OnPlayerMiss()
    {
        canRun = false;
        currentHits = 0;
        StartCoroutine(FailSequence());
        OnFailed?.Invoke();

        SFX_runSteps.gameObject.SetActive(false);
    }

    public void OnSpeedBoost()
    {
        // Turned off then on so the object is re-enabled on each boost even when it is already
        // active.
        VFX_hitrun.SetActive(false);
        VFX_hitrun.SetActive(true);
        transform.DOPunchScale(Vector3.one * 0.10f, 0.3f, 5, 1);

        _SpiritFragment._kibblinAnimationController.Action2();

        // Returns the runner to its run animation 0.75 s after the Action2 clip starts.
        Invoke("KirunIdeaComplete", 0.75f);
    }
    public IEnumerator FailSequence()
    {
        _SpiritFragment._kibblinAnimationController.EjectUp();
        yield return new WaitForSeconds(0.5f);
        _SpiritFragment._kibblinAnimationController.Idle();
        this.transform.DOLookAt(this.centerPos.position, 1);
        yield return new WaitForSeconds(1.2f);
        // PlayerLaunch sends the runner back to the centre and counts a hit; after a miss the count
        // stays at zero.
        PlayerLaunch();
        currentHits = 0;
        canRun = true;
    }
    public void OnAntennaReached()
    {
        // Finishes running tweens on this transform, such as the launch look-at, so they cannot
        // rotate it after the LookAt below.
        transform.DOComplete();

        // From KicoachToCenter the next target is the player's position at this moment; from
        // MouseToCenter it is the coach's. Other states keep the current target.
        if (currentState == KisprintState.KicoachToCenter)
        {
            targetPos = _player.transform.position;
            currentState = KisprintState.CenterToMouse;
        }
        else if (currentState == KisprintState.MouseToCenter)
        {
            targetPos = Kicoach.transform.position;
            currentState = KisprintState.CenterToKicoach;
        }
        
        VFX_antennaBase.gameObject.SetActive(false);
        VFX_antennaBase.gameObject.SetActive(true);

        Vector3 direction = targetPos - this.centerPos.position;
        // Offset length grows with progress: with minMaxAngleOffset (0, 2), hitsToWin 10 and 5
        // hits, InverseLerp gives 0.5 and valueLerp is 1.
        float valueLerp = Mathf.Lerp(minMaxAngleOffset.x, minMaxAngleOffset.y, Mathf.InverseLerp(0, hitsToWin, currentHits));
        float directionValue = UnityEngine.Random.value > 0.5f ? -1f : 1f;

        //offset dobrado
        Vector3 offset = (direction.normalized);
        Vector3 dir;
        Vector3 targetUp = Vector3.up;
        // Crossing with up gives a horizontal vector perpendicular to the run direction, so the
        // offset shifts the target sideways, to the side picked by directionValue.
        dir = Vector3.Cross(offset, targetUp);
        dir = dir.normalized;
        offset = (dir) * valueLerp * directionValue;

        //DRAW OFFSET
        Debug.DrawLine(this.centerPos.position, targetPos, Color.cyan, 0.2f);
        Debug.DrawLine(targetPos, targetPos + offset, Color.red, 0.2f);

        
        // The shifted point is then pulled onto the ring: its direction from centerPos is kept and
        // its distance set to circleRad, so with radius 5 the target sits 5 units from the centre
        // however far away the player or coach is.
        targetPos = targetPos + offset;
        direction = targetPos - this.centerPos.position;

        direction = direction.normalized * circleRad + this.centerPos.position;

        targetPos = direction;

        Debug.DrawLine(this.centerPos.position, targetPos, Color.yellow, 0.2f);
        transform.LookAt(targetPos, Vector3.up);

        if (VIZ_Antenna != null)
        {
            VIZ_Antenna.DOComplete();
            VIZ_Antenna.DOPunchScale(Vector3.one * 0.5f, 0.5f, 5, 1);
        }
        _SpiritFragment._kibblinAnimationController.Action2();

        Invoke("KirunIdeaComplete", 0.75f);


        // Progress shown as a rounded percentage, e.g. 3 of 10 hits gives 30%.
        UpdateMinigameObjective(Mathf.RoundToInt((float)currentHits / (float)hitsToWin * 100).ToString() + "%");
        OnAntennaPass?.Invoke();
    }

    private void KirunIdeaComplete()
    {
        _SpiritFragment._kibblinAnimationController.StartRun();
    }

    public override void Update()
    {
        base.Update();

        if (!canRun) return;

        // Squared distance avoids a square root; it is compared with detectDist and with the 0.1
        // press window.
        _currentDist = Vector3.SqrMagnitude(transform.position - targetPos);

        // On the leg toward the player there is no arrival check: the runner keeps going until a
        // hit turns it back or it crosses the ring and misses.
        if (currentState == KisprintState.CenterToMouse)
        {
            if ((this.transform.position - this.centerPos.position).magnitude >= circleRad) 
            {
                OnPlayerMiss();
            }
            else
            {
                Move();
            }
        }
        else if (_currentDist <= detectDist)
        {
            //chegou no destino

            switch (currentState)
            {
                // Both centre arrivals pick the next outgoing target; arriving at the coach's
                // point starts the next lap.
                case KisprintState.KicoachToCenter:
                    OnAntennaReached();
                    break;
                case KisprintState.MouseToCenter:
                    OnAntennaReached();
                    break;
                case KisprintState.CenterToKicoach:
                    KicoachLaunch();
                    break;
                default:
                    break;
            }
        }
        else
        {
            // While the runner heads to the coach's ring point, the coach eases toward the same
            // point, covering a Time.deltaTime * 2 fraction of the gap each frame. It idles facing
            // the centre once within a squared distance of 0.005.
            if (currentState == KisprintState.CenterToKicoach)
            {
                if (Vector3.SqrMagnitude(Kicoach.transform.position - targetPos) >= 0.005f)
                {
                    Kicoach.transform.position = Vector3.Lerp(Kicoach.transform.position, targetPos, Time.deltaTime * 2);
                    Kicoach.transform.LookAt(targetPos, Vector3.up);
                    Kicoach.kibblinAnimationController.StartRun();
                } else
                {
                    Kicoach.transform.LookAt(centerPos, Vector3.up);
                    Kicoach.kibblinAnimationController.Idle();
                }
            }
            Move();
        }

        // Speed is recomputed every running frame, so a hit takes effect on the return leg at
        // once.
        RefreshSpeed();
    }
    private void Move()
    {
        var direction = targetPos - transform.position;
        transform.position += direction.normalized * currentSpeed * Time.deltaTime;
    }
    public void RefreshSpeed()
    {
        // Progress hits/hitsToWin goes through speedCurve before blending: 5 of 10 evaluates the
        // curve at 0.5, and a curve value of 0.5 gives the midpoint of minSpeed and maxSpeed.
        currentSpeed = Mathf.Lerp(minSpeed, maxSpeed, speedCurve.Evaluate((float)currentHits / (float)hitsToWin));
    }
    public override void UpdateMinigameObjective(string textToAppend)
    {
        base.UpdateMinigameObjective(textToAppend);
    }
    public override void WinMinigame()
    {
        base.WinMinigame();
        // Undoes the setup from StartMinigame: drops the shock handler, hides the collision object
        // and makes both actors interactive again.
        _player.OnShockExplosion -= _player_OnShockExplosion;
        collisions.gameObject.SetActive(false);
        Kicoach._usable.enabled = true;
        _SpiritFragment.usable.enabled = true;
        _SpiritFragment.TriggerCollider.enabled = true;
    }
    public void SetAnimsImpact()
    {
        _SpiritFragment._kibblinAnimationController.Stunned();
        Kicoach.kibblinAnimationController.Stunned();
    }
}
