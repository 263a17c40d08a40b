/*
 * While the player's zone collider is inside this trigger, the player's footstep controller uses
 * overrideType. The override is cleared when the collider leaves or when this object is destroyed.
 */
using UnityEngine;

public class StepSoundOverride : MonoBehaviour
{
    public GroundMaterialType overrideType = GroundMaterialType.gravel;
    public bool isOverriding;
    
    private MouseAnimationEvents _steps;
    /// <summary>
    /// Looks up the player's footstep controller through the global player data on first use and
    /// caches it.
    /// </summary>
    private MouseAnimationEvents stepScript
    {
        get
        {
            if (_steps != null)
                return _steps;
            
            _steps = PlayerGlobalData.Instance.PLAYER.FootStepController;

            return _steps;
        }
    }

    public void SetOverride(bool b)
    {
        if (!b)
        {
            isOverriding = false;
            stepScript.useOverride = b;
        }
        else
        {
            isOverriding = true;
            stepScript.useOverride = b;
            stepScript.overrideType = overrideType;
        }
    }

    private void OnTriggerStay(Collider other)
    {
        // Stay rather than enter is used, so the override is also set when the player is already
        // inside as the zone becomes active.
        if(!isOverriding && other.CompareTag("PlayerZoneCollider"))
            SetOverride(true);
    }
    
    private void OnTriggerExit(Collider other)
    {
        if(isOverriding && other.CompareTag("PlayerZoneCollider"))
            SetOverride(false);
    }

    public void OnDestroy()
    {
        // Clearing the override here keeps footsteps from staying overridden if the zone is
        // destroyed while the player is inside.
        if (stepScript != null)
        {
            stepScript.useOverride = false;
        }
    }
}
