/*
 * Crossfades the player's animator into one of seven named states chosen by an integer in
 * parameter 0, then ends at once. Indexes 0 to 6 map onto the string fields in declaration order;
 * any other value stops the command without touching the animator.
 */
using Cinemachine;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandPlayerAnim : SequencerCommand
    {

      /// <summary>
      /// Index table for parameter 0, for example 3 selects "Speak Angry"; each name must match a
      /// state in the player's animator for the crossfade to do anything.
      /// </summary>
      string anim0 = "Speak Normal";
      string anim1 = "Speak Yes";
      string anim2 = "Speak No";
      string anim3 = "Speak Angry";
      string anim4 = "IdleStandStart";
      string anim5 = "StandLookup_start";
      string anim6 = "StandLookup_LOOP";

        private Transform target;
        private MousePlayerController Player;


        public void Awake()
        {
            int animation = GetParameterAsInt(0);
            // Out-of-range values end the command here, before any crossfade.
            if (animation < 0 || animation > 6) { Stop(); return; }
            string _String ="";
            if(animation == 0)
            {
                _String = anim0;
            }

            if(animation == 1)
            {
                _String = anim1;
            }

            if(animation == 2)
            {
                _String = anim2;
            }

            if(animation == 3)
            {
                _String = anim3;
            }

            if(animation == 4)
            {
                _String = anim4;
            }

            if(animation == 5)
            {
                _String = anim5;
            }

            if(animation == 6)
            {
                _String = anim6;
            }


            Player = PlayerGlobalData.Instance.PLAYER;
            // Animator.CrossFade takes a normalized duration, so 0.075 is a fraction of the
            // current state's length, not seconds.
            Player.animControllerTEMP.animator.CrossFade(_String, 0.075f);
            Stop();
        }

        public void OnDestroy()
        {
      
        }
    }
}
