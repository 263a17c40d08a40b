/*
 * Moves a visual object between linked waypoints when the player's shock explosion fires while a
 * collider is inside one of four side triggers, pushing it away from that side. The trigger
 * callbacks record which side is touched in _currentHitPosition. PLAYER_OnShockExplosion reads
 * that side and calls a side handler, which passes the current waypoint's opposite neighbour to
 * TryMove. TryMove tweens the visual with DOTween and blocks further shocks until MoveComplete
 * runs from the tween's completion callback. MoveComplete locks the object at dead-end waypoints
 * and saves. SaveCurrentWaypoint keeps an index into waypoints that RestoreWaypoint can use later.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

public class InteractablePushable : MonoBehaviour {
    [BoxGroup("triggers")]
    public CollisionEventsListener top;

    [BoxGroup("triggers")]
    public CollisionEventsListener bottom;

    [BoxGroup("triggers")]
    public CollisionEventsListener left;

    [BoxGroup("triggers")]
    public CollisionEventsListener right;
    /// <summary>
    /// The side trigger most recently entered or stayed in. While it is null, shock explosions are
    /// ignored.
    /// </summary>
    private CollisionEventsListener _currentHitPosition;

    public Transform Visual;
    public bool Locked;
    /// <summary>
    /// Set in the inspector as the starting waypoint. Start copies it into _startWaypoint so Reset
    /// can return to it.
    /// </summary>
    public PushableWaypoint _currentWaypoint;
    private PushableWaypoint _startWaypoint;

    [FoldoutGroup("waypoints")]
    public PushableWaypoint[] waypoints;

    /// <summary>
    /// Index in waypoints of the current waypoint, written by SaveCurrentWaypoint. It keeps its old
    /// value when the current waypoint is not in the array.
    /// </summary>
    [ReadOnly]
    public int currentWayPointIndex;

    [BoxGroup("MoveBehavior")]
    public float speed;

    [BoxGroup("MoveBehavior")]
    public Animator animator;

    [BoxGroup("Audio")]
    public AudioClip MoveClip;

    [BoxGroup("Audio")]
    public AudioClip ReachClip;

    [BoxGroup("Audio")]
    public AudioSource _audioSource;
    /// <summary>
    /// Tween of the move in progress, or null before any move.
    /// </summary>
    private Tween t;

    [BoxGroup("Wheels")]
    public bool RotateWheels;

    [BoxGroup("Wheels")]
    public Transform[] wheels;

    /// <summary>
    /// Subscriptions start only after two frames have ended, so trigger events and shock explosions
    /// before then have no effect.
    /// </summary>
    public IEnumerator Start() {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        top.onTriggerEnter += onTriggerEnter;
        bottom.onTriggerEnter += onTriggerEnter;
        left.onTriggerEnter += onTriggerEnter;
        right.onTriggerEnter += onTriggerEnter;

        top.onTriggerExit += onTriggerExit;
        bottom.onTriggerExit += onTriggerExit;
        left.onTriggerExit += onTriggerExit;
        right.onTriggerExit += onTriggerExit;
        top.onTriggerStay += onTriggerStay;
        bottom.onTriggerStay += onTriggerStay;
        left.onTriggerStay += onTriggerStay;
        right.onTriggerStay += onTriggerStay;

        _startWaypoint = _currentWaypoint;
        SaveCurrentWaypoint();
        PlayerGlobalData.Instance.PLAYER.OnShockExplosion += PLAYER_OnShockExplosion;
    }

    void OnDestroy() {
        top.onTriggerEnter -= onTriggerEnter;
        bottom.onTriggerEnter -= onTriggerEnter;
        left.onTriggerEnter -= onTriggerEnter;
        right.onTriggerEnter -= onTriggerEnter;

        top.onTriggerExit -= onTriggerExit;
        bottom.onTriggerExit -= onTriggerExit;
        left.onTriggerExit -= onTriggerExit;
        right.onTriggerExit -= onTriggerExit;
        top.onTriggerStay -= onTriggerStay;
        bottom.onTriggerStay -= onTriggerStay;
        left.onTriggerStay -= onTriggerStay;
        right.onTriggerStay -= onTriggerStay;
    }

    /// <summary>
    /// The object is pushed away from the side the collider touches. For example, a shock from the
    /// top trigger sends it to the current waypoint's bottomTarget.
    /// </summary>
    private void PLAYER_OnShockExplosion() {
        if (_currentHitPosition == null)
            return;

        if (_currentHitPosition == top) {
            OnShockedFromTop();
            return;
        }

        if (_currentHitPosition == bottom) {
            OnShockedFromBottom();
            return;
        }

        if (_currentHitPosition == left) {
            OnShockedFromLeft();
            return;
        }

        if (_currentHitPosition == right) {
            OnShockedFromRight();
            return;
        }
    }

    /// <summary>
    /// Entering replaces any recorded side, so with overlapping triggers the latest one wins.
    /// </summary>
    void onTriggerEnter(CollisionEventsListener arg1, Collider arg2) {
        _currentHitPosition = arg1;
    }

    /// <summary>
    /// The record is cleared only when the recorded side itself is left. If another trigger is
    /// still occupied, its next Stay event sets it back.
    /// </summary>
    void onTriggerExit(CollisionEventsListener arg1, Collider arg2) {
        if (_currentHitPosition == arg1)
            _currentHitPosition = null;
    }

    /// <summary>
    /// Stay re-asserts the side on every physics step, so a side cleared by another trigger's exit
    /// is recovered.
    /// </summary>
    void onTriggerStay(CollisionEventsListener arg1, Collider arg2) {
        if (_currentHitPosition != arg1)
            _currentHitPosition = arg1;
    }

    [ButtonAttribute("reset")]
    public void Reset() {
        _currentWaypoint = _startWaypoint;
        SaveCurrentWaypoint();
        Locked = false;
        _canShock = true;
        Visual.transform.position = _currentWaypoint.transform.position;
        Visual.transform.rotation = _currentWaypoint.transform.rotation;
    }

    public void CanShock(bool b) {
        _canShock = b;
    }

    public bool _canShock = true;

    public void OnPlayerShock() {
    }

    /// <summary>
    /// Snaps to a saved index without tweening. It does not update currentWayPointIndex or Locked.
    /// </summary>
    public void RestoreWaypoint(int index) {
        _currentWaypoint = waypoints[index];
        Visual.transform.position = _currentWaypoint.transform.position;
        Visual.transform.rotation = _currentWaypoint.transform.rotation;
    }
    /// <summary>
    /// Ignored while a move is running, because _canShock stays false until MoveComplete. A locked
    /// object only finishes any tween.
    /// </summary>
    public void TryMove(PushableWaypoint from, PushableWaypoint to) {
        if (!_canShock)
            return;

        if (Locked) {
            StuckAnim();
            return;
        }

        // A tween that is still running is forced to its end before the visual is placed at the
        // start waypoint.
        if (t != null) {
            t.Complete();
        }

        Visual.transform.position = from.transform.position;
        t = null;
        // A null target means the waypoint has no neighbour in that direction, so the object stays
        // put.
        if (to != null) {
            _canShock = false;

            print("Move from " + from.gameObject.name + " to " + to.gameObject.name);
            // Duration grows with the squared distance. For example, a distance of 2 gives a
            // squared distance of 4, then 4 / 10 = 0.4, times a speed of 1 gives 0.4 seconds.
            float time = (Vector3.SqrMagnitude(from.transform.position - to.transform.position) / 10) * speed;
            t = Visual.transform.DOMove(to.transform.position, time);
            // Rotation snaps to the target at once, while the position is tweened.
            Visual.transform.rotation = to.transform.rotation;
            from.OnWaypointLeft();
            _currentWaypoint = to;
            SaveCurrentWaypoint();
            PlayClip(MoveClip);
            if (animator != null)
                animator.SetBool("moving", true);
        } else {
            StuckAnim();
            PlayClip(ReachClip);

        }

        // MoveComplete runs when the tween ends, which re-enables shocks and updates the lock.
        t.OnComplete(() => { MoveComplete(); });
    }

    /// <summary>
    /// Any DOTween tweens on the source are finished and the current sound is stopped before the
    /// clip plays, so clips never overlap.
    /// </summary>
    private void PlayClip(AudioClip clip) {
        if (_audioSource == null) return;
        _audioSource.DOComplete();
        _audioSource.Stop();
        _audioSource.clip = clip;
        _audioSource.PlayOneShot(clip);
    }

    public void StuckAnim() {
        if (t != null) {
            t.Complete();
        }
    }

    /// <summary>
    /// When the object arrives at a DeadEnd waypoint it becomes Locked, and later TryMove calls
    /// only finish the tween. The game data is saved at that point.
    /// </summary>
    public void MoveComplete() {
        _canShock = true;
        if (_currentWaypoint.DeadEnd) {
            Locked = true;
            PlayerGlobalData.Instance.SaveData();
        }

        _currentWaypoint.OnWaypointOccupied();
        PlayClip(ReachClip);
        if (animator != null)
            animator.SetBool("moving", false);
    }

    /// <summary>
    /// The four handlers map each side to the opposite target. Top and bottom set the wheels facing
    /// front, left and right set them sideways.
    /// </summary>
    void OnShockedFromTop() {
        TryMove(_currentWaypoint, _currentWaypoint.bottomTarget);
        if (RotateWheels)
            SetWheelsFront();
    }

    void OnShockedFromBottom() {
        TryMove(_currentWaypoint, _currentWaypoint.topTarget);
        if (RotateWheels)
            SetWheelsFront();
    }

    void OnShockedFromLeft() {
        TryMove(_currentWaypoint, _currentWaypoint.rightTarget);
        if (RotateWheels)
            SetWheelsSide();
    }

    void OnShockedFromRight() {
        TryMove(_currentWaypoint, _currentWaypoint.leftTarget);
        if (RotateWheels)
            SetWheelsSide();
    }

    /// <summary>
    /// Linear search by reference. When there is no match it returns 0 without touching
    /// currentWayPointIndex, so that 0 cannot be told apart from a real index 0.
    /// </summary>
    public int SaveCurrentWaypoint() {
        for (int i = 0; i < waypoints.Length; i++) {
            if (_currentWaypoint == waypoints[i]) {
                currentWayPointIndex = i;
                return i;
            }
        }

        return 0;
    }

    /// <summary>
    /// DOComplete finishes any earlier wheel turn first. Then each wheel turns to -90 degrees local
    /// Y over 0.2 seconds.
    /// </summary>
    void SetWheelsSide() {
        foreach (var t1 in wheels) {
            t1.transform.DOComplete();
            t1.transform.DOLocalRotate(new Vector3(0, -90, 0), 0.2f);
        }
    }

    void SetWheelsFront() {
        foreach (var t1 in wheels) {
            t1.transform.DOComplete();
            t1.transform.DOLocalRotate(new Vector3(0, 0, 0), 0.2f);
        }
    }
}
