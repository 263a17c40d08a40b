/*
 * Shows the current minigame's unique UI when one is set in PlayerGlobalData, then ends the
 * command in the same call.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandShowMinigameUI : SequencerCommand
    {
        public void Awake()
        {
            if (PlayerGlobalData.Instance.currentMinigame != null)
            {
                PlayerGlobalData.Instance.currentMinigame.ShowUniqueMinigameUI();
            }
            Stop();
        }

        public void OnDestroy()
        {
      
        }
    }
}
