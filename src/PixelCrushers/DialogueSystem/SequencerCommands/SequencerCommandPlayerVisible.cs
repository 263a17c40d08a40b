/*
 * Shows or hides the player by activating or deactivating its model root according to parameter 0,
 * then ends; the player object itself stays active.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandPlayerVisible : SequencerCommand
    {
        private Transform target;

        private MousePlayerController Player;


        public void Awake()
        {
            bool visible = GetParameterAsBool(0);

            Player = PlayerGlobalData.Instance.PLAYER;

            
            Player.modelRoot.gameObject.SetActive(visible);
            Stop();
        }

        public void OnDestroy()
        {
      
        }
    }
}
