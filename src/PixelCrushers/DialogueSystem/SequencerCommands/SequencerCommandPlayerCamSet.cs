/*
 * Writes parameters 0 and 1, each defaulting to 0, into the X and Y axis values of the player's
 * free-look camera. OnDestroy writes the same values again when the command component is
 * destroyed.
 */
using Cinemachine;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandPlayerCamSet : SequencerCommand
    {

        public void Awake()
        {
            float x = GetParameterAsFloat(0, 0);
            float y = GetParameterAsFloat(1, 0);

         

            PlayerGlobalData.Instance.PLAYER.playerCam.m_XAxis.Value = x;
            PlayerGlobalData.Instance.PLAYER.playerCam.m_YAxis.Value = y;
         

            Stop();
        }

        public void OnDestroy()
        {
            float x = GetParameterAsFloat(0, 0);
            float y = GetParameterAsFloat(1, 0);
          
            PlayerGlobalData.Instance.PLAYER.playerCam.m_XAxis.Value = x;
            PlayerGlobalData.Instance.PLAYER.playerCam.m_YAxis.Value = y;
        }
    }
}
