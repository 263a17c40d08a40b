/*
 * Stops the scene fog animation held by PlayerGlobalData, then ends the command in the same frame.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandLumionFogEnd : SequencerCommand
    {
        private Transform target;

        public void Awake()
        {
            PlayerGlobalData.Instance.sceneFogAnim.StopFog();
            Stop();
        }

        public void OnDestroy()
        {
      
        }
    }
}
