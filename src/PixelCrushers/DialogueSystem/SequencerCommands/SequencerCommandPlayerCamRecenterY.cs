/*
 * Sets the Y axis of the player's default dialogue camera to parameter 0, or 0 when missing, then
 * ends immediately.
 */
using Cinemachine;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandPlayerCamRecenterY : SequencerCommand
    {

        public void Awake()
        {
            float y = GetParameterAsFloat(0, 0);

            PlayerGlobalData.Instance.PLAYER.defaultDialogueCam.m_YAxis.Value = y;
            Stop();
        }

        public void OnDestroy()
        {
      
        }
    }
}
