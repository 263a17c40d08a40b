/*
 * Moves a spirit character through the SpiritState values: hidden, idle (shown and waiting to be
 * talked to), started (its minigame running) and completed (returned to its box). Restoring a save
 * sets the state and flags, fires restore hooks, may move the spirit to its break position, then
 * reruns Start to show or hide it and its secondary spirits. StartConversation picks a Dialogue
 * System entry from the story flag, the state and PlayerGlobalData's currentMinigame, which this
 * class reads, claims and clears. ReturnToBox finishes the spirit, waits for the box cutscene,
 * marks the linked slot found and hides everything.
 */
using System.Collections;
using Map.Pins;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

public class SpiritFragment : MonoBehaviour
{
    /// <summary>
    /// A west spirit can be revealed in Start from WestTeamVar, and its conversations skip the
    /// state switch in StartConversation.
    /// </summary>
    public bool isWest = false;

    [BoxGroup("Conversation"), ConversationPopup]
    public string SpiritDialogue;

    /// <summary>
    /// These three entries index into SpiritDialogue. StartConversation chooses among them by state
    /// and alreadyTalkedOnce.
    /// </summary>
    [BoxGroup("Conversation")]
    public int NeverTalkedConversationEntry = 1;

    [BoxGroup("Conversation")]
    public int AlreadyTalkedConversationEntry = 2;

    [BoxGroup("Conversation")]
    public int GameStartedConversationEntry = 3;
    /// <summary>
    /// Set on the first idle conversation and restored from save, so later idle talks use
    /// AlreadyTalkedConversationEntry.
    /// </summary>
    [BoxGroup("Conversation")]
    public bool alreadyTalkedOnce = false;


    /// <summary>
    /// A value of -1 means unset. The busy line then comes from PlayerBusyDialogue at entry 2.
    /// </summary>
    [BoxGroup("Conversation")]
    public int WestBusyDialogue = -1;
    /// <summary>
    /// This entry is used when the story flag is 6 or more, or the spirit is west, and no minigame
    /// is running. The value is passed through as is.
    /// </summary>
    [BoxGroup("Conversation")]
    public int AfterNorthEntry = -1;

    [BoxGroup("Conversation"), ConversationPopup]
    public string PlayerBusyDialogue;

    [BoxGroup("Conversation")]
    public GameObject CM_ConversationCam;

    public SpiritBox _parentSpiritBox;
    public Minigame _miniGame;
    public Collider TriggerCollider;
    [FoldoutGroup("Kibblin Break")]
    public UnityEvent OnBreakSpawn;
    [FoldoutGroup("Kibblin Break")]
    public UnityEvent OnBreakConvStart;
    [FoldoutGroup("Kibblin Break")]
    public UnityEvent OnBreakConvEnd;

    [FoldoutGroup("Kibblin Break")]
    public Transform WestBreakPosition;
    /// <summary>
    /// This array is indexed in parallel with secondarySpirits, so it must not be longer than that
    /// array.
    /// </summary>
    [FoldoutGroup("Kibblin Break")]
    public Transform[] SecondarySpirits_WestBreakPosition;

    [FoldoutGroup("Kibblin Break"), VariablePopup]
    public string WestTeamVar;

    /// <summary>
    /// Awake records these. RevealSpirit reads only startRotation, and only when forceStartRotation
    /// is set.
    /// </summary>
    [HideInInspector]
    public Vector3 startPosition;
    [HideInInspector]
    public Quaternion startRotation;
    [HideInInspector]
    public Vector3 starScale;
    [HideInInspector]
    public Transform initParent;

    public Usable usable;

    public GameObject CM_SpawnCamera;

    public KibblinAnimationController _kibblinAnimationController;
    public GameObject[] secondarySpirits;

    private MousePlayerController _player;

    [FoldoutGroup("Hooks")]
    public UnityEvent OnSpawn;

    [HideInInspector]
    public KibblinSlot linkedSlot;

