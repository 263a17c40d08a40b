/*
 * Unlocks a sleep achievement when the player's zone collider stays inside this trigger while the
 * player's animation controller reports sleeping. The canTriggerAchievement flag limits this to
 * one unlock per component. isChecking tracks whether the player zone is present.
 */
using Dreamteck.Splines;
using UnityEngine;

public class SleepKboxAchievement : MonoBehaviour
{
    public bool canTriggerAchievement = true;
    public bool isChecking = false;

    public void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("PlayerZoneCollider"))
        {
            isChecking = true;
            if (PlayerGlobalData.Instance.PLAYER.animControllerTEMP.sleeping)
            {
                if (canTriggerAchievement)
                {
                    canTriggerAchievement = false;
                    PlayerGlobalData.Instance.ACHIEVEMENTS.UnlockUniqueAchievement(PlayerGlobalData.Instance.ACHIEVEMENTS.ach_sleepKB);
                }
            }
        }
        else
        {
            // Any other collider staying in the trigger also clears isChecking, even while the
            // player zone is still inside.
            isChecking = false; 
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("PlayerZoneCollider"))
        {
            isChecking = false;
        }
    }


}
