/*
 * Puts the player into sewer mode with SewerCam and activates that camera when a Player-tagged
 * collider enters, unless the player is already in the sewers.
 */
using UnityEngine;
using PixelCrushers;

public class SewerTrigger : MonoBehaviour
{
    public GameObject SewerCam;
    MousePlayerController _player;

    void ForceEnterSewer()
    {
        // Read on each entry rather than cached in Start.
        _player = PlayerGlobalData.Instance.PLAYER;
        if (!_player.isInSewers)
        {
            _player.EnterSewerTrigger(SewerCam);
            SewerCam.SetActive(true);
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            ForceEnterSewer();
        }
    }
}
