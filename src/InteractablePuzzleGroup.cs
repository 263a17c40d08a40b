/*
 * Treats a list of elements as one puzzle. In Awake it registers itself as each element's
 * listener. After any element reports use, OnITCused checks every element's currentState. One
 * false state plays the lose dialogue. If all states are true it plays the win dialogue,
 * unsubscribes from every element and calls DoOnlyOnce on each, so later uses stop rechecking.
 */
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Playables;

public class InteractablePuzzleGroup : MonoBehaviour {

    public List<InteractableElement> ITC_Elements;

    public bool isPuzzleValidated;

    public DialogueSystemTrigger dialogTriggerTargetWIN;
    public DialogueSystemTrigger dialogTriggerTargetLOOSE;

    public void Awake() {
        foreach (var element in ITC_Elements) {
            print("COUNT");
            element.PuzzleGroupListener = this;
            element.OnITCUsed += OnITCused;
        }
    }

    public void OnITCused() {
        isPuzzleValidated = true;
        foreach (var element in ITC_Elements) {
            print("check puzzle : " + element.currentState.ToString());
            if (element.currentState == false) {
                isPuzzleValidated = false;
            }
        }

        if (isPuzzleValidated == false) {
            dialogTriggerTargetLOOSE.OnUse();
            return;
        }

        print("PUZZLE PASSED !!!");
        isPuzzleValidated = true;
        dialogTriggerTargetWIN.OnUse();

        foreach (var element in ITC_Elements) {

            element.OnITCUsed -= OnITCused;
            element.DoOnlyOnce();
        }
        
    }
}