    [FoldoutGroup("Hooks")]
    public bool doStartedOnComplete = true;

    public PinRef pinref;
    /// <summary>
    /// Awake clears this, save restore can set it, and ReturnToBox uses it as a guard so the return
    /// sequence runs at most once.
    /// </summary>
    public bool spiritIsComplete = true;
    public bool isInBreak;

    [FoldoutGroup("Hooks")]
    public UnityEvent SavedRestored_Started;
    [FoldoutGroup("Hooks")]
    public UnityEvent SavedRestored_Complete;

    /// <summary>
    /// Start reads this state to decide visibility, so the serialized value acts as the initial
    /// state.
    /// </summary>
    public SpiritState _spiritState;


    /// <summary>
    /// The saved state is an int cast to this enum, so the order is part of the save format: 0
    /// Hidden, 1 Idle, 2 Started, 3 Completed.
    /// </summary>
    public enum SpiritState
    {
        Hidden,
        Idle,
        Started,
        Completed
    }

    private void Awake()
    { 

        startPosition = transform.position;
        startRotation = transform.rotation;
        starScale = transform.localScale;
        initParent = transform.parent;
        spiritIsComplete = false;

        // CM_SpawnCamera must be assigned, or Awake throws here.
        CM_SpawnCamera.SetActive(false);
    }

    private void Start()
    {
        // The player is cached for replacePlayerAfterCancelRequest.
        _player = PlayerGlobalData.Instance.PLAYER;

        // Hidden and Completed deactivate this object and every secondary spirit, while Idle and
        // Started activate them. RestoreKibblinStateFromSave calls Start again to reapply this.
        if (_spiritState == SpiritState.Hidden || _spiritState == SpiritState.Completed)
        {
            gameObject.SetActive(false);

            for (int i = 0; i < secondarySpirits.Length; i++)
            {
                secondarySpirits[i].SetActive(false);
            }
        }
        else
        {
            gameObject.SetActive(true);

            for (int i = 0; i < secondarySpirits.Length; i++)
            {
                secondarySpirits[i].SetActive(true);
            }
        }

        if (isWest)
        {
            if (isWest)
            { 
                // A west spirit whose team variable is true is revealed while West.StoryFlag is
                // below 9.
                if (DialogueLua.GetVariable(WestTeamVar).AsBool)
                {
                    if (DialogueLua.GetVariable("West.StoryFlag").AsInt < 9)
                    {
                        RevealSpirit();
                    }
                }
            }
        }
    }

