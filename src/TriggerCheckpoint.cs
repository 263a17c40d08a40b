using UnityEngine;

public class TriggerCheckpoint : MonoBehaviour
{
    // ==============================
    // PRIVATE METHODS
    // ==============================
// -------------------------------------------
	// METHOD:			OnTriggerEnter()
	//
	/// <summary>
	/// Called entering a trigger.
	/// </summary>
	/// <param name="other">
	/// A <see cref="Collider"/>
	/// </param>
	// -------------------------------------------
	void OnTriggerEnter(Collider other)
	{
        // Entries before the global player data exists are ignored.
        if (PlayerGlobalData.Instance == null)
        {
            return;
        }
        
        // Only the player's zone collider counts, and only once the story flag reaches
        // minStoryFlag. The checkpoint is stored by its GameObject name, so names need to be
        // unique.
        if (other.CompareTag("PlayerZoneCollider") && PlayerGlobalData.Instance.GetStoryFlag() >= minStoryFlag)
        {
            PlayerGlobalData.Instance.lastCheckpoint = gameObject.name;
        }
	}

    public int minStoryFlag = 3;

}
