/*
 * Each frame, lets the UI manager show the cursor only when the active device is the keyboard and
 * UsingKeyboard is false. Disabling the component switches the cursor off.
 */
using UnityEngine;

public class AllowCursor : MonoBehaviour
{
    [Header("Idle hide")]
    public float hideAfterSeconds = 3f;
    public float thresholdInPixels = 3f;
    private UI_Manager manager;
    private Vector3 _lastMousePos;
    public bool canMove;

    void Start()
    {
        manager = PlayerGlobalData.Instance.UIMANAGER;
        _lastMousePos = Input.mousePosition;
    }

  

    void Update()
    {
        // Start may run before the UI manager exists, so the lookup is retried each frame and no
        // cursor state is written until it is found.
        if (manager == null)
        {
            manager = PlayerGlobalData.Instance.UIMANAGER;
            return;
        }

        manager.allowCursor = !PlayerGlobalData.Instance.UsingKeyboard && PlayerGlobalData.Instance.ActiveDevice == ControlsType.keyboard;
    }

    private void OnDisable()
    {
        manager.allowCursor = false;
    }
}
