using System;

/// <summary>
/// A preset gamepad rumble: its intensity and its duration in seconds.
/// </summary>
[Serializable]
public class VibrationData
{
    public float intensity;
    public float duration;
}
