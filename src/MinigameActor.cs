/*
 * A secondary character tied to one Minigame, whose use picks a conversation from the story flag,
 * the global current minigame and the spirit's state. Start records the speaking transform and the
 * start pose, and OnUse may interrupt another interruptible minigame and then run itself again.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using DG.Tweening;

public class MinigameActor : MonoBehaviour
{
    public bool UseBusyDialogue = true;

    [ConversationPopup] public string PlayerBusyDialogue;
    [ConversationPopup] public string Dialogue;
    public bool OverrideActor;

    /// <summary>
    /// Speaks the conversations in place of this transform when OverrideActor is set; ResetActor
    /// drops it.
    /// </summary>
    [ShowIf("OverrideActor")] public Transform ForceActor;

    /// <summary>
    /// Entry IDs; 0 for AlreadyTalkedToDialogueEntry or MinigameDialogueEntry falls back to the
    /// plain conversation start.
    /// </summary>
    public int AlreadyTalkedToDialogueEntry;
    public int MinigameDialogueEntry;
    public int AfterNorthEntry;
    public Minigame PartOfMinigame;
    public Collider MainCollider;
    public Usable _usable;
    [HideInInspector] public Vector3 startPosition;
    [HideInInspector] public Quaternion startRotation;

    public KibblinAnimationController kibblinAnimationController;
    private Transform speaker;
    // Start is called before the first frame update

    public void Start()
    {
        if (OverrideActor) {
            speaker = ForceActor;
        }
        else speaker = this.transform;
        // The start pose is recorded here for other code to restore.
        startPosition = this.transform.position;
        startRotation = this.transform.rotation;
    }
    public void ResetActor() {
        speaker = this.transform;
    }

    public void OnUse()
    {
        int phase;
        // Example: story flag 5 gives phase 0 with the full minigame checks, while flag 6 or more
        // gives phase 1, which only chooses between the busy entry and AfterNorthEntry.
        if (PlayerGlobalData.Instance.GetStoryFlag() < 6) { //between game start and kidive 1 (north waiting)
            phase = 0;
        } else phase = 1;

        if (phase == 1) { //after North Event
            if (PlayerGlobalData.Instance.currentMinigame != null)
            {
            // The busy conversation starts at entry 2 and is spoken from this transform, not the
            // override speaker.
            DialogueManager.StartConversation(PlayerBusyDialogue, transform, transform, 2);
            }
            else
            {
                DialogueManager.StartConversation(Dialogue, speaker, speaker, AfterNorthEntry);
            }
            return;
        }

        // In phase 0 a completed minigame makes the actor silent.
        if ((PartOfMinigame._SpiritFragment._spiritState == SpiritFragment.SpiritState.Completed)) {
            return;
        }

        if (!UseBusyDialogue){
            DialogueManager.StartConversation(Dialogue, speaker, speaker);
            return;
        }

        if (PlayerGlobalData.Instance.currentMinigame == null) { //no active minigame

            if (PartOfMinigame._SpiritFragment.alreadyTalkedOnce && AlreadyTalkedToDialogueEntry != 0)
            {
                DialogueManager.StartConversation(Dialogue, speaker, speaker, AlreadyTalkedToDialogueEntry);
                return;
            }

            // With an override, the spirit's own conversation start is used instead of this
            // actor's Dialogue.
            if (OverrideActor)  { //force kibblin start dialogue
                PartOfMinigame._SpiritFragment.StartConversation();
            } else DialogueManager.StartConversation(Dialogue, speaker, speaker);
        }

        else //there is an active minigame
        {
            if (PlayerGlobalData.Instance.currentMinigame == PartOfMinigame)
            {
                if (MinigameDialogueEntry != 0)
                {
                    DialogueManager.StartConversation(Dialogue, speaker, speaker, MinigameDialogueEntry);
                    return;
                }
                else
                {
                    DialogueManager.StartConversation(Dialogue, speaker, speaker);
                    return;
                }
            }
            else //not the right minigame
            {
                if (PlayerGlobalData.Instance.currentMinigame.CanBeInterupted)
                {
                    // After the interruption, OnUse runs again so the branch is chosen from the
                    // updated global state.
                    PlayerGlobalData.Instance.currentMinigame.InterruptMinigame();
                    OnUse();
                    return;
                } else //current minigame will stop for now
                {
                    // A non-interruptible minigame keeps running, and the actor only answers with
                    // the busy conversation.
                    DialogueManager.StartConversation(PlayerBusyDialogue, speaker, speaker);
                    return;
                }

            }

        }
    }

    public void Reveal() {
        this.gameObject.SetActive(true);
    }

    public void Hide() {
        this.gameObject.SetActive(false);
    }

}
