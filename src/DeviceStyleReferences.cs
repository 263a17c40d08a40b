using System;

/// <summary>
/// The TMP sprite sheet used to draw one device family's button prompts, e.g. "Xbox-Filled".
/// </summary>
[Serializable]
public class DeviceStyleReferences
{
    public string filledStyle;
}
