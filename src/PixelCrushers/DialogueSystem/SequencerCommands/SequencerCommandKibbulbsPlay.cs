/*
 * Plays a named animation state on the bulb animators of each slot that is switched on in a spirit
 * box. Parameter 0 picks the subject, defaulting to the speaker, and parameter 1 names the state.
 * A subject without the SpiritBox tag does nothing, and the command ends in the same Awake call
 * either way.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandKibbulbsPlay : SequencerCommand
    {
        private Transform target;
        private List<Animator> animators = new List<Animator>();
        private SpiritBox spiritBox;


        public void Awake()
        {

            target = GetSubject(0, speaker);

            if (target.gameObject.CompareTag("SpiritBox"))
            {
                animators = new List<Animator>();

                spiritBox = target.GetComponent<SpiritBox>();
                for (int i = 0; i < spiritBox.trackingView.kibblinSlots.Length; i++)
                {
               
                    // Only slots in the On state contribute animators; the other slots are left
                    // untouched.
                    if (spiritBox.trackingView.kibblinSlots[i].currentState == KibblinSlotState.On)
                    {
                        animators.Add(spiritBox.trackingView.kibblinSlots[i].KibbulbAnimator);
                    }
                }


                string key = GetParameter(1);

                foreach (var animator in animators)
                {
                    if (animator.gameObject.activeSelf)
                    {
                        // Layer 0 and normalized time 0 restart the state from its beginning, even
                        // on a bulb already playing it.
                        animator.Play(key, 0, 0);
                    }
                }
                animators.Clear();
                Stop();
                
            }
            else
            {
              
                
                Stop();
            }
          
            Stop();
        }

        public void OnDestroy()
        {
      
        }
    }
}
