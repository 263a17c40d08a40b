/*
 * Passes parameter 0 as the loop flag to the player's CallSoundLoop, then ends at once without
 * waiting for the sound.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandTelepathySFX : SequencerCommand
    {
        private MousePlayerController Player;


        public void Awake()
        {
            bool loop = GetParameterAsBool(0);

            Player = PlayerGlobalData.Instance.PLAYER;
            Player.CallSoundLoop(loop);
            Stop();
        }

        public void OnDestroy()
        {
      
        }
    }
}
