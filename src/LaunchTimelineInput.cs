/*
 * Debug keys for a timeline and the frame rate: O restarts the director from zero, F moves it 5
 * seconds ahead, F1 to F4 set the target frame rate to 10, 30, 60 or 120, and F5 sets it to -1.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Playables;

public class LaunchTimelineInput : MonoBehaviour
{
    public PlayableDirector dir;
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.O))
        {
            dir.time = 0;
            dir.Play();
        }

        if (Input.GetKeyDown(KeyCode.F))
        {
            dir.time = dir.time +5;
        }

        if (Input.GetKeyDown(KeyCode.F1))
        {
            Application.targetFrameRate = 10;
        }

        if (Input.GetKeyDown(KeyCode.F2))
        {
            Application.targetFrameRate = 30;

        }

        if (Input.GetKeyDown(KeyCode.F3))
        {
            Application.targetFrameRate = 60;

        }

        if (Input.GetKeyDown(KeyCode.F4))
        {
            Application.targetFrameRate = 120;

        }

        if (Input.GetKeyDown(KeyCode.F5))
        {
            // A value of -1 lets the platform use its default rate.
            Application.targetFrameRate = -1;

        }



    }
}
