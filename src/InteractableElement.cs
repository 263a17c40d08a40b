/*
 * Target hit by the Eletrick shot that reacts in one of three ways chosen by Type. Toggle flips
 * between on and off. Frequency steps through a ring of objects and counts as on only at
 * winFrequency. Breakable disables a collider, shows WinObject and retargets the player. TurnOn
 * and TurnOff drive the animator's State bool, swap WinObject and LooseObject, raise OnITCUsed for
 * a listening puzzle group, and can end the component through DoOnlyOnce. Start applies the
 * initial state through the START variants, which do the same work without the DoOnce teardown.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine.Playables;
using Sirenix.OdinInspector;
using UnityEngine.Events;

public class InteractableElement : EletrickTarget
{
    public InteractablePuzzleGroup PuzzleGroupListener;
    public Collider colTrigger;
    public ITCType Type;
    public bool currentState;
    /// <summary>
    /// When set, the first TurnOn, Breakable hit or non-Frequency TurnOff destroys the trigger
    /// collider and this component.
    /// </summary>
    public bool DoOnce;
    public bool DestroyObjectOnceDone;
    public GameObject WinObject;

    [HideIf("Type", ITCType.Breakable)]
    public GameObject LooseObject;
    public Animator animator;
    public PlayableDirector director;

    [ShowIf("Type", ITCType.Breakable)]
    public GameObject PhysicObject;
    [ShowIf("Type", ITCType.Breakable)]
    public Collider deactivateCollider;
    [ShowIf("Type", ITCType.Breakable)]
    public Vector3 StartLocalDir = new Vector3(0, 0, 1);
    [ShowIf("Type", ITCType.Breakable)]
    public Vector3 StartAngularDir = new Vector3(1, 0.2f, 0);
    [ShowIf("Type", ITCType.Breakable)]
    public float StartForce = 30f;
    [ShowIf("Type", ITCType.Breakable)]
    public float StartAngularForce = 500f;
    [ShowIf("Type", ITCType.Breakable)]
    public float StartLifetime = 2f;
    [ShowIf("Type", ITCType.Frequency)]
    public GameObject[] FrequencyObjects;
    [ShowIf("Type", ITCType.Frequency)]
    public int startFrequency;
    [ShowIf("Type", ITCType.Frequency)]
    public int winFrequency;
    [ShowIf("Type", ITCType.Frequency)]
    [ReadOnly]
    public int currentFrequency;
    [ShowIf("Type", ITCType.Frequency)]
    public UnityEvent WinAction;
    [ShowIf("Type", ITCType.Frequency)]
    public UnityEvent LooseAction;
    public DialogueSystemTrigger OptionnalWINDialogTrigger;
    public enum ITCType
    {
        Toggle,
        Frequency,
        Breakable
    }

    public override void Start()
    {
        base.Start();


        // An Animator on the same object is used only when none was assigned.
        if (GetComponent<Animator>() && animator == null)
        {
            animator = GetComponent<Animator>();
        }
        if (!currentState)
        {

            //turn Off
            if (Type == ITCType.Toggle || Type == ITCType.Frequency)
            {
                TurnOffSTART();
            }

        }
        if (currentState)
        {

            //turnOn
            if (Type == ITCType.Toggle || Type == ITCType.Frequency)
            {
                TurnOnSTART();
            }

        }
        if (Type == ITCType.Frequency)
        {
            initFrequency();
        }

        // For Breakable, a WireAnchor on WinObject gets this element as its BoxBlocker while the
        // box is still intact.
        if (!currentState && Type == ITCType.Breakable && WinObject != null)
        {
            WinObject.SetActive(false);

            if (WinObject.GetComponent<WireAnchor>())
            {
                WinObject.GetComponent<WireAnchor>().BoxBlocker = this;
            }
        }

        // Any Collider on this object replaces the assigned colTrigger, which DoOnlyOnce later
        // destroys.
        if (GetComponent<Collider>() != null)
        {
            colTrigger = GetComponent<Collider>();
        }
    }
    public override void OnHit()
    {

        switch (Type)
        {
            case ITCType.Toggle:
                ToggleState();
                break;
            case ITCType.Frequency:
                FrequencyChange();
                break;

            case ITCType.Breakable:
                BreakPart();
                break;
            default: break;

        }
    }

    public void ToggleState()
    {
        if (currentState)
        {
            TurnOff();
        }
        else
        {
            TurnOn();
        }
    }

    private void initFrequency()
    {


        currentFrequency = startFrequency;

        for (int i = 0; i < FrequencyObjects.Length; i++)
        {
            if (i != startFrequency)
            {
                FrequencyObjects[i].SetActive(false);
            }
            else
            {
                FrequencyObjects[i].SetActive(true);
            }
        }
    }

    [ShowIf("Type", ITCType.Frequency)]
    [Button("test frequency")]
    public void FrequencyChange()
    {

        // The index wraps around: with 3 objects it goes 0, 1, 2, 0. If winFrequency is 2, the hit
        // that lands on 2 fires WinAction and TurnOn, and every other step fires LooseAction and
        // TurnOff.
        if (currentFrequency == (FrequencyObjects.Length - 1))
        {
            currentFrequency = 0;
        }
        else
        {
            currentFrequency += 1;
        }
        for (int i = 0; i < FrequencyObjects.Length; i++)
        {
            if (i != currentFrequency)
            {
                FrequencyObjects[i].SetActive(false);
            }
            else
            {
                FrequencyObjects[i].SetActive(true);
            }
        }




        if (currentFrequency == winFrequency)
        {
            WinAction.Invoke();
            TurnOn();
        }
        else
        {
            LooseAction.Invoke();
            TurnOff();
        }
    }

    public void TurnOn()
    {
        currentState = true;

        if (animator != null)
        {
            animator.SetBool("State", true);
            animator.SetTrigger("ChangeState");

        }

        if (WinObject != null)
        {
            WinObject.SetActive(true);
        }
        if (LooseObject != null)
        {
            LooseObject.SetActive(false);
        }



        if (OptionnalWINDialogTrigger != null)
        {
            OptionnalWINDialogTrigger.OnUse();
        }
        // OnITCUsed is raised only when a group is listening, which assumes the group has
        // subscribed to the event.
        if (PuzzleGroupListener != null)
        {
            OnITCUsed();
        }

        if (DoOnce)
        {
            DoOnlyOnce();
        }
    }

    public void TurnOff()
    {
        currentState = false;
        if (animator != null)
        {
            animator.SetBool("State", false);
            animator.SetTrigger("ChangeState");
        }

        if (WinObject != null)
        {
            WinObject.SetActive(false);
        }
        if (LooseObject != null)
        {
            LooseObject.SetActive(true);
        }

        if (PuzzleGroupListener != null)
        {
            OnITCUsed();
        }
        // Frequency elements are excluded so the losing steps before the win do not end the
        // puzzle; only reaching winFrequency through TurnOn can.
        if (DoOnce && Type != ITCType.Frequency)
        {
            DoOnlyOnce();
        }
    }

    public void BreakPart()
    {

        if (deactivateCollider != null)
        {
            deactivateCollider.enabled = false;
        }

        // A Breakable counts as on from its first hit. Its animator is not touched here; only the
        // director plays, if set.
        currentState = true;

        if (WinObject != null)
        {
            ActivateWinObject();
            // With a WireAnchor, WinObject is handed to player.GetNearWire; otherwise
            // player.GetFarElectrikTarget is called.
            if (WinObject.GetComponent<WireAnchor>())
            {
                player.GetNearWire(WinObject);
            }
            else
            {
                player.GetFarElectrikTarget();
            }
        }
        else
        {
            player.GetFarElectrikTarget();
        }

        if (PuzzleGroupListener != null)
        {
            OnITCUsed();
        }

        if (director != null)
        {
            director.Play();
        }

        if (DoOnce)
        {
            DoOnlyOnce();
        }
    }

    private void ActivateWinObject()
    {
        WinObject.SetActive(true);
    }
    public delegate void VoidEvent();

    /// <summary>
    /// Invoked directly, so at least one handler must be attached whenever PuzzleGroupListener is
    /// set.
    /// </summary>
    public event VoidEvent OnITCUsed;
    public void DoOnlyOnce()
    {
        player.GetFarElectrikTarget();
        // Destroy is deferred to the end of the frame, so the check below still runs. The
        // GameObject itself is removed only when DestroyObjectOnceDone is set.
        Destroy(colTrigger);
        Destroy(this);
        if (DestroyObjectOnceDone)
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Unlike TurnOn, this never calls DoOnlyOnce, so a DoOnce element that starts on stays usable.
    /// It still fires OptionnalWINDialogTrigger and OnITCUsed.
    /// </summary>
    public void TurnOnSTART()
    {
        currentState = true;

        if (animator != null)
        {
            animator.SetBool("State", true);
            animator.SetTrigger("ChangeState");
        }

        if (WinObject != null)
        {
            WinObject.SetActive(true);
        }
        if (LooseObject != null)
        {
            LooseObject.SetActive(false);
        }



        if (OptionnalWINDialogTrigger != null)
        {
            OptionnalWINDialogTrigger.OnUse();
        }
        if (PuzzleGroupListener != null)
        {
            OnITCUsed();
        }


    }

    /// <summary>
    /// Mirror of TurnOff for Start, again without DoOnlyOnce.
    /// </summary>
    public void TurnOffSTART()
    {
        currentState = false;
        if (animator != null)
        {
            animator.SetBool("State", false);
            animator.SetTrigger("ChangeState");
        }

        if (WinObject != null)
        {
            WinObject.SetActive(false);
        }
        if (LooseObject != null)
        {
            LooseObject.SetActive(true);
        }

        if (PuzzleGroupListener != null)
        {
            OnITCUsed();
        }

    }
}
