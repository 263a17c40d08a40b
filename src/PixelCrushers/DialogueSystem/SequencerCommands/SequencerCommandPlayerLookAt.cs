/*
 * Turns the player toward a subject from parameter 0, defaulting to the speaker; a missing subject
 * is skipped and the command still ends.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandPlayerLookAt : SequencerCommand
    {
        private UnityEngine.Transform target;

        public void Awake()
        {
            target = GetSubject(0, speaker);

            if (target != null)
            {
                PlayerGlobalData.Instance.PLAYER.LookAt(target);
            }

            Stop();
        }

        public void OnDestroy() { }
    }
}
