/*
 * Runs a short hat-changing cutscene when the player stands in a trigger zone and pushes against
 * the zone's forward direction. Update accumulates push time and calls EnterRoom. EnterRoom blocks
 * menus, switches the game state to cutscene and starts ChangeHatSequence. That coroutine snaps
 * the player through entry and exit poses, advances to the next hat through HatsManager, and ends
 * in ExitRoom, which restores controls, camera, shadow and game state. isInHatSequence stops
 * Update from starting a second sequence while one is running.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class HatRoomController : MonoBehaviour
{
    public bool isInRange, isInHatSequence;
    public GameObject HatCam;

    MousePlayerController player;
    public Transform inPos, outPos;

    int anim_enter, anim_exit;
    [MasterAudio.SoundGroup]
    public string soundChangeHat;

    public Quaternion spline2Quat, spline3Quat, neckQuat;

    public float pushTime;

    public IEnumerator Start()
    {
        // Waits one second before reading the global player reference. Until then, player stays
        // null and Update does nothing.
        yield return new WaitForSeconds(1);
        
        player = PlayerGlobalData.Instance.PLAYER;

        anim_enter = Animator.StringToHash("HatEnter");
        anim_exit = Animator.StringToHash("HatExit");
    }

    public void EnterRoom()
    {
        PlayerGlobalData.Instance.UIMANAGER.blockAllMenus = true;
        PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.cutscene;

        isInHatSequence = true;

        StartCoroutine(ChangeHatSequence());
    }


    public IEnumerator ChangeHatSequence()
    {
        HatCam.SetActive(true);
        player.BlobShadow.SetActive(false);

        // The string is passed to BLOCKCONTROLS; RETURNCONTROLS in ExitRoom releases the block.
        player.BLOCKCONTROLS("Hat room");

        
        player.ResetVelocity();
        player.transform.position = inPos.position;
        player.modelRoot.rotation = inPos.rotation;

        player.animControllerTEMP.animator.Play(anim_enter);

        // The whole sequence takes about 2.2 seconds of scaled time: 1 s for the enter animation,
        // 0.2 s after the hat changes, then 1 s before exit.
        yield return new WaitForSeconds(1f);

        MasterAudio.PlaySound(soundChangeHat);

        PlayerGlobalData.Instance.HATS.NextHat();

        yield return new WaitForSeconds(.2f);

        player.animControllerTEMP.animator.Play(anim_exit);

        // Finishes any DOTween tweens running on the player transform before the position is
        // overwritten, so a running tween cannot move the player afterward.
        player.transform.DOComplete();

        player.transform.position = outPos.position;
        player.modelRoot.rotation = outPos.rotation;

        player.ForwardHelper.ForceRotation(inPos.rotation);

        player._VelocityTurner.currentYRotation = 275;
        player._VelocityTurner.currentYRotation = 275;


        player._VelocityTurner._velocity = Vector3.zero;

        player.ForwardHelper.currentYRotation = -90;



        yield return new WaitForSeconds(1);
        ExitRoom();
    }

    public void ExitRoom()
    {
        // Resetting pushTime here keeps a player who is still holding the direction from
        // re-entering immediately.
        pushTime = 0;
        isInHatSequence = false;
        player.animControllerTEMP.ResetAllBlends();

        player.RETURNCONTROLS();
        HatCam.SetActive(false);
        player.BlobShadow.SetActive(true);
        
        PlayerGlobalData.Instance.UIMANAGER.blockAllMenus = false;
        PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.Game;
    }


    public void Update()
    {
        

        if (player == null || isInHatSequence)
            return;

        if (isInRange)
        {
            // A dot product below -0.75 means the input points within about 41 degrees of the
            // zone's backward direction.
            if (Vector3.Dot(player._inputDirection, transform.forward) < -0.75f && player._inputDirection.magnitude != 0)
            {
                // Push time adds up across frames and is cleared only when the player leaves the
                // trigger or the sequence ends. Briefly letting go does not restart the 0.1 s
                // count.
                pushTime += Time.deltaTime;
                if (pushTime > 0.1f)
                    EnterRoom();

                
            }
            
        }
    }


    public void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            isInRange = true;
        }
    }

    public void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Sets the flag again on every physics step while the player remains inside, so the
            // range state holds even if the enter event was missed.
            isInRange = true;
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            isInRange = false;
            pushTime = 0;
        }
    }
}
