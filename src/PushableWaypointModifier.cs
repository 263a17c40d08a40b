/*
 * Rewires waypoint links to follow a linked switch: Start subscribes to its change callback and
 * applies the current state once, so the links are right before any toggle.
 */
using UnityEngine;

public class PushableWaypointModifier : MonoBehaviour
{
  public EletrickProjectileSwitch linkedSwitch;
  public TargetWaypoint[] waypoints;

  public void Start()
  {
    linkedSwitch.OnSwitched += SwitchWaypoint;
    SwitchWaypoint(linkedSwitch.isON);
  }

  public void SwitchWaypoint(bool b)
  {
    for (int i = 0; i < waypoints.Length; i++)
    {
      TargetWaypoint t =waypoints[i];
      // True selects each entry's ON waypoint and false its OFF waypoint.
      PushableWaypoint newWp = b ? t.ON_waypoint : t.OFF_waypoint;
      t.waypoint.ReplaceWaypoint(t.direction, newWp);
    }
  }
}
