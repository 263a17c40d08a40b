/*
 * Collectible scene object whose use plays a short camera shot and moves the player to a marked
 * pose. It then reports itself gathered through OnGathered and hides. It starts hidden until Show
 * is called. With doGatherCompleteOnRestore it reads a Dialogue System variable at Start and
 * raises GatherComplete if the item was already found. isInCamDelay stops repeated uses from
 * starting a second camera sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine.Events;
using Cinemachine;
public class GatherElement : MonoBehaviour

{
    [VariablePopup(false)]public string variableName;
    public bool hasBeenFound;
    /// <summary>
    /// Plain UnityAction fields invoked without null checks, so a listener must be assigned before
    /// the element is used.
    /// </summary>
    public UnityAction<GatherElement> OnGathered;
    public UnityAction<GatherElement> OnUsed;
    public Transform KibblinDetachTransform;
    public Transform PlayerTargetTransform;
    public float CameraDuration = 2f;
    public GameObject CameraObject;
    [SerializeField]private Transform VFX;
    public bool skipDelay;
    public Transform[] TrashGroundPos;
    public Transform trashSpawner;
    public Transform posTrashTop;
    public Transform posTrashinside;
    public Transform posTrashExit;
    public CinemachineVirtualCamera CM_TrashCam;
    public CinemachineVirtualCamera CM_TrashCamExit;
    public CinemachineImpulseSource impulseSource;
    public UnityEngine.Events.UnityEvent GatherComplete;
    public bool doGatherCompleteOnRestore;
    private bool isInCamDelay;

    public void Start()
    {
        Hide();
        if(doGatherCompleteOnRestore)
        {
            RestoreState();
        }
    }

    public void RestoreState()
    {
        // Returns early even when called directly, so GatherComplete is never raised for elements
        // without the restore flag.
        if(!doGatherCompleteOnRestore){return;}

        hasBeenFound = DialogueLua.GetVariable(variableName).AsBool;
        if(hasBeenFound)
        {
            GatherComplete?.Invoke();
             Debug.Log($" gatherelement RestoreState()");
        }
    }

    public void Show()
    {
        this.gameObject.SetActive(true);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
        if(CameraObject!=null)
        {
          CameraObject.gameObject.SetActive(false);   
        }
        
    }

    public void OnUse()
    {
        if (hasBeenFound) { return; }
        // Use is ignored entirely when there is no CameraObject, even with skipDelay set.
        if (CameraObject != null && !isInCamDelay)
        {
            OnUsed.Invoke(this);
            StartCoroutine(CameraDelay());
        }
    }

    public IEnumerator CameraDelay()
    {
        if (skipDelay)
        {
            hasBeenFound = true;
            OnGathered.Invoke(this);
            Hide();
        }
        else
        {
            isInCamDelay = true;
            if (VFX != null)
            {
                VFX.gameObject.SetActive(false);
            }


            CameraObject.SetActive(true);
            MousePlayerController player = PlayerGlobalData.Instance.PLAYER;
            player.BLOCKCONTROLS("Gather object used");
            yield return new WaitForEndOfFrame();
            player.transform.position = PlayerTargetTransform.position;
            player.transform.rotation = PlayerTargetTransform.rotation;

            // hasBeenFound is set only after the camera time; isInCamDelay blocks OnUse in the
            // meantime.
            yield return new WaitForSeconds(CameraDuration);
            CameraObject.SetActive(false);
            hasBeenFound = true;
            OnGathered.Invoke(this);
            Hide();
            isInCamDelay = false;
        }

    }
}
