/*
 * Shakes the subtitle panel of the current conversation line for one second, with strength from
 * parameter 0. A running tween on the panel is completed first, and OnDestroy completes it again
 * so an early stop leaves the panel at its end state.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    [AddComponentMenu("")] // Use this component from sequencer command system.
    public class SequencerCommandShakeBubble : SequencerCommand
    {

        
        private RectTransform t;

        public IEnumerator Start()
        {
            var amount = GetParameterAsFloat(0);
            DialogueActor d;
            var p = DialogueManager.standardDialogueUI.conversationUIElements.standardSubtitleControls.GetPanel(DialogueManager.currentConversationState.subtitle,out d);
            t = p.panel;
            if (t != null)
            {
                t.DOComplete(false);
                // SetUpdate(true) runs the shake on unscaled time, so it plays even when timeScale
                // is 0.
                t.DOShakeAnchorPos(1, amount, 15, 90, false, true).SetUpdate(true);
                
                
            }

            yield return new WaitForSeconds(1f);
            Stop();
        }

        public void OnDestroy()
        {
            if (t != null)
            {
                t.DOComplete(false);
            }
        }
        
    }
}
