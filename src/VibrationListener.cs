/*
 * Lets Inspector-wired events trigger controller rumble through PlayerGlobalData's
 * VibrationManager. It offers three preset strengths, or DoVibration with this component's own
 * intensity and duration in seconds, which fades out.
 */
using UnityEngine;

public class VibrationListener : MonoBehaviour
{
    /// <summary>
    /// Given as 0 to 1, as the motors take it.
    /// </summary>
    [SerializeField, Range (0,1)] private float intensity = 0.1f;
    [SerializeField] private float duration = 0.75f;

    public void DoSmallVibration()
    {
        PlayerGlobalData.Instance.VIBRATION.DoSmallVibration();
    }

    public void DoMediumVibration()
    {
        PlayerGlobalData.Instance.VIBRATION.DoMediumVibration();
    }

    public void DoHardVibration()
    {
        PlayerGlobalData.Instance.VIBRATION.DoHardVibration();
    }

    public void DoVibration()
    {
        PlayerGlobalData.Instance.VIBRATION.DoCustomVibration(this.intensity,this.duration);
    }
}
