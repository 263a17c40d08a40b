/*
 * Resolves the subject from parameter 0, falling back to the speaker, calls DetachFromPlayer on
 * its SpiritFragment component, and ends in the same Awake call.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandKibblinDetach : SequencerCommand
    {
        private Transform target;

        public void Awake()
        {
            target = GetSubject(0, speaker);
            if (target != null)
            {
                target.gameObject.GetComponent<SpiritFragment>().DetachFromPlayer();
            }

            Stop();
        }

        public void OnDestroy()
        {
      
        }
    }
}
