using System;
using UnityEngine;

/// <summary>
/// Objective marker target of one quest entry: loc, which lies in zone. A Null zone means no
/// marker; hideInZone hides the marker while the player is in that zone.
/// </summary>
[Serializable]
public class QuestEntryObjectiveMarkers
{
    public TownZone zone;
    public bool hideInZone;
    public Transform loc;
}
