/*
 * Turns this object each late update to face the main camera.
 */
using UnityEngine;

public class BillboardObject : MonoBehaviour
{
    Transform cam;
    void OnEnable()
    {
        cam = Camera.main.transform;         
    }

    public void LateUpdate()
    {
        transform.LookAt(cam); 
    }
}
