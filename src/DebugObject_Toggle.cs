using UnityEngine;

/// <summary>
/// Debug object that is hidden at Start and toggled with F1.
/// </summary>
public class DebugObject_Toggle : MonoBehaviour
{
    bool isActive = false;
    void Start()
    {


        this.gameObject.SetActive(false);
        isActive = false; 

    }

    void Update()
    {

        if(Input.GetKeyDown(KeyCode.F1))
        {
            isActive = !isActive;
            this.gameObject.SetActive(isActive);
        }
    }
}
