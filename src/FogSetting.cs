using System;
using UnityEngine;

/// <summary>
/// A fog colour with its start and end distances. A struct, so SceneFogAnim can capture the scene
/// fog into a field that was never assigned.
/// </summary>
[Serializable]
public struct FogSetting
{
    public Color _color;
    public float _start;
    public float _end;
}
