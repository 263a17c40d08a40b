/*
 * Plays one controller rumble at a time on InControl's active device. Every request, preset or
 * custom, is ignored while doVibration is off. Otherwise it stops this component's running
 * coroutines before starting Vibrate, so a new rumble cuts off the old one.
 */
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;
using InControl;

public class VibrationManager : MonoBehaviour
{
    public bool doVibration = true;
    public VibrationData smallVibration;
    public VibrationData mediumVibration;
    public VibrationData strongVibration;

    private bool isVibrating;

    [ButtonAttribute("small")]
    public void DoSmallVibration()
    {
        DoVibration(smallVibration);
    }

    [ButtonAttribute("Med")]
    public void DoMediumVibration()
    {
        DoVibration(mediumVibration);
    }

    [ButtonAttribute("hard")]
    public void DoHardVibration()
    {
        DoVibration(strongVibration);
    }

    public void DoCustomVibration(float intensity, float duration, bool fadeout = true) //exposed for use with GUI
    {
        if (!doVibration) return;

        if (isVibrating)
        {
            StopAllCoroutines();
        }

        // Intensity goes to the motors as given, 0 to 1.
        StartCoroutine(Vibrate(intensity, duration, fadeout));
    }

    public void DoVibration(VibrationData v)
    {
        if (!doVibration) return;

        if (isVibrating)
        {
            StopAllCoroutines();
        }

        StartCoroutine(Vibrate(v.intensity, v.duration));
    }


    IEnumerator Vibrate(float intensity, float duration, bool fadeout = true)
    {
        isVibrating = true;
        InputManager.ActiveDevice.StopVibration();

        float _intensity = intensity;

        // Duration is counted in Time.deltaTime seconds. With fadeout, the running value is scaled
        // each frame by the share of time left, so the fade compounds: a value of 0.5 seen at t =
        // 0.5 of a 1-second rumble becomes 0.25 for the next frame.
        for (float t = 0; t < duration; t += Time.deltaTime)
        {
            InputManager.ActiveDevice.Vibrate(_intensity, _intensity);
            if (fadeout) _intensity = Mathf.Clamp((_intensity) * (1f - (t/duration)), 0, 1);
            yield return null;
        }

        InputManager.ActiveDevice.StopVibration();
        isVibrating = false;
    }


    /// <summary>
    /// Stopping on quit and on destroy keeps the motors from running on after this component is
    /// gone.
    /// </summary>
    void OnApplicationQuit()
    {
        InputManager.ActiveDevice.StopVibration();
    }

    void OnDestroy()
    {
        InputManager.ActiveDevice.StopVibration();
    }
}
