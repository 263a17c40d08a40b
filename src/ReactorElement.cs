/*
 * Shows one of two objects, WIN or LOOSE, according to an on/off state that can be toggled, set
 * directly, or copied once at Start from an optional linked switch.
 */
using UnityEngine;

public class ReactorElement : MonoBehaviour
{
  public bool isON=true;
  public GameObject WIN_Object;
  public GameObject LOOSE_Object;

  public EletrickProjectileSwitch OptionnalLinkedSwitch;


  /// <summary>
  /// Runs in the editor whenever inspector values change, so flipping isON there swaps the active
  /// object at once; both objects therefore need to be assigned.
  /// </summary>
  public void OnValidate()
  {
    if (isON)
    {
      SwitchON();
    }
    if (!isON)
    {
      SwitchOFF();
    }
  }

  public void OnDrawGizmosSelected()
  {
    if (OptionnalLinkedSwitch != null)
    {
      Gizmos.color = Color.yellow;
      Gizmos.DrawLine(this.transform.position, OptionnalLinkedSwitch.transform.position);
    }    
  }
  private void Start()
  {
    if (OptionnalLinkedSwitch != null)
    {
      // Copies the switch state a single time; this class never subscribes to later changes of the
      // switch.
      isON = OptionnalLinkedSwitch.isON;
    }

    if (isON)
    {
      WIN_Object.SetActive(true);
      LOOSE_Object.SetActive(false);
    } else
    {
      WIN_Object.SetActive(false);
      LOOSE_Object.SetActive(true);

    }
  }

  /// <summary>
  /// Flips the current state by calling whichever setter applies, so isON and the active object
  /// stay consistent.
  /// </summary>
  public void Switch()
  {
    if (isON)
    {
      SwitchOFF();
    } else
    {
      SwitchON();
    }
  }

  public void SwitchON()
  {
    WIN_Object.SetActive(true);
    LOOSE_Object.SetActive(false);

    isON = true;

  }

  public void SwitchOFF()
  {
    WIN_Object.SetActive(false);
    LOOSE_Object.SetActive(true);

    isON = false;
  }



}
