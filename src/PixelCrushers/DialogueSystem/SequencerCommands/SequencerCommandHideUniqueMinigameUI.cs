/*
 * Sequencer command that hides the current minigame's unique UI when PlayerGlobalData holds a
 * minigame, then ends at once; with no minigame it only ends.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandHideUniqueMinigameUI : SequencerCommand
    {
        public void Awake()
        {
            if (PlayerGlobalData.Instance.currentMinigame != null)
            {
                PlayerGlobalData.Instance.currentMinigame.HideUniqueMinigameUI();
            }
            Stop();
        }

        public void OnDestroy()
        {
      
        }
    }
}
