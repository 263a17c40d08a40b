/*
 * Runs a collection game over a set of GatherElement objects. StartMinigame calls
 * initElementToGather, which shows every element not yet found, counts the found ones and
 * subscribes to the events of the rest. Each gather raises the count, updates the objective and a
 * dialogue variable, and starts a conversation. The conversation entry comes from
 * gatherElementsEntries by count when nonUniqueElements is set, or from the element's own entry
 * otherwise. The last gathered element is kept for JumpToMailboxSequence, a timed animation that
 * ends by sending the MailBoxSeqDone sequencer message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DarkTonic.MasterAudio;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class Minigame_Gather : Minigame
{



    public GatherObjectLogic[] ElementsToGather;
    public int ElementsToFind = 5;
    public int foundObjects = 0;
    [VariablePopup(false)] public string GatherCountVariable;

    /// <summary>
    /// When set, gathering an element also sets the dialogue variable named by that element to
    /// true, but only when nonUniqueElements is off.
    /// </summary>
    public bool RestoreElementStates = false;

    /// <summary>
    /// Selects the counting mode: when on, progress is shown against ElementsToFind and
    /// conversations come from gatherElementsEntries; when off, progress is shown against the
    /// ElementsToGather length and each element's own entry is used.
    /// </summary>
    public bool nonUniqueElements = false;
    public int[] gatherElementsEntries;


    /// <summary>
    /// Last gathered element; JumpToMailboxSequence reads it, so a gather must happen before that
    /// sequence runs.
    /// </summary>
    GatherElement _currentGatherElement;
    void initElementToGather()
    {
        foundObjects = 0;

        for (int i = 0; i < ElementsToGather.Length; i++)
        {
            if (!ElementsToGather[i].GatherObject.hasBeenFound)
            {
                // A restart starts again without a cancel, so earlier handlers are removed first.
                ElementsToGather[i].GatherObject.OnGathered -= OnElementGathered;
                ElementsToGather[i].GatherObject.OnUsed -= OnElementUsed;
                ElementsToGather[i].GatherObject.OnGathered += OnElementGathered;
                ElementsToGather[i].GatherObject.OnUsed += OnElementUsed;

                ElementsToGather[i].GatherObject.Show();
            }
            else
            {
                // Elements found in an earlier run stay hidden and only add to the starting count.
                foundObjects++;
            }

        }


        if(nonUniqueElements)
            UpdateMinigameObjective(foundObjects.ToString() + "/" + ElementsToFind);
        else
            UpdateMinigameObjective(foundObjects.ToString() + "/" + ElementsToGather.Length);
    }

    public void OnElementGathered(GatherElement gatheredObject)
    {

        foundObjects++;

        _currentGatherElement = gatheredObject;

        if (nonUniqueElements)
            UpdateMinigameObjective(foundObjects.ToString() + "/" + ElementsToFind);
        else
            UpdateMinigameObjective(foundObjects.ToString() + "/" + ElementsToGather.Length);

       DialogueLua.SetVariable(GatherCountVariable, foundObjects);


        if (gatheredObject.KibblinDetachTransform != null)
        {
            // Inherited detach point for the spirit; it is cleared when the element has none, so
            // an earlier element's point is not reused.
            TargetDetachTransform = gatheredObject.KibblinDetachTransform;
        }
        else
        {
            TargetDetachTransform = null;
        }



        if (nonUniqueElements)
        {
            // Indexed after the increment: the first gather reads entry 1, so the array needs
            // ElementsToFind + 1 entries and entry 0 is not read here.
            _SpiritFragment.StartConversationAtEntry(gatherElementsEntries[foundObjects]);
        }
        else
        {
            for (int i = 0; i < ElementsToGather.Length; i++)
            {
                if (ElementsToGather[i].GatherObject == gatheredObject)
                {
                    _SpiritFragment.StartConversationAtEntry(ElementsToGather[i].DialogueEntry);
                    if (RestoreElementStates)
                        DialogueLua.SetVariable(gatheredObject.variableName, true);
                }
            }

            // Only this mode saves the game after a gather.
            PlayerGlobalData.Instance.SaveData();
        }






        PlayerCanCancel = false;
    }

    public void UpdateMailBoxVisuals()
    {
        for (int i = 0; i < ElementsToGather.Length; i++)
        {
            if (ElementsToGather[i].GatherObject.hasBeenFound)
            {
                ElementsToGather[i].GatherObject.GatherComplete?.Invoke();
            }
        }
    }
    public void OnElementUsed(GatherElement gatheredObject)
    {
        PlayerCanCancel = false;
        // Expects the element's KibblinDetachTransform to be set, unlike OnElementGathered, which
        // allows none.
        _SpiritFragment.transform.position = gatheredObject.KibblinDetachTransform.position;
        _SpiritFragment.transform.rotation = gatheredObject.KibblinDetachTransform.rotation;

    }

    public override void UpdateMinigameObjective(string textToAppend)
    {
        base.UpdateMinigameObjective(textToAppend);
    }
    public override void AttachSpiritToPlayer()
    {
        base.AttachSpiritToPlayer();
    }
    public override void CancelMinigame()
    {
        base.CancelMinigame();

        // Unlike initElementToGather, this hides found elements too.
        for (int i = 0; i < ElementsToGather.Length; i++)
        {
            ElementsToGather[i].GatherObject.OnGathered -= OnElementGathered;
            ElementsToGather[i].GatherObject.OnUsed -= OnElementUsed;
            ElementsToGather[i].GatherObject.Hide();
        }

    }

    public override void ForceCancel()
    {
        base.ForceCancel();
        CancelMinigame();
    }
    public override void CancelMinigameRequest()
    {
        base.CancelMinigameRequest();

    }
    public override void DetachSpiritFromPlayer()
    {
        base.DetachSpiritFromPlayer();
    }
    public override void OnMinigameExitZone(CollisionEventsListener sourceCol, Collider other)
    {
        base.OnMinigameExitZone(sourceCol, other);
    }

    public override void RestartMinigame()
    {
        base.RestartMinigame();
    }

    public override void RestartMinigameRequest()
    {
        base.RestartMinigameRequest();

    }

    public override void Resume()
    {
        base.Resume();

    }

    public override void StartMinigame()
    {
        base.StartMinigame();
        initElementToGather();
    }

    public override void WinMinigame()
    {
        for (int i = 0; i < ElementsToGather.Length; i++)
        {
            // Marking every element found makes a later initElementToGather show none of them and
            // start at the full count.
            ElementsToGather[i].GatherObject.hasBeenFound = true;
            ElementsToGather[i].GatherObject.Hide();
        }
        base.WinMinigame();
    }


    public void StartJumpMailBox()
    {
        PlayerCanCancel = false;
        StartCoroutine(JumpToMailboxSequence());
        
    }

    public IEnumerator JumpToMailboxSequence()
    {
        var anim = _SpiritFragment._kibblinAnimationController.animator;
        UpdateMailBoxVisuals();
        anim.Play("JumpStart");
        yield return new WaitForSeconds(0.1f);

        // CM_TrashCam's Priority is raised for the sequence and set back to 0 at its end.
        _currentGatherElement.CM_TrashCam.Priority = 9999;
        this.transform.rotation = _currentGatherElement.posTrashinside.rotation;
        // Moves this minigame object, not the spirit, in a 2-second jump of height 0.1; the
        // 1-second wait below starts JumpEnd halfway through it.
        this.transform.DOJump(_currentGatherElement.posTrashinside.position, 0.1f, 1, 2f);
        yield return new WaitForSeconds(1f);
        


        anim.CrossFade("JumpEnd", 0.5f);
        yield return new WaitForSeconds(1f);
        anim.Play("Fall");
        this.transform.DOMove(_currentGatherElement.posTrashExit.position, 1f).SetEase(Ease.InCubic);
        yield return new WaitForSeconds(0.1f);
        anim.CrossFade("Idle", 1f);
        yield return new WaitForSeconds(0.8f);
        // Sent about three seconds after the sequence starts, so a Dialogue System sequence
        // waiting for this message can go on.
        Sequencer.Message("MailBoxSeqDone");

        _currentGatherElement.CM_TrashCam.Priority = 0;
    }
}

/// <summary>
/// Pairs an element with the dialogue entry that OnElementGathered starts when nonUniqueElements is
/// off.
/// </summary>
[Serializable]
public class GatherObjectLogic
{
    public GatherElement GatherObject;

    public int DialogueEntry;
}
