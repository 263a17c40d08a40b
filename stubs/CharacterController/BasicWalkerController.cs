// Stand-in for the character controller the player extends (BasicWalkerController, global namespace, the game's
// modified copy): working replacement. Each fixed step: ground check, state, movement from CalculateMovementDirection
// at movementSpeed, gravity and jump momentum, then the Mover moves the body.
using System;
using UnityEngine;

public class BasicWalkerController : MonoBehaviour
{
    // Moving: grounded and standing still (no movement direction) for longer than IdleTimeForMoving seconds.
    public enum ControllerState { Grounded, Falling, Rising, Jumping, Moving }
    const float IdleTimeForMoving = 30f;

    public Mover mover;
    protected Transform tr;

    public float movementSpeed = 7f;
    // Share of the movement velocity kept while airborne.
    public float airControl = 0.675f;
    public float gravity = 30f;
    public float jumpSpeed = 10f;
    public bool OVERRIDEMOVEMENT;
    public bool isClimbing;
    public float horizontalInputAxis;
    public float verticalInputAxis;
    public ControllerState currentControllerState = ControllerState.Falling;

    public Action<Vector3> OnJump;
    public Action<Vector3> OnLand;
    public Action OnGroundLost;

    protected Vector3 momentum;
    Vector3 savedVelocity;
    float groundedIdleTime;

    void Awake()
    {
        tr = transform;
        if (mover == null) mover = GetComponent<Mover>();
        if (mover == null) mover = gameObject.AddComponent<Mover>();
        Setup();
    }

    protected virtual void Setup() { }

    void FixedUpdate()
    {
        mover.CheckForGround();
        // While movement is overridden the state holds, so landing and ground-lost events wait until control returns.
        if (!OVERRIDEMOVEMENT) UpdateState();

        // The subclass's per-step work runs inside CalculateMovementDirection, so it is called even when movement is overridden.
        Vector3 direction = CalculateMovementDirection();
        if (direction.sqrMagnitude > 1f) direction.Normalize();
        groundedIdleTime = IsGrounded() && direction.sqrMagnitude < 1e-6f ? groundedIdleTime + Time.fixedDeltaTime : 0f;

        if (OVERRIDEMOVEMENT)
        {
            momentum = Vector3.zero;
            savedVelocity = Vector3.zero;
            mover.snapToGround = false;
            mover.SetVelocity(Vector3.zero);
            return;
        }

        if (IsGrounded())
        {
            momentum = Vector3.zero;
            if (IsJumpKeyPressed())
            {
                momentum = tr.up * jumpSpeed;
                currentControllerState = ControllerState.Jumping;
                OnJump?.Invoke(momentum);
            }
        }
        else momentum -= tr.up * gravity * Time.fixedDeltaTime;

        Vector3 movement = direction * movementSpeed;
        if (!IsGrounded()) movement *= airControl;
        savedVelocity = movement + momentum;
        mover.snapToGround = IsGrounded();
        mover.SetVelocity(savedVelocity);
    }

    void UpdateState()
    {
        bool wasGrounded = IsGrounded();
        float vertical = Vector3.Dot(momentum, tr.up);
        if (mover.IsGrounded() && vertical <= 0f)
        {
            currentControllerState = groundedIdleTime > IdleTimeForMoving ? ControllerState.Moving : ControllerState.Grounded;
            if (!wasGrounded)
            {
                Vector3 landing = momentum;
                momentum = VectorMath.RemoveDotVector(momentum, tr.up);
                OnLand?.Invoke(landing);
            }
        }
        else
        {
            currentControllerState = vertical > 0f ? ControllerState.Rising : ControllerState.Falling;
            if (wasGrounded) OnGroundLost?.Invoke();
        }
    }

    // Default direction from the input axes, relative to this body.
    protected virtual Vector3 CalculateMovementDirection()
    {
        Vector3 forward = VectorMath.RemoveDotVector(tr.forward, tr.up).normalized;
        Vector3 right = VectorMath.RemoveDotVector(tr.right, tr.up).normalized;
        Vector3 direction = right * horizontalInputAxis + forward * verticalInputAxis;
        return direction.sqrMagnitude > 1f ? direction.normalized : direction;
    }

    protected virtual bool IsJumpKeyPressed() => false;

    public Vector3 GetVelocity() => savedVelocity;

    public bool IsGrounded() => currentControllerState == ControllerState.Grounded || currentControllerState == ControllerState.Moving;

    public void ResetVelocity()
    {
        momentum = Vector3.zero;
        savedVelocity = Vector3.zero;
        if (mover != null) mover.SetVelocity(Vector3.zero);
    }
}
