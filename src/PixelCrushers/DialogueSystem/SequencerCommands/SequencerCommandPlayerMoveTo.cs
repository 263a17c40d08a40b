/*
 * Moves the player to a subject's position and rotation over a set time, then ends. Awake resolves
 * the subject from parameter 0, defaulting to the player itself, and starts a coroutine that
 * blends position and model rotation once per frame. OnDestroy snaps the player to the target
 * pose, so a move stopped early still finishes there.
 */
using System.Collections;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// This sequencer command will move the player to the target.
    /// Syntax: PlayerMoveTo(target)
    ///
    /// Parameters:
    /// 0: Target to move the player to. Default: player.
    /// 1: Speed: Time to take to move. Default: 1
    /// </summary>
    public class SequencerCommandPlayerMoveTo : SequencerCommand
    {
        private Transform target;
        private MousePlayerController Player;


        public void Awake()
        {
            var targetName = GetParameter(0);
            var speed = GetParameterAsFloat(1, 1f);

            Player = PlayerGlobalData.Instance.PLAYER;

            target = GetSubject(0, Player.transform);

            if (target != null)
            {
                StartCoroutine(Cr_AutoMovePlayer(target, speed));
            }
            else
            {
                Debug.LogError("sequencer PlayerMoveTo() target not found ");
                Stop();
            }
        }

        private IEnumerator Cr_AutoMovePlayer(Transform target, float speed)
        {
            Player.BLOCKCONTROLS("AutoMovePlayer");

            var startPos = Player.transform.position;
            var startRot = Player.modelRoot.rotation;

            var endPos = target.position;
            var endRot = target.rotation;

            var lerpPos = startPos;
            var lerpRot = startRot;

            // t grows by Time.fixedDeltaTime once per yielded frame, so speed 1 with a 0.02 step
            // takes 50 frames and the last step reaches 0.98, not 1. With speed 0 or less the body
            // never runs and the command stops at once.
            for (var t = 0f; t < speed; t += Time.fixedDeltaTime)
            {
            
                lerpPos = Vector3.Lerp(startPos, endPos, t / speed);
                lerpRot = Quaternion.Lerp(startRot, endRot, t / speed);
                
                Player.transform.position = lerpPos;
                Player.modelRoot.rotation = lerpRot;
                // Keeps the player's forward helper aligned with the blended model rotation.
                Player.UpdateForwardHelperRotation(lerpRot);
                
                

                yield return null;
            }

            Stop();
        }

        public void OnDestroy()
        {
            // Skips the snap when Awake found no player or subject.
            if (Player == null || target == null) return;
            Player.transform.position = target.position;
            Player.modelRoot.rotation = target.rotation;
            Player.UpdateForwardHelperRotation(target.rotation);
        }
    }
}