    public void RestoreKibblinStateFromSave(int _state, bool _alreadyTalkedToo, bool _isComplete)
    {
        //here we override the off-state. We set the kibblin to be idle, then if start/end state we can 
        //overriude that.
        SpiritState kibblinState = (SpiritState)_state;

        bool iswest = false;
        int generalStoryFlag = PlayerGlobalData.Instance.GetStoryFlag();
        int westStoryFlag = DialogueLua.GetVariable("West.StoryFlag").AsInt;

        // The general story flag alone picks the branch; the isWest field is not consulted. A flag
        // of 5 takes the normal path, and a flag of 6 takes the west path.
        if (generalStoryFlag < 6)
        {
            iswest = false;
        }
        else
        {
            iswest = true;
        }

        _spiritState = kibblinState;
        alreadyTalkedOnce = _alreadyTalkedToo;
        spiritIsComplete = _isComplete;

        if (_miniGame == null)
        {
            // The normal path calls into the minigame, so it is fetched from this GameObject when
            // not assigned.
            _miniGame = gameObject.GetComponent<Minigame>();
        }
        if (iswest)
        {
            // The west path fires the restore hooks whatever the saved state was. The Started hook
            // fires only when doStartedOnComplete is set.
            if (doStartedOnComplete)
            {
                SavedRestored_Started?.Invoke();
            }

            SavedRestored_Complete?.Invoke();
            // With no team variable, the spirit always goes to its break spot. Otherwise,
            // happiness of 7 or more or a West.StoryFlag of 9 or more sends it there. A true team
            // variable with a general flag below 7 leaves it where it is. For example, flag 6,
            // happiness 3, west flag 2 and a true team variable does nothing, while the same
            // values with flag 7 spawn the break.
            if (string.IsNullOrEmpty(WestTeamVar))
            {
                KibblinBreakSpawn();
            }
            else
            {
                if (PlayerGlobalData.Instance.HAPPINESS >= 7 || westStoryFlag >= 9)
                {
                    KibblinBreakSpawn();
                }
                else if (DialogueLua.GetVariable(WestTeamVar).AsBool && generalStoryFlag < 7)
                {
                    // Nothing Happens
                }
                else
                {
                    KibblinBreakSpawn();
                }
            }
        }
        else
        {


            // RevealSpirit keeps a Started state, so a started spirit is shown without losing that
            // state.
            if (kibblinState == SpiritState.Started || kibblinState == SpiritState.Idle)
            {

                RevealSpirit();
            }

            // A minigame that cannot be interrupted is not resumed. The spirit drops to Idle,
            // which skips the Started hook and RestoreMinigameLoad below.
            if (!_miniGame.CanBeInterupted && kibblinState == SpiritState.Started)
            { 

                kibblinState = SpiritState.Idle;

                _spiritState = kibblinState; 
            }



            if (kibblinState == SpiritState.Started)
            {
                SavedRestored_Started?.Invoke();
                _miniGame.RestoreMinigameLoad();
            }

            // Completed fires the hooks but is not revealed, so the Start call below hides it.
            if (kibblinState == SpiritState.Completed)
            {
                if (doStartedOnComplete)
                {
                    SavedRestored_Started?.Invoke();
                }

                SavedRestored_Complete?.Invoke();
            }
        }


        // RevealSpirit turns Hidden and Completed into Idle, so any spirit revealed above stays
        // active when Start reapplies visibility. Start also reruns the west reveal check.
        Start();

       
    }

    /// <summary>
    /// Moves the spirit and its secondaries to their break transforms, marks the break, reveals
    /// them, and fires OnBreakSpawn after a delay.
    /// </summary>
    public void KibblinBreakSpawn()
    {
        if (WestBreakPosition != null)
        {
            transform.position = WestBreakPosition.position;
            transform.rotation = WestBreakPosition.rotation;
        }

        // Only this array is null-checked. Each index must also exist in secondarySpirits.
        if (SecondarySpirits_WestBreakPosition != null)
        {
            for (int i = 0; i < SecondarySpirits_WestBreakPosition.Length; i++)
            {
                secondarySpirits[i].transform.position = SecondarySpirits_WestBreakPosition[i].position;
                secondarySpirits[i].transform.rotation = SecondarySpirits_WestBreakPosition[i].rotation;
            }
        }

        isInBreak = true;
        RevealSpirit();
        // RevealSpirit has just activated the GameObject, which StartCoroutine requires.
        StartCoroutine(DelayBreakSpawnHook());
    }

    IEnumerator DelayBreakSpawnHook()
    {
        yield return new WaitForSeconds(1f);
        OnBreakSpawn?.Invoke();
        // After the hook, the animator is advanced by one frame's delta so that changes made by
        // the hook are evaluated at once.
        _kibblinAnimationController.animator.Update(Time.deltaTime);
    }

