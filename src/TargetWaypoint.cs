using System;

/// <summary>
/// One link a switch rewires: the waypoint's link in direction leads to ON_waypoint while the switch
/// is on and to OFF_waypoint (possibly null) while it is off.
/// </summary>
[Serializable]
public class TargetWaypoint
{
    public PushableWaypoint waypoint;
    public waypointDirection direction;
    public PushableWaypoint ON_waypoint;
    public PushableWaypoint OFF_waypoint;
}
