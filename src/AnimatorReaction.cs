/*
 * Toggles an Animator bool on use and mirrors the new value into a Dialogue System Lua variable.
 * Start loads that variable after a one-second wait. OnUse flips the state and blocks reuse for
 * UseMinDelay seconds. It may also schedule AutoReset and a delayed trigger, and these two lock
 * and unlock a linked switch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;

public class AnimatorReaction : MonoBehaviour
{

    [VariablePopup(true)]
    public string LinkedVariable;
    public Animator animator;
    public string BoolValue;
    private int boolValueHash;
    public bool StartState;
    /// <summary>
    /// Cleared by OnUse and set again only by UsedDelayDone, so uses closer together than
    /// UseMinDelay are ignored.
    /// </summary>
    bool canUse = true;
    public float AutoResetTime = 1f;
    public bool AutoResetToStartState;
    public EletrickProjectileSwitch linkedSwitch;


    public float UseMinDelay = 1.5f;
    public IEnumerator Start()
    {
        yield return new WaitForSeconds(1);
        currentState = DialogueLua.GetVariable(LinkedVariable).AsBool;

        // The hash is computed here, after the wait, and every later SetBool call reuses it.
        boolValueHash = Animator.StringToHash(BoolValue);

        animator.SetBool(boolValueHash, currentState);
    }

    private bool currentState;
    public DialogueSystemTrigger Trigger;
    public float TriggerDelay;

    [Sirenix.OdinInspector.Button("OnUse")]
    public void OnUse()
    {
        if (!canUse)
            return;

        canUse = false;
        currentState = !currentState;
        UpdateVariable();
        animator.SetBool(boolValueHash, currentState);
        Invoke(nameof(UsedDelayDone), UseMinDelay);

        if (AutoResetToStartState)
        {
            Invoke(nameof(AutoReset), AutoResetTime);
        }

        if (Trigger != null)
        {
            Invoke(nameof(FireTrigger), TriggerDelay); // 'DialogueSystemTrigger.OnUse()'
        }
    }

    public void FireTrigger()
    {
        Trigger.OnUse();
        // The switch is locked only when a reset is scheduled, because AutoReset is what unlocks
        // it; with DoOnce set on the switch it stays locked.
        if (linkedSwitch != null && AutoResetToStartState)
        {
            linkedSwitch.CanSwitch = false;
        }
    }

    public void UsedDelayDone()
    {
        canUse = true;
    }
    public void AutoReset()
    {
        currentState = StartState;
        UpdateVariable();
        animator.SetBool(boolValueHash, StartState);
        if (linkedSwitch != null && !linkedSwitch.DoOnce)
        {
            linkedSwitch.CanSwitch = true;
        }
    }

    /// <summary>
    /// Shared by OnUse and AutoReset so the Dialogue System variable follows currentState after
    /// each change.
    /// </summary>
    public void UpdateVariable()
    {
        if (LinkedVariable != string.Empty)
        {
            DialogueLua.SetVariable(LinkedVariable, currentState);
        }
    }





}
