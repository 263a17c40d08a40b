/// <summary>
/// The four links of a PushableWaypoint.
/// </summary>
public enum waypointDirection
{
    top,
    bottom,
    left,
    right
}
