/*
 * Calls ClearSelector on the player held by PlayerGlobalData, then ends the command at once.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandPlayerClearSelector : SequencerCommand
    {
        public void Awake()
        {
            PlayerGlobalData.Instance.PLAYER.ClearSelector();
            Stop();
        }

        public void OnDestroy()
        {
      
        }
    }
}