    //Player interation is the game starting dialogue, back to Box dialogue,   or reseting the Minigame
    public void StartConversation()
    {
        // Once LeaveForWest has started, interaction is ignored. The flag is never reset in this
        // class.
        if (isLeavingForWest)
            return;

        // This pairs with OnBreakConvEnd in StopConversation under the same condition.
        if (PlayerGlobalData.Instance.GetStoryFlag() >= 6 && !isWest)
        { 
            OnBreakConvStart?.Invoke();
        }
        // On this path the spirit state is ignored. Any running minigame gets the busy line:
        // WestBusyDialogue in SpiritDialogue if set, otherwise PlayerBusyDialogue at entry 2. With
        // no minigame running, AfterNorthEntry is used.
        if (PlayerGlobalData.Instance.GetStoryFlag() >= 6 || isWest)
        {
            if (PlayerGlobalData.Instance.currentMinigame != null)
            {
                if (WestBusyDialogue != -1)
                {
                    DialogueManager.StartConversation(SpiritDialogue, transform, transform, WestBusyDialogue);
                }
                else
                {
                    DialogueManager.StartConversation(PlayerBusyDialogue, transform, transform, 2);
                }
            }
            else
            {
                StartConversationAtEntry(AfterNorthEntry);
            }
        }
        else
        {
            // Hidden and Completed match no case, so no conversation starts.
            switch (_spiritState)
            {
                case SpiritState.Idle:
                    // Another minigame that cannot be interrupted gets the busy dialogue and stops
                    // here. An interruptible one is interrupted before the spirit talks.
                    if (PlayerGlobalData.Instance.currentMinigame != null)
                    {
                        if (!PlayerGlobalData.Instance.currentMinigame.CanBeInterupted)
                        {
                            DialogueManager.StartConversation(PlayerBusyDialogue, transform, transform);
                            return;
                        }

                        PlayerGlobalData.Instance.currentMinigame.InterruptMinigame();
                    }

                    if (alreadyTalkedOnce)
                    {
                        DialogueManager.StartConversation(SpiritDialogue, transform, transform,
                            AlreadyTalkedConversationEntry);
                    }
                    else
                    {
                        DialogueManager.StartConversation(SpiritDialogue, transform, transform,
                            NeverTalkedConversationEntry);
                        alreadyTalkedOnce = true;
                    }

                    break;

                case SpiritState.Started:
                    // With this spirit's own minigame current, the started entry plays. With
                    // another uninterruptible minigame, the busy line plays. With another
                    // interruptible one, the started entry plays without interrupting it. With
                    // none running, this minigame claims the global slot.
                    if (PlayerGlobalData.Instance.currentMinigame != null)
                    {
                        if (PlayerGlobalData.Instance.currentMinigame == _miniGame)
                        {
                            DialogueManager.StartConversation(SpiritDialogue, transform, transform,
                                GameStartedConversationEntry);
                        }
                        else
                        {
                            if (!PlayerGlobalData.Instance.currentMinigame.CanBeInterupted)
                            {
                                DialogueManager.StartConversation(PlayerBusyDialogue, transform, transform);
                                return;
                            }

                            //pause or quit minigame
                            DialogueManager.StartConversation(SpiritDialogue, transform, transform,
                                GameStartedConversationEntry);
                        }
                    }
                    else
                    {
                        PlayerGlobalData.Instance.currentMinigame = _miniGame;
                        DialogueManager.StartConversation(SpiritDialogue, transform, transform,
                            GameStartedConversationEntry);
                    }

                    break;
            }
        }
    }



    public void StopConversation()
    {
        if (PlayerGlobalData.Instance.GetStoryFlag() >= 6 && !isWest)
        {
            OnBreakConvEnd?.Invoke();
        }
    }


    public void StartConversationAtEntry(int entry)
    {
        DialogueManager.StartConversation(SpiritDialogue, transform, transform, entry);
    }

    /// <summary>
    /// Activates the spirit and its secondaries, fires OnSpawn and plays the idle-break animation.
    /// Any state but Started becomes Idle.
    /// </summary>
    [Button("Reveal")]
    public void RevealSpirit()
    {
        gameObject.SetActive(true);

        OnSpawn?.Invoke();

        for (int i = 0; i < secondarySpirits.Length; i++)
        {
            secondarySpirits[i].SetActive(true);
        }

        //set resting animation
        if (_kibblinAnimationController == null)
        {
            // This lookup happens only here. DelayBreakSpawnHook and LeaveForWestSeq use the field
            // directly.
            _kibblinAnimationController = gameObject.GetComponentInChildren<KibblinAnimationController>();
        }

        _kibblinAnimationController.IdleBreak();

        if (_spiritState != SpiritState.Started)
            _spiritState = SpiritState.Idle;

        // The rotation from Awake replaces any rotation KibblinBreakSpawn set just before calling
        // this method.
        if (forceStartRotation)
        {
            gameObject.transform.rotation = startRotation;
        }
    }

