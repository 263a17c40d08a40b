/*
 * A minigame in which the player finds a set of gather elements, and using one of them starts a
 * trash-cleaning sequence around it. StartMinigame subscribes to every element not yet found;
 * OnElementGathered counts finds and plays one dialogue entry per count, while OnElementUsed moves
 * the spirit fragment to the element and records it as the current element. SpawnTrash copies that
 * element into _seq_gatherElement, raises its camera, arms the exit colliders and throws one trash
 * object to each ground position. Each shocked trash calls OnTrashCleaned, which on the last one
 * saves the element's Lua variable and clears the current element. ExitTrash disarms the colliders
 * and jumps out, and both spawn and exit coroutines end by sending the "KigleanSeq" sequencer
 * message.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

public class Minigame_GatherTrashBins : Minigame
{

     public GatherElement[] ElementsToGather;
     public int ElementsToFind = 5;
     /// <summary>
     /// Counts elements found in earlier runs plus those gathered in this one, and also serves as
     /// the index into gatherElementsEntries.
     /// </summary>
     public int foundObjects = 0;
     [VariablePopup(false)] public string GatherCountVariable;
     /// <summary>
     /// Entry ids passed to StartConversationAtEntry: the first after the last trash is cleaned,
     /// the second when the player enters an exit collider.
     /// </summary>
     public int TrashCleanedDialogueEntry = 0, TrashExitWarningDialogueEntry = 35;
     /// <summary>
     /// Read at foundObjects - 1 in OnElementGathered, so the third find plays
     /// gatherElementsEntries[2]; it needs an entry for every count that can be reached.
     /// </summary>
     public int[] gatherElementsEntries;

     public GameObject[] trashPrefabs;
     public int NumOfTrashToClean;
     int _cleanedTrash = 0;
     GatherElement currentGatherElement;
     /// <summary>
     /// Set in SpawnTrash and kept after OnTrashCleaned clears currentGatherElement, so the exit
     /// sequence still has the element's cameras and positions.
     /// </summary>
     GatherElement _seq_gatherElement;
     public CollisionEventsListener[] TrashExitColliders;
     /// <summary>
     /// The exit collider that fired last; its forward axis turns and nudges the player in
     /// TrashExitWarning.
     /// </summary>
     Transform exitCol;

     private void initElementToGather()
     {
          foundObjects = 0;
        // Elements already found are not shown again and only add to the count, so with 2 of 5
        // found before the start the objective reads "2/5".
        for (int i = 0; i < ElementsToGather.Length; i++)
        {
            if (!ElementsToGather[i].hasBeenFound)
            {
                 // A restart starts again without a cancel, so earlier handlers are removed first.
                 ElementsToGather[i].OnGathered -= OnElementGathered;
                    ElementsToGather[i].OnUsed -= OnElementUsed;
                 ElementsToGather[i].OnGathered += OnElementGathered;
                    ElementsToGather[i].OnUsed += OnElementUsed;
                    ElementsToGather[i].Show();
            }
            else
            {
                 foundObjects++;
            }
        }

        UpdateMinigameObjective(foundObjects + "/" + ElementsToFind);
    }

     public virtual void TrashExitWarning(CollisionEventsListener sourceCol, Collider other)
    {
         exitCol = sourceCol.transform;
        // Priority 999 lets the trash camera take over; the minigame object then jumps to the top
        // of the trash while the warning dialogue plays.
        _seq_gatherElement.CM_TrashCam.m_LookAt = _SpiritFragment._kibblinAnimationController.transform;
        _seq_gatherElement.CM_TrashCam.Priority = 999;

        _SpiritFragment.StartConversationAtEntry(TrashExitWarningDialogueEntry);
        transform.rotation = _seq_gatherElement.posTrashTop.rotation;
        transform.DOJump(_seq_gatherElement.posTrashTop.position, 0.1f, 1, 0.5f);
        // The player faces along the collider's forward axis and is moved 0.2 units that way.
        _player.transform.rotation = Quaternion.LookRotation(exitCol.forward);
        _player.transform.position += exitCol.forward * 0.2f;
    }

     public void TrashExitWarningEnd()
        {
            
        // Undoes the warning: priority 0 hands the camera back, and the object turns and jumps
        // back to the inside position.
        _seq_gatherElement.CM_TrashCam.Priority = 0;
        transform.DOLookAt(_seq_gatherElement.posTrashinside.position, 0.5f, AxisConstraint.Y);
        transform.DOJump(_seq_gatherElement.posTrashinside.position, 0.25f, 1, 0.5f);
        }

     public void SpawnTrash()
     {
          // One trash object per ground position, and the counter is reset so each element starts
          // again at zero.
          NumOfTrashToClean = currentGatherElement.TrashGroundPos.Length;
          _cleanedTrash = 0;
          _seq_gatherElement = currentGatherElement;


          _seq_gatherElement.CM_TrashCam.m_LookAt = _SpiritFragment._kibblinAnimationController.transform;
          _seq_gatherElement.CM_TrashCam.Priority = 999;

          for (int i = 0; i < TrashExitColliders.Length; i++)
          {
               TrashExitColliders[i].gameObject.SetActive(true);
               // Subscribed here and removed again in ExitTrash.
               TrashExitColliders[i].onTriggerEnter += TrashExitWarning;
          }

          
          StartCoroutine(SpawnTrashSeq());
     }

     public IEnumerator SpawnTrashSeq()
     {
          // 0.75 s pause, a 2 s jump inside, then 2.5 s so the jump has finished before any trash
          // appears.
          yield return new WaitForSeconds(0.75f);
        transform.DOJump(_seq_gatherElement.posTrashinside.position, 0.75f, 1, 2);
          yield return new WaitForSeconds(2.5f);

        for (int i = 0; i < NumOfTrashToClean; i++)
          {
              // The integer Random.Range excludes its upper bound, so any index into trashPrefabs
              // is valid; each piece starts at the inside position with the spawner's rotation.
              GameObject go = Instantiate(trashPrefabs[Random.Range(0, trashPrefabs.Length)], _seq_gatherElement.posTrashinside.position, _seq_gatherElement.trashSpawner.rotation);
              go.transform.DOJump(_seq_gatherElement.TrashGroundPos[i].position, 0.7f, 1, Random.Range(1f, 1.5f));
              go.transform.DOShakeRotation(1f, 90, 10, 90);
              go.transform.DOScale(1f, 0.25f).SetEase(Ease.InCubic);
            // The trash's onShocked event is the only path by which cleaning progress is counted.
            go.GetComponent<EletrickTarget>().onShocked += OnTrashCleaned;

              // One impulse per thrown piece, so the camera shakes with each throw.
              _seq_gatherElement.impulseSource.GenerateImpulse();

               yield return new WaitForSeconds(Random.Range(0.1f, 0.45f));
          }

          yield return new WaitForSeconds(0.75f);

        transform.rotation = _seq_gatherElement.posTrashTop.rotation;
        transform.DOJump(_seq_gatherElement.posTrashTop.position, 0.1f, 1, 0.5f);

        Sequencer.Message("KigleanSeq");
     }

     public void StartCleanGameplay()
     {
        PlayerCanCancel = false;
          StartCoroutine(StartCleanGameplaySeq());
     }

     public IEnumerator StartCleanGameplaySeq() {
          PlayerCanCancel = false;
        transform.DOLookAt(_seq_gatherElement.posTrashinside.position, 0.5f, AxisConstraint.Y);
          yield return new WaitForSeconds(0.3f);
        transform.DOJump(_seq_gatherElement.posTrashinside.position, 0.25f, 1, 0.5f);
          yield return new WaitForSeconds(1f);
        // The camera drops back only after the turn (0.3 s) and the jump inside (1 s).
        _seq_gatherElement.CM_TrashCam.Priority = 0;
     }


     public void ExitTrash()
     {
          PlayerCanCancel = false;


          _seq_gatherElement.CM_TrashCamExit.m_LookAt = _SpiritFragment._kibblinAnimationController.transform;
        _seq_gatherElement.CM_TrashCamExit.Priority = 999;

          for (int i = 0; i < TrashExitColliders.Length; i++)
          {
               TrashExitColliders[i].gameObject.SetActive(false);
               TrashExitColliders[i].onTriggerEnter -= TrashExitWarning;
          }

          
          StartCoroutine(ExitTrashSeq());
     }

     public IEnumerator ExitTrashSeq() {


          yield return new WaitForSeconds(1.5f);
        transform.rotation = _seq_gatherElement.posTrashExit.rotation;
        // Waits 1.5 s under the exit camera, jumps out over 1.5 s, then waits the same time before
        // releasing the camera.
        transform.DOJump(_seq_gatherElement.posTrashExit.position, 0.8f, 1, 1.5f);
          yield return new WaitForSeconds(1.5f);
        _seq_gatherElement.CM_TrashCamExit.Priority = 0;
        Sequencer.Message("KigleanSeq");
     }

     public void OnTrashCleaned(EletrickTarget t)
     {
          _cleanedTrash++;
          // Unsubscribing keeps one piece from counting twice if it is shocked again.
          t.onShocked -= OnTrashCleaned;
          // Completing the spawn tweens first lets the new jump start from the piece's final pose;
          // the destroy delay matches the 2 s jump.
          t.transform.DOComplete();
          t.transform.parent = null;
          t.transform.DOJump(currentGatherElement.posTrashinside.position, Random.Range(0.4f, 0.6f), 1, 2);
          t.transform.DOShakeRotation(1f, 90, 10, 90);
          Destroy(t.gameObject, 2f);

          // With 4 ground positions, the fourth shock brings _cleanedTrash to 4 and finishes the
          // element.
          if(_cleanedTrash >= NumOfTrashToClean)
          {
               UpdateMinigameObjective(foundObjects + "/" + ElementsToFind);
               _SpiritFragment.StartConversationAtEntry(TrashCleanedDialogueEntry);

               // The variable is saved only when the current element belongs to this minigame's
               // ElementsToGather.
               for(int i = 0; i < ElementsToGather.Length; i++)
               {
                    if(currentGatherElement == ElementsToGather[i])
                    {
                         DialogueLua.SetVariable(currentGatherElement.variableName, true);
                         Debug.Log($"Saved {currentGatherElement.variableName}");
                         break;
                    }
               }
               
               PlayerGlobalData.Instance.SaveData();
               // Cleared so that OnElementUsed must set an element again before the next
               // SpawnTrash.
               currentGatherElement = null;
          }
     }

     //Called by the GatherElement Script
     public void OnElementGathered(GatherElement gatheredObject)
     {
          foundObjects++;
        DialogueLua.SetVariable(GatherCountVariable, foundObjects);

          // Set to null when the element has no detach transform, so an earlier element's
          // transform is not carried over.
          if (gatheredObject.KibblinDetachTransform != null)
          {
               TargetDetachTransform = gatheredObject.KibblinDetachTransform;
          }
          else
          {
               TargetDetachTransform = null;
          }

          _SpiritFragment.StartConversationAtEntry(gatherElementsEntries[foundObjects - 1]);
     }

     public void OnElementUsed(GatherElement gatheredObject)
     {
          PlayerCanCancel = false;
          // Needs KibblinDetachTransform on the used element, unlike OnElementGathered, which
          // checks it for null.
          _SpiritFragment.transform.position = gatheredObject.KibblinDetachTransform.position;
          _SpiritFragment.transform.rotation = gatheredObject.KibblinDetachTransform.rotation;

          currentGatherElement = gatheredObject;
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

           // Unsubscribes and hides every element, found or not.
           for (int i = 0; i < ElementsToGather.Length; i++)
          {
                   ElementsToGather[i].OnGathered -= OnElementGathered;
                    ElementsToGather[i].OnUsed -= OnElementUsed;
                    ElementsToGather[i].Hide();
          }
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
           // Marking every element found means a later StartMinigame shows none of them and counts
           // them all.
           for (int i = 0; i < ElementsToGather.Length; i++)
          {
               ElementsToGather[i].hasBeenFound = true;
               ElementsToGather[i].Hide();
          }
          base.WinMinigame();
      }
}
