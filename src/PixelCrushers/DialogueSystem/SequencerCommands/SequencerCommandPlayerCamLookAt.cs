/*
 * Points the player's dialogue camera at a subject from parameter 0, defaulting to the speaker. A
 * speaker whose DialogueActor enables overrideDialogueCamTarget supplies its CamTarget instead. A
 * null speaker ends the command immediately.
 */
using Cinemachine;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandPlayerCamLookAt : SequencerCommand
    {
        private Transform target;
        private CinemachineFreeLook PlayerCam;


        public void Awake()
        {
            if(speaker == null) {Stop(); return;}
            target = GetSubject(0, speaker);

            DialogueActor actorGenericOverride = null;

            if (speaker.TryGetComponent(out DialogueActor speakerActor))
            {
                actorGenericOverride = speaker.GetComponent<DialogueActor>();
            }

            //use the default TARGET of the conversation's speaker.
            if (actorGenericOverride != null && actorGenericOverride.standardDialogueUISettings.overrideDialogueCamTarget)
            {
                target = actorGenericOverride.standardDialogueUISettings.CamTarget;
            }
            // A null result, such as an unset CamTarget, leaves the camera unchanged.
            if (target != null)
            {
                PlayerGlobalData.Instance.PLAYER.DialogueCamera(target);

            }
            Stop();
        }

        public void OnDestroy()
        {
      
        }
    }
}
