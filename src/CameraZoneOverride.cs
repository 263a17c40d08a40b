/*
 * Switches the view when the player enters a trigger volume. If an override camera object is
 * assigned, the zone turns that camera on and shows the UI camera block. Otherwise it asks the
 * player controller for the camera mode chosen by type. Enter and stay both activate, and leaving
 * a zone with an override camera starts a coroutine that turns the camera off after one second.
 * ActivateCam cancels that coroutine if the player comes back first. All three trigger handlers
 * return early while the game is going back to the title.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;

public class CameraZoneOverride : MonoBehaviour
{
    /// <summary>
    /// Members have explicit values, so reordering them does not change which mode a zone saved as
    /// an integer selects.
    /// </summary>
    public enum camType
    {
        defaultCam = 0,
        crouchCam = 5,
        tunnelCam = 10, 
        treillisCam = 15,
        sewerCam = 20
    }

    public camType type;
    private MousePlayerController _player;
    public GameObject OverrideCam;

    /// <summary>
    /// True from the start of DeactivateCam until ActivateCam runs, so OnTriggerExit starts at most
    /// one pending deactivation at a time.
    /// </summary>
    private bool isDeactivating;
    private Coroutine deactivateRoutine;

    /// <summary>
    /// Waits five frames so the global player reference exists before it is read. Trigger events
    /// that fire earlier are ignored for zones without an override camera.
    /// </summary>
    public IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        
        _player = PlayerGlobalData.Instance.PLAYER;
        
        isDeactivating = false;
    }

    public void ActivateCam()
    {
        // Re-entering within the one-second delay stops the pending coroutine, so the camera stays
        // on without being switched off and on again.
        if (isDeactivating && deactivateRoutine != null)
        {
            StopCoroutine(deactivateRoutine);
        }

        isDeactivating = false;

        // An already active camera returns here, so ShowCamBlock is not called again for the same
        // activation.
        if (OverrideCam.activeInHierarchy)
            return;

        OverrideCam.SetActive(true);

        PlayerGlobalData.Instance.UIMANAGER.gameView.ShowCamBlock();
    }

    public IEnumerator DeactivateCam()
    {
        isDeactivating = true;

        if (OverrideCam.activeInHierarchy == false || isDeactivating == false)
            yield break;

        // This one-second wait is the window in which ActivateCam can still cancel the switch-off.
        yield return new WaitForSeconds(1);

        OverrideCam.SetActive(false);

        PlayerGlobalData.Instance.UIMANAGER.gameView.HideCamBlock();
    }

    public void StartConversation()
    {
        // Deactivating the parent also deactivates this object, so no trigger events reach this
        // zone until EndConversation turns the parent back on.
        transform.parent.gameObject.SetActive(false);
    }

    public void EndConversation()
    {
        transform.parent.gameObject.SetActive(true);
    }

    public void OnTriggerEnter(Collider other)
    {
        if (PlayerGlobalData.Instance.goingBackToTitle)
        {
            return;
        }
        
        if (!other.CompareTag("Player"))
            return;

        if (OverrideCam != null)
        {
            ActivateCam();
            return;
        }

        if (_player == null)
            return;

        // OnTriggerStay repeats this mapping on every physics step the player is inside, so if
        // another zone's exit sets the normal camera, this zone's mode comes back.
        switch (type)
        {
            case camType.defaultCam:
                _player.NormalCamera();
                break;

            case camType.crouchCam:
                _player.CrouchCamera();
                break;

            case camType.tunnelCam:
                _player.TunnelCamera();
                break;
            
            case camType.treillisCam:
                _player.VineClimbCamera();
                break;
            
            case camType.sewerCam:
                _player.SewerCamera();
                break;
        }
    }


    public void OnTriggerExit(Collider other)
    {
        if (PlayerGlobalData.Instance.goingBackToTitle)
        {
            return;
        }
        
        if (OverrideCam != null)
        {
            if(!isDeactivating)
                deactivateRoutine = StartCoroutine(DeactivateCam());
            
            return;
        }

        if (_player != null)
            _player.NormalCamera();
    }


    public void OnTriggerStay(Collider other)
    {
        if (PlayerGlobalData.Instance.goingBackToTitle)
        {
            return;
        }
        
        if (!other.CompareTag("Player"))
            return;
        
        if (OverrideCam != null)
        {
            // This check keeps stay events from calling ActivateCam repeatedly while the camera is
            // already on.
            if (OverrideCam.activeInHierarchy)
                return;
            
            ActivateCam();
            
            return;
        }

        if (_player == null)
            return;

        switch (type)
        {
            case camType.defaultCam:
                _player.NormalCamera();
                break;

            case camType.crouchCam:
                _player.CrouchCamera();
                break;

            case camType.tunnelCam:
                _player.TunnelCamera();
                break;
            
            case camType.treillisCam:
                _player.VineClimbCamera();
                break;
            
            case camType.sewerCam:
                _player.SewerCamera();
                break;
        }
    }
}
