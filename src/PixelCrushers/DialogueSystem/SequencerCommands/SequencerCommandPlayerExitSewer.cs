/*
 * Asks the player from PlayerGlobalData to exit the sewer, logging an error instead when no player
 * is set; the command ends either way.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandPlayerExitSewer : SequencerCommand
    {
        private MousePlayerController Player;


        public void Awake()
        {
            Player = PlayerGlobalData.Instance.PLAYER;
        if (Player != null)
        {
            Player.ExitSewer();

        }
        else
        {
            Debug.LogError("Player not found");
        }
        Stop();
        }
    }
    
    
}
