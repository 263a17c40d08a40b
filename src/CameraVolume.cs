/*
 * Shows or hides a target camera object on request, and hides it when Start runs.
 */
using UnityEngine;

public class CameraVolume : MonoBehaviour
{
    [SerializeField] public GameObject targetCAM;

    public void Start()
    {
        DeactivateCam(); 
    }

    public void ActivateCam()
    {
        targetCAM.SetActive(true);
    }

    public void DeactivateCam()
    {
        targetCAM.SetActive(false);
    }
}
