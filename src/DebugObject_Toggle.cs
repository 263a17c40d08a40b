using UnityEngine;

/// <summary>
/// Debug object whose content (its children) is hidden at Start and toggled with F1; the object
/// itself stays active so its F1 check keeps running.
/// </summary>
public class DebugObject_Toggle : MonoBehaviour
{
    bool isActive = false;
    void Start()
    {


        foreach (Transform child in transform) child.gameObject.SetActive(false);
        isActive = false; 

    }

    void Update()
    {

        if(Input.GetKeyDown(KeyCode.F1))
        {
            isActive = !isActive;
            foreach (Transform child in transform) child.gameObject.SetActive(isActive);
        }
    }
}
