/*
 * Runs one in-world box that the player wakes by feeding it energy, that then reveals its linked
 * spirit fragments, and that reports its progress to dialogue, the quest tracker and a map pin.
 * Its progress is held in three flags: EndSpiritReveal sets isOn, CompleteBox sets isComplete and
 * FinalRewardClaimed sets isFinished, while RestoreFromSave rebuilds the flags and pin from saved
 * values. StartConversation copies the current state into Dialogue System Lua variables and picks
 * a conversation entry from them. Feeding is a coroutine that spends energy while Interact is
 * held, then hands off through ValidateFeedSequence or CancelFeedSequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using PixelCrushers.DialogueSystem;

using Cinemachine;

using DG.Tweening;

using Sirenix.OdinInspector;

using Map.Pins;

using UnityEngine.Playables;
using UnityEngine.Events;

public class SpiritBox : MonoBehaviour
{
    [BoxGroup("Quest Data")][QuestPopup] public string LinkedQuest;

    [BoxGroup("Dialogue Entries")][ConversationPopup] public string targetConversation;

    [BoxGroup("Dialogue Entries")] public int conv_Locked;
    [BoxGroup("Dialogue Entries")] public int conv_Off;
    [BoxGroup("Dialogue Entries")] public int conv_On;
    [BoxGroup("Dialogue Entries")] public int conv_Completed;
    /// <summary>
    /// Private and not serialized, so this entry number is set only here; StartConversation uses it
    /// once the story flag reaches 6, ahead of every other entry.
    /// </summary>
    int conv_afterNorth = 116;
    [BoxGroup("Dialogue Entries")] public int conv_allFound;
    [BoxGroup("Dialogue Entries")] public string SpiritBoxTextTableKey;

    [BoxGroup("State")] public DialogueSystemTrigger ActivatedBoxTrigger; //Note activating it means it can also be completable, but not necessarily complete or finished
    [BoxGroup("State")] public DialogueSystemTrigger CompleteBoxTrigger;
    [BoxGroup("State")] public DialogueSystemTrigger FinishedBoxTrigger;
    [BoxGroup("State")] public DialogueSystemTrigger ActivationPossibleTrigger;
    /// <summary>
    /// Each flag is written only by EndSpiritReveal, CompleteBox, FinalRewardClaimed or
    /// RestoreFromSave, and StartConversation publishes all three to Lua before choosing an entry.
    /// </summary>
    public bool isOn;
    public bool isComplete;
    public bool isFinished;

    [BoxGroup("QTE")] public PlayableDirector _director;
    [BoxGroup("QTE")] [ReadOnly] public float currentActivationTime;
    [BoxGroup("QTE")] public float timeToActivate = 5f;
    CharacterActionsSet PlayerInputs;

    [SerializeField]
    Collider _collider;

    public Usable usable;

    [BoxGroup("FeedSeq")] public Animator BoxHeadAnimator;
    /// <summary>
    /// Hashed once here; delayedDespawn replays this state from its first frame each time an energy
    /// particle lands.
    /// </summary>
    int ID_animTik = Animator.StringToHash("feedTick");
    [BoxGroup("FeedSeq")] public int ConversID_StopFeed;
    [BoxGroup("FeedSeq")] public int ConversID_AwakenFeedDone;
    [BoxGroup("FeedSeq")] public int ConversID_TrackingFeedDone;
    [BoxGroup("FeedSeq")] [ConversationPopup] public string SpiritBoxConvers;
    [BoxGroup("FeedSeq")] public GameObject energyPrefab;
    [BoxGroup("FeedSeq")] public GameObject energyCollectPrefab;
    GameObject _energycollectfx;
    [BoxGroup("FeedSeq")] public Transform energyFinalPos;

    /// <summary>
    /// The wait between gives is lerped from the start value to the end value by the feed loop's
    /// speed, so holding Interact shortens it from 0.2 to 0.05 seconds.
    /// </summary>
    float _cooldownBetweenShots_start = 0.2f;
    float _cooldownBetweenShots_end = 0.05f;
    [BoxGroup("FeedSeq")] public int targetNumber = 20;

    [BoxGroup("Spirits")] public SpiritFragment[] linkedSpirits;
    /// <summary>
    /// Compared against how many entries of linkedSpirits report spiritIsComplete; reaching it is
    /// enough to validate, while finding all of them picks a different conversation entry.
    /// </summary>
    [BoxGroup("Spirits")] public int requiredSpirits = 1;
    [VariablePopup] public string KibblinCountVar;
    [HideInInspector] public Vector3 EnergyLootPosition;
    public GameObject EnergyTreasure;
    public int WakeUpCost = 20;


    public KibblinTrackingView trackingView;
    [Title("debug")] public bool debug_instantSpawn;
    public bool debug_revealSpiritAtStart;
    MousePlayerController _player;
    public PinRef BoxPin;

    [FoldoutGroup("Hook")]
    public UnityEvent OnCompletedRestore;

    [SerializeField]
    private DialogueActor _actor;

    public int[] hatsToUnlock;

    /// <summary>
    /// Hides the pin while the box is off; RestoreFromSave may set the pin again later from saved
    /// state.
    /// </summary>
    public void Start()
    {
        _player = PlayerGlobalData.Instance.PLAYER;
        if (!isOn)
        {
            BoxPin.PinData.SetState(PinData.State.Off);
            BoxPin.PinData.SetInteractable(false);
            BoxPin.PinData.SetSelectable(false);
        }
    }
    /// <summary>
    /// _slotStates and trackingView.kibblinSlots are indexed by linked spirit, so both need at
    /// least linkedSpirits.Length entries unless the story-flag branch returns first.
    /// </summary>
    public void RestoreFromSave(bool _isOn, bool _isComplete, bool _isFinished, int[] _slotStates)
    {
        int storyFlag = DialogueLua.GetVariable("StoryFlag").AsInt;
        isOn = _isOn;
        isComplete = _isComplete;
        isFinished = _isFinished;
        BoxPin.PinData.DisplayNotification = false;
        if (isComplete) OnCompletedRestore?.Invoke();

        if (!isOn)
        {
            // A box whose quest is still unassigned is hidden as Off; once the quest exists the
            // box shows Locked until it is switched on.
            if (QuestLog.GetQuestState(LinkedQuest) == QuestState.Unassigned)
            {
                BoxPin.PinData.SetState(PinData.State.Off);
                BoxPin.PinData.SetInteractable(false);
                BoxPin.PinData.SetSelectable(false);
            }
            else
            {
                BoxPin.PinData.SetState(PinData.State.Locked);
                BoxPin.PinData.SetInteractable(false);
                BoxPin.PinData.SetSelectable(false);
            }
        }
        else if (isOn && !isComplete)
        {
            BoxPin.PinData.SetState(PinData.State.On);
            BoxPin.PinData.SetInteractable(false);
            BoxPin.PinData.SetSelectable(true);
            // The pin only gets a notification when enough fragments are complete for
            // ValidateSpirit to pass.
            int actualCount = 0;
            for (int i = 0; i < linkedSpirits.Length; i++)
            {
                if (linkedSpirits[i].spiritIsComplete) actualCount++;
            }
            if (actualCount >= requiredSpirits)
            {
                BoxPin.PinData.DisplayNotification = true;
            }
        }
        else
        {
            BoxPin.PinData.SetState(PinData.State.Complete);
            BoxPin.PinData.SetSelectable(true);
        }

        // From story flag 6 onward this overrides the pin state chosen above with Complete, and it
        // returns before slot states and the idle animation are restored.
        if (PlayerGlobalData.Instance.GetStoryFlag() >= 6)
        {
            KibblinBreak();
            BoxPin.PinData.SetState(PinData.State.Complete);
            return;
        }

        for (int i = 0; i < linkedSpirits.Length; i++)
        {
            trackingView.kibblinSlots[i].RestoreFromSave(_slotStates[i]);
        }
        // The idle animation is played for an on or complete box, but not once the final reward
        // has been claimed.
        if (!isFinished)
        {
            if (isOn || isComplete)
                BoxHeadAnimator.Play("kibBox_idle");
        }
    }

    public void KibblinBreak()
    {
        trackingView.DeactivateBulbs();
    }

    #region activation sequence
    /// <summary>
    /// Returns 0 at once; without the debug flag the feeding coroutine keeps running after this
    /// returns, charging WakeUpCost.
    /// </summary>
    public double StartActivationSequence()
    {
        if (debug_instantSpawn)
        {
            for (int i = 0; i < linkedSpirits.Length; i++)
            {
                linkedSpirits[i].RevealSpirit();
            }
            EndSpiritReveal();
        }
        else
        {
            StartCoroutine(FeedSequence(WakeUpCost));
        }

        return 0;
    }

    /// <summary>
    /// Each pass of the loop gives energy if Interact is held, then waits a delay that shrinks the
    /// longer it is held. The coroutine ends by calling ValidateFeedSequence once the required
    /// amount reaches zero, or CancelFeedSequence when the player runs out of energy.
    /// </summary>
    IEnumerator FeedSequence(int requiredEnergy)
    {
        PlayerInputs = _player.PlayerInputs;
        yield return new WaitForEndOfFrame();

        PlayerGlobalData.Instance.UIMANAGER.gameView.ShowInteractButton("feed");
        PlayerGlobalData.Instance.UIMANAGER.gameView.ShowBlackBars();
        PlayerGlobalData.Instance.UIMANAGER.gameView.ShowFeedSequence(requiredEnergy);
        PlayerGlobalData.Instance.UIMANAGER.gameView.EnergyContainerSetVisibility(true);

        // Stays off until ValidateFeedSequence or CancelFeedSequence re-enables it, so the box
        // cannot be used again during feeding.
        _collider.enabled = false;

        _player.BLOCKCONTROLS("SpiritBox Feed Sequence");
        _energycollectfx = Instantiate(energyCollectPrefab, energyFinalPos.position, Quaternion.identity);
        float timer = 0;
        int count = 0;
        float speed = 0;

        yield return new WaitForSecondsRealtime(0.1f);

        while (requiredEnergy >= 0)
        {
            // A press and release reported in the same frame count as not held.
            bool inputs = false;
            if (PlayerInputs == null) PlayerInputs = PlayerGlobalData.Instance.PLAYER.PlayerInputs;
            if (PlayerInputs.Interact.IsPressed)
            {
                inputs = true;
            }

            if (PlayerInputs.Interact.WasReleased)
            {
                inputs = false;
            }
            if (inputs && PlayerGlobalData.Instance.ENERGY > 0)
            {
                PlayerGlobalData.Instance.PLAYER.CollectEnergy();

                GameObject p;

                float dur;

                // Bulk steps start only after more than 10 units have been given and while at
                // least 5 are still owed. With a cost of 20, the first 11 gives are single units
                // (count 11, 9 owed), a held 5-step leaves 4 owed, and the rest go one at a time.
                if (count > 10 && requiredEnergy >= 5)
                {
                    // speed gains 0.03 per loop and resets to 0 on release, so the 5-unit step
                    // needs about four straight loops (0.12) of holding, and the player must still
                    // hold 5 energy: with less, single units are given.
                    if (speed >= 0.1f && PlayerGlobalData.Instance.ENERGY >= 5)
                    {
                        PlayerGlobalData.Instance.CollectEnergy(-5);
                        requiredEnergy -= 5;
                        count += 5;

                    }
                    else
                    {
                        PlayerGlobalData.Instance.CollectEnergy(-1);
                        requiredEnergy -= 1;
                        count += 1;
                    }
                }
                else
                {
                    PlayerGlobalData.Instance.CollectEnergy(-1);
                    requiredEnergy -= 1;
                    count += 1;
                }
                // One particle is spawned per give, whether it took 1 unit or 5.
                p = SimplePool.Spawn(energyPrefab, _player.transform.position, Quaternion.identity);
                dur = Random.Range(0.6f, 1f);
                // Pooled objects can come back with unfinished tweens and a scale shrunk to 0, so
                // the old tweens are completed and the scale reset before new ones start.
                p.transform.DOComplete();
                p.transform.localScale = energyPrefab.transform.localScale;
                p.transform.DOJump(energyFinalPos.position + Random.insideUnitSphere * 0.01f, 1 * 0.1f, 1, dur);
                p.transform.DOScale(0, dur).SetEase(Ease.InBack);
                p.transform.DORotate(Random.insideUnitCircle * Random.Range(-700, 700), dur);
                StartCoroutine(delayedDespawn(p, dur));
                PlayerGlobalData.Instance.UIMANAGER.gameView.UpdateFeedSequence(count);

                if (requiredEnergy <= 0)
                {
                    PlayerGlobalData.Instance.UIMANAGER.gameView.HideInteractButton();
                    PlayerGlobalData.Instance.UIMANAGER.gameView.CloseFeedSequence();
                    // Unlike the realtime wait before the loop, this wait uses scaled time.
                    yield return new WaitForSeconds(1.5f);
                    Destroy(_energycollectfx, 1);
                    ValidateFeedSequence();
                    yield break;
                }

                // Energy can run out partway through a hold, and the sequence is cancelled right
                // after the last give.
                if (PlayerGlobalData.Instance.ENERGY <= 0)
                {
                    CancelFeedSequence();
                    yield break;
                }

                timer += Time.deltaTime;

            }
            else
            {
                // The speed increment below still runs after a release, so the next wait is lerped
                // at 0.03: 0.2 − 0.15 × 0.03 = 0.1955 seconds.
                timer = 0;
                speed = 0;
            }

            // This also cancels on a pass where nothing was held, including the first pass when
            // the player starts with no energy.
            if (PlayerGlobalData.Instance.ENERGY <= 0)
            {
                CancelFeedSequence();
                yield break;
            }

            // Four held passes give a speed of 0.12 and a wait of 0.2 − 0.15 × 0.12 = 0.182
            // seconds; after 34 passes the speed is clamped at 1 and the wait reaches 0.05.
            speed = Mathf.Clamp01(speed + (0.03f));
            float t2 = Mathf.Lerp(_cooldownBetweenShots_start, _cooldownBetweenShots_end, speed);
            yield return new WaitForSeconds(t2);

        }
    }

    /// <summary>
    /// Matches the particle's tween duration, so the box ticks and the particle returns to the pool
    /// as it arrives.
    /// </summary>
    public IEnumerator delayedDespawn(GameObject o, float delay)
    {
        yield return new WaitForSeconds(delay);
        BoxHeadAnimator.Play(ID_animTik, 0, 0);
        SimplePool.Despawn(o);
    }

    public void RevealSpiritSequence()
    {
        // Started by name, so StopCoroutine with the same string can stop it.
        StartCoroutine("RevealSpirits");
    }

    IEnumerator RevealSpirits()
    {
        float timer1 = 0.2f;
        float timer2 = 3f;

        // Each spirit gets its own camera for about 3.2 seconds: the camera is unparented so its
        // world-space rise is independent of the former parent, the spirit appears after 0.2
        // seconds, and 3 more seconds pass before the next one.
        for (int i = 0; i < linkedSpirits.Length; i++)
        {


            Transform cam = linkedSpirits[i].CM_SpawnCamera.transform;
            cam.parent = null;
            cam.gameObject.SetActive(true);
            cam.DOMoveY(cam.position.y + 0.35f, timer1 + timer2).SetEase(Ease.OutSine);

            yield return new WaitForSeconds(timer1);


            linkedSpirits[i].RevealSpirit();

            yield return new WaitForSeconds(timer2);
            yield return null; //move on to the next camera

        }

        // Every spawn camera stays active until all spirits have been shown, and only then are
        // they all turned off together.
        for (int i = 0; i < linkedSpirits.Length; i++)
        {
            linkedSpirits[i].CM_SpawnCamera.SetActive(false);
        }

        EndSpiritReveal();
    }

    /// <summary>
    /// Reached from both the debug path and the camera reveal. It re-enables the collider, releases
    /// any sequencer command waiting on the message, fires the activation trigger and switches the
    /// box and pin on.
    /// </summary>
    void EndSpiritReveal()
    {
        _collider.enabled = true;
        Sequencer.Message("RevealKibblinsEnd");
        ActivatedBoxTrigger.OnUse();

        isOn = true;
        PlayerGlobalData.Instance.UIMANAGER.showQuestNotification();
        BoxPin.PinData.SetState(PinData.State.On);
        BoxPin.PinData.SetInteractable(false);
        BoxPin.PinData.SetSelectable(true);
    }
    #endregion



    public void StartMusic()
    {
        PlayerGlobalData.Instance.MUSIC.StartKibblinBoxMusic();
    }


    /// <summary>
    /// The Lua variables are set before an entry is chosen, so the conversation's own conditions
    /// and text can read this box's state.
    /// </summary>
    public void StartConversation()
    {
        QuestState TrueState = QuestLog.GetQuestState(LinkedQuest);
        DialogueLua.SetVariable("SpiritBox.CurrentOn", isOn);
        DialogueLua.SetVariable("SpiritBox.CurrentCompleted", isComplete);
        DialogueLua.SetVariable("SpiritBox.CurrentFinished", isFinished);
        DialogueLua.SetVariable("SpiritBox.CurrentWakeUpCost", WakeUpCost);
        DialogueLua.SetVariable("SpiritBox.LastSpoken", gameObject.name);

        // The keyword variable is only refreshed when a key is set, so it otherwise keeps whatever
        // an earlier box stored.
        if (SpiritBoxTextTableKey != "") DialogueLua.SetVariable("SpiritBox.CurrentKeyword",
            PlayerGlobalData.Instance.spiritboxKeywords.GetField(SpiritBoxTextTableKey).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID));

        int actualCount = 0;
        for (int i = 0; i < linkedSpirits.Length; i++)
        {
            if (linkedSpirits[i].spiritIsComplete) actualCount++;
        }

        DialogueLua.SetVariable("SpiritBox.CurrentKibblinNeeded", requiredSpirits);
        DialogueLua.SetVariable("SpiritBox.CurrentKibblinFound", actualCount);
        DialogueLua.SetVariable("SpiritBox.CurrentKibblinTotal", linkedSpirits.Length);

        if (PlayerGlobalData.Instance.GetStoryFlag() >= 6)
        {
            ConvEntry(conv_afterNorth);
            UnlockHats();
            return;
        }

        // The quest check comes first, so an unassigned quest shows the locked entry even if isOn
        // is true.
        if (TrueState == QuestState.Unassigned)
        {
            ConvEntry(conv_Locked);
        }
        else if (!isOn)
        {
            ConvEntry(conv_Off);
        }
        else
        {
            PlayerGlobalData.Instance.MUSIC.StartKibblinBoxMusic();
            // With 3 linked and 2 required: finding 3 gives conv_Completed, or conv_allFound once
            // isComplete is set; finding exactly 2 gives conv_Completed whatever isComplete is;
            // finding 1 gives conv_On.
            if (actualCount == linkedSpirits.Length)
            {
                if (!isComplete)
                {
                    ConvEntry(conv_Completed);
                }
                else
                {
                    ConvEntry(conv_allFound);

                }
            }
            else if (actualCount >= requiredSpirits)
            {
                ConvEntry(conv_Completed);
            }
            else
            {
                ConvEntry(conv_On);
            }
        }
    }
    /// <summary>
    /// Stops the conversation before handing control to the player's Lumion helper. Priority 950
    /// puts LumionCam ahead of any Cinemachine virtual camera with a lower priority.
    /// </summary>
    public void DoLumionRedirectDialogue()
    {
        DialogueManager.StopConversation();
        PlayerGlobalData.Instance.PLAYER.LumionCam.Priority = 950;
        PlayerGlobalData.Instance.PLAYER.DisableSelector();
        PlayerGlobalData.Instance.PLAYER.CallLumionVfx();
        StartCoroutine(PlayerGlobalData.Instance.PLAYER.CallLumionHelpAnimated(263));
    }

    public void StopConversation()
    {
        QuestState TrueState = QuestLog.GetQuestState(LinkedQuest);
        // Cutscene music is stopped only for an on box whose tracking view component is disabled.
        if (isOn && !trackingView.enabled)
        {
            PlayerGlobalData.Instance.MUSIC.StopCutsceneMusic();
        }
    }

    /// <summary>
    /// The box's own transform is passed as both actor and conversant.
    /// </summary>
    void ConvEntry(int entry)
    {
        DialogueManager.StartConversation(targetConversation, transform, transform, entry);
    }

    [Button("Validate Spirit")]
    public void ValidateSpirit()
    {
        // Scheduled before the count check, so loot appears two seconds after every call, even
        // when too few spirits are complete.
        Invoke("SpawnLoot", 2f);

        int count = 0;
        for (int i = 0; i < linkedSpirits.Length; i++)
        {
            if (linkedSpirits[i].spiritIsComplete) count++;
        }

        if (count < requiredSpirits)
        {
            return;
        }

        ActivationPossibleTrigger.OnUse();
        // The localized completion template is filled with this box's localized keyword as its
        // first format argument.
        string msg = string.Format(PlayerGlobalData.Instance.spiritboxKeywords.GetField("spiritbox.done").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID), 
            PlayerGlobalData.Instance.spiritboxKeywords.GetField(SpiritBoxTextTableKey).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID));

        StartCoroutine(delayedAlert(msg));

        PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.TrackQuest(LinkedQuest);
        PlayerGlobalData.Instance.UIMANAGER.gameView.mainQuestTracker.Resume();

        BoxPin.PinData.SetState(PinData.State.On);
        BoxPin.PinData.SetInteractable(false);
        BoxPin.PinData.SetSelectable(true);
        BoxPin.PinData.DisplayNotification = true;
    }

    IEnumerator delayedAlert(string s)
    {
        // Real time is used so the 0.8 second delay ignores time scale; the alert then stays up
        // for 5 seconds.
        yield return new WaitForSecondsRealtime(0.8f);
        DialogueManager.ShowAlert(s, 5f);
    }

    public void SpawnLoot()
    {
        Instantiate(EnergyTreasure, EnergyLootPosition, Quaternion.identity);
    }

    /// <summary>
    /// Sets only the flag and trigger; the pin is updated later by FinalRewardClaimed or on
    /// restore.
    /// </summary>
    public double CompleteBox()
    {
        CompleteBoxTrigger.OnUse();
        isComplete = true;
        return 0;
    }

    /// <summary>
    /// Finishes the box, moves the pin to Complete without a notification, unlocks hats and saves
    /// at once.
    /// </summary>
    public double FinalRewardClaimed()
    {
        FinishedBoxTrigger.OnUse();
        isFinished = true;
        BoxPin.PinData.SetState(PinData.State.Complete);
        BoxPin.PinData.SetInteractable(false);
        BoxPin.PinData.SetSelectable(true);
        BoxPin.PinData.DisplayNotification = false;
        UnlockHats();
        PlayerGlobalData.Instance.SaveData(); //Force save in case the player crashes
        return 0;
    }

    #region Feed Methods
    [Button("feed seq")]
    public void StartFeedSequence(int requiredEnergy)
    {
        // Zone music is paused only for the wake-up feed, while the box is still off.
        if (!isOn) PlayerGlobalData.Instance.MUSIC.PauseZoneMusic();

        StartCoroutine(FeedSequence(requiredEnergy));
    }

    public void OnEnergyGiven()
    {
    }

    /// <summary>
    /// Undoes the feed setup, then replaces the running conversation with the stop-feed entry of
    /// SpiritBoxConvers in continue mode; energy already given is not returned.
    /// </summary>
    public void CancelFeedSequence()
    {
        _collider.enabled = true;
        Destroy(_energycollectfx);
        PlayerGlobalData.Instance.UIMANAGER.gameView.HideInteractButton();
        PlayerGlobalData.Instance.UIMANAGER.gameView.CloseFeedSequence();
        DialogueManager.PlaySequence("SetContinueMode(true)");
        DialogueManager.StopConversation();
        DialogueManager.StartConversation(SpiritBoxConvers, transform, transform, ConversID_StopFeed);
    }

    public void ValidateFeedSequence()
    {
        _collider.enabled = true;
        PlayerGlobalData.Instance.UIMANAGER.gameView.EnergyContainerSetVisibility(false);
        // The message sent depends on isOn, so a running sequence waiting on one of the two names
        // continues: the tracking feed on an active box, or the wake-up feed.
        if (isOn)
        {
            Sequencer.Message("ValidateFeedTrackSequence");
        }
        else
        {
            Sequencer.Message("ValidateFeedSequence");

        }
    }
    #endregion


    /// <summary>
    /// Stores the read value plus one: the postfix increment inside the call passes the current
    /// value, then changes only the local.
    /// </summary>
    public void AddKibblinCount()
    {
        int count = DialogueLua.GetVariable(KibblinCountVar).AsInt;
        count++;
        DialogueLua.SetVariable(KibblinCountVar, count++);
    }


    /// <summary>
    /// Called both on claiming the final reward and on every conversation from story flag 6 onward,
    /// so the same hat list can be unlocked more than once.
    /// </summary>
    public void UnlockHats()
    {
        PlayerGlobalData.Instance.HATS.UnlockHats(hatsToUnlock);
    }

}
