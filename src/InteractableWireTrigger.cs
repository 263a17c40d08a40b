/*
 * Invokes Triggered when an object tagged "EletrikBall" enters this trigger while the player's
 * currentWire is the target spline. With DoOnce set, it fires only the first time. ToggleBox fires
 * it directly, ignoring the wire and canDo checks, and applies the same DoOnce rule.
 */
using Dreamteck.Splines;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;

public class InteractableWireTrigger : MonoBehaviour {

    public SplineComputer TargetSpline;
    public bool DoOnce;
    MousePlayerController player;
    public UnityEvent Triggered;
    public void Start() {
        player = FindObjectOfType<MousePlayerController>();
        // When no spline is assigned, the nearest SplineComputer in the parents is used.
        if (TargetSpline == null)
            TargetSpline = GetComponentInParent<SplineComputer>();
    }

    public void ToggleBox() {
        Triggered.Invoke();
        // canDo becomes false when DoOnce is set, which blocks later trigger entries.
        canDo = DoOnce ? false : true;
    }

    private bool canDo = true;

    private void OnTriggerEnter(Collider other) {
        if (other.gameObject.tag == "EletrikBall")
            if (canDo == true) {
                if (player.currentWire == TargetSpline) {
                    Triggered.Invoke();
                    print("TRIGGERED");
                    canDo = DoOnce ? false : true;
                }
            }
    }
}
