/*
 * Starts the scene fog animation held by PlayerGlobalData, then ends at once without waiting for
 * the fog to finish.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandLumionFogStart : SequencerCommand
    {
        private Transform target;

      

        public void Awake()
        {
            PlayerGlobalData.Instance.sceneFogAnim.StartFog();
            Stop();
        }

        public void OnDestroy()
        {
      
        }
    }
}
