/*
 * Stops the scene fog animation held by PlayerGlobalData and ends at once, making the same StopFog
 * call as LumionFogEnd.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandLumionFog : SequencerCommand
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
