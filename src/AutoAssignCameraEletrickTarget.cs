/*
 * Aims a Cinemachine virtual camera at the player's VIZ_Electrik transform, as a follow target, a
 * look-at target or both. It does this in Start and again on every enable, so a camera that is
 * re-enabled gets re-targeted.
 */
using Cinemachine;
using UnityEngine;

public class AutoAssignCameraEletrickTarget : MonoBehaviour
{
    MousePlayerController player;

    public bool Follow = true, LookAt = true;
    public CinemachineVirtualCamera CM_camera;

    void OnValidate()
    {
        if (CM_camera == null)
        {
            CM_camera = GetComponent<CinemachineVirtualCamera>();
        }
    }

    void Start()
    {
        if (Follow == false && LookAt == false)
        {
            // Warns only; the camera is then left with its existing targets.
            Debug.LogWarning("cinemachine target not assigned");
        }



        if (Follow)
        {
            CM_camera.Follow = PlayerGlobalData.Instance.PLAYER.VIZ_Electrik.transform;
        }
        if (LookAt)
        {
            CM_camera.LookAt = PlayerGlobalData.Instance.PLAYER.VIZ_Electrik.transform;
        }


    }

    void OnEnable()
    {
        // OnValidate runs only in the editor, so the camera reference is looked up here too before
        // it is used.
        if (CM_camera == null)
        {
            CM_camera = GetComponent<CinemachineVirtualCamera>();
        }

        if (Follow)
        {
            CM_camera.Follow = PlayerGlobalData.Instance.PLAYER.VIZ_Electrik.transform;
        }
        if (LookAt)
        {
            CM_camera.LookAt = PlayerGlobalData.Instance.PLAYER.VIZ_Electrik.transform;
        }
    }

}