    public void RevealSpiritInstant()
    {
    }

    public void StartMinigame()
    {
        // The state is set before the minigame starts. currentMinigame is not set here.
        _spiritState = SpiritState.Started;

        _miniGame.StartMinigame();
    }

    public void ReturnToBox()
    {
        if (spiritIsComplete)
        {
            return;
        }

        usable.enabled = false;

        // The global slot is cleared only if it holds this spirit's minigame.
        if (PlayerGlobalData.Instance.currentMinigame == _miniGame)
        {
            PlayerGlobalData.Instance.currentMinigame = null;
        }

        spiritIsComplete = true;
        _spiritState = SpiritState.Completed;

        linkedSlot.currentState = KibblinSlotState.On;
        _miniGame.disableSecondaryKibblins();

        // The sequence runs over later frames, so the music stop below happens immediately and
        // does not wait for it.
        StartCoroutine(Cr_SlotActivationSequence());

        // Stop Music
        _miniGame.StopMusicResume();
    }

    IEnumerator Cr_SlotActivationSequence()
    {
        // The flag is cleared before waiting, so the wait starts from a not-done state.
        _parentSpiritBox.trackingView.isCutsceneDone = false;
        yield return StartCoroutine(_parentSpiritBox.trackingView.Cr_WaitForCutsceneDone());

        linkedSlot.Found();
        // Loot is placed 0.1 units above the spirit before the box validates it.
        _parentSpiritBox.EnergyLootPosition = transform.position + new Vector3(0, 0.1f, 0f);
        _parentSpiritBox.ValidateSpirit();

        DisableKibblin();
    }

    public void DisableKibblin()
    {
        gameObject.SetActive(false);

        for (int i = 0; i < secondarySpirits.Length; i++)
        {
            secondarySpirits[i].SetActive(false);
        }
    }

    private bool isLeavingForWest = false;
    public bool forceStartRotation;
    public void LeaveForWest()
    {
        isLeavingForWest = true;
        StartCoroutine(LeaveForWestSeq());
    }

    /// <summary>
    /// Each secondary spirit needs a MinigameActor in its children, or this loop throws. The spirit
    /// hides after 4 seconds.
    /// </summary>
    IEnumerator LeaveForWestSeq()
    {
        usable.enabled = false;
        TriggerCollider.enabled = false;
        _kibblinAnimationController.Win();


        for (int i = 0; i < secondarySpirits.Length; i++)
        {
            MinigameActor m = secondarySpirits[i].GetComponentInChildren<MinigameActor>();
            m.kibblinAnimationController.Win();
            m.MainCollider.enabled = false;
        }


        yield return new WaitForSeconds(4f);

        DisableKibblin();
    }

    /// <summary>
    /// The return value is always 0; only the call's side effect matters.
    /// </summary>
    public double AttachToPlayer()
    {
        _miniGame.AttachSpiritToPlayer();
        return 0;
    }

    public double DetachFromPlayer()
    {
        _miniGame.DetachSpiritFromPlayer();
        return 0;
    }


    public double replacePlayerAfterCancelRequest()
    {
        // When an exit transform is set, the player turns to face its forward vector and moves
        // 0.15 units along it. The field is then cleared, so the nudge applies once per exit.
        if (currentExitCollider != null)
        {
            _player.transform.rotation = Quaternion.LookRotation(currentExitCollider.forward);
            _player.transform.position = _player.transform.position + currentExitCollider.forward * .15f;
            currentExitCollider = null;
        }

        return 0;
    }

    [HideInInspector]
    public Transform currentExitCollider;
}
