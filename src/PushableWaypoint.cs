/*
 * Holds one node of a movement graph for a pushable object: up to four neighbour links, one per
 * direction, which ReplaceWaypoint can swap at run time. The occupied and left callbacks mirror
 * the node's state into a Dialogue System Lua variable and into Unity events, each behind its own
 * flag. In the editor the links are drawn as coloured lines, and a button snaps the parent
 * pushable onto this node.
 */
using UnityEngine;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using PixelCrushers.DialogueSystem;


public class PushableWaypoint : MonoBehaviour
{
  /// <summary>
  /// Small upward lift added to both ends of every gizmo, so lines and spheres sit just above the
  /// node positions.
  /// </summary>
  Vector3 _offset=new Vector3(0,0.05f,0);

  /// <summary>
  /// When set, the gizmo shows only a white sphere and draws no links; nothing else in this class
  /// reads this flag.
  /// </summary>
  public bool DeadEnd;

  /// <summary>
  /// Neighbour in each direction; null means no link that way, and the gizmo skips null links.
  /// </summary>
  public PushableWaypoint leftTarget;
  public PushableWaypoint rightTarget;
  public PushableWaypoint topTarget;
  public PushableWaypoint bottomTarget;

  public bool updateDialogueLuaVariable;
  public bool triggerEvent;

  [ShowIf("updateDialogueLuaVariable", true)]
  [VariablePopup(false)]
  public string LinkedVariable;

  [ShowIf("triggerEvent", true)]
  public UnityEvent OnOccupied;

  [ShowIf("triggerEvent", true)]
  public UnityEvent OnFreed;

  public void OnWaypointOccupied()
  {
    if (updateDialogueLuaVariable)
    {
      // This writes true and OnWaypointLeft writes false, so the variable tracks occupancy only if
      // the two calls are paired.
      DialogueLua.SetVariable(LinkedVariable, true);
    }
    if (triggerEvent)
    {
      OnOccupied?.Invoke();
    }
  }

  public void OnWaypointLeft()
  {
    if (updateDialogueLuaVariable)
    {
      DialogueLua.SetVariable(LinkedVariable, false);
    }
    if (triggerEvent)
    {
      OnFreed?.Invoke();
    }
  }

  /// <summary>
  /// A direction outside the four cases leaves every link unchanged; passing null for newWaypoint
  /// clears that link.
  /// </summary>
  public void ReplaceWaypoint(waypointDirection dir, PushableWaypoint newWaypoint)
  {
    switch (dir)
    {
      default:
        return;

      case waypointDirection.top:
        topTarget = newWaypoint;
        break;
      case waypointDirection.bottom:
        bottomTarget = newWaypoint;
        break;
      case waypointDirection.left:
        leftTarget = newWaypoint;
        break;
      case waypointDirection.right:
        rightTarget = newWaypoint;
        break;
    }
  }



  [Button("Set Starting waypoint")]
  public void SetAsStartingWaypoint()
  {
    // Searches this object and its ancestors; if no InteractablePushable is found, nothing
    // changes.
    InteractablePushable test = GetComponentInParent<InteractablePushable>();
    if (test != null)
    {
      test._currentWaypoint = this;
      // Copies both position and rotation, so the editor view already shows the pushable at its
      // starting node.
      test.Visual.transform.position = this.transform.position;
      test.Visual.transform.rotation = this.transform.rotation;
    }
  }

  public void OnDrawGizmosSelected()
  {
    if (DeadEnd)
    {
      Gizmos.color = Color.white;
      Gizmos.DrawWireSphere(this.transform.position + _offset, 0.05f);
      return;
    }


    // Colour key: left is yellow, right red, top blue, bottom green.
    Gizmos.color = Color.yellow;
    if (leftTarget != null)
    {
      Gizmos.DrawLine(this.transform.position + _offset, leftTarget.transform.position + _offset);
    }

    Gizmos.color = Color.red;
    if (rightTarget != null)
    {
      Gizmos.DrawLine(this.transform.position + _offset, rightTarget.transform.position + _offset);
    }

    Gizmos.color = Color.blue;
    if (topTarget != null)
    {
      Gizmos.DrawLine(this.transform.position + _offset, topTarget.transform.position + _offset);
    }

    Gizmos.color = Color.green;
    if (bottomTarget != null)
    {
      Gizmos.DrawLine(this.transform.position + _offset, bottomTarget.transform.position + _offset );
    }
  }
}
