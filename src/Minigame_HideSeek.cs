/*
 * Runs a hide-and-seek round: the other actors and the spirit fragment are placed inside a
 * randomly chosen set of props, and the player shocks props to find them. Each prop hit arrives
 * through its OnPropsHit event, which is subscribed when a round starts and removed on cancel,
 * restart, first-round win and final win. While scanning, SearchUpdate runs every 0.2 seconds. It
 * vibrates the pad by closeness to the nearest unfound hider and flashes sparks at one of them.
 * Misses fill UI crosses and request a restart at MaxMisses; finding everyone sets a dialogue
 * variable, and WinFirstRound, StartSecondRound and WinMinigame carry the round sequence.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;
using DG.Tweening;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using InControl;

public class Minigame_HideSeek : Minigame
{
    [Title("Hide and Seek")]
    public MinigameActor[] OtherPlayers;
    /// <summary>
    /// Every hider's transform: OtherPlayers in order, with the spirit fragment appended in the
    /// last slot, so its length is OtherPlayers.Length + 1.
    /// </summary>
    private Transform[] _otherPlayers;
    /// <summary>
    /// Pose of each _otherPlayers entry, captured once in Start and indexed the same way;
    /// ResetSpirits puts the hiders back to it.
    /// </summary>
    private Vector3[] initialsPositions;
    private Quaternion[] initialsRotation;
    public InteractableStaticProp[] HidingPlaces;
    /// <summary>
    /// Each setup must list at least _otherPlayers.Length props, since HideSpirits takes entry i
    /// for hider i; setup1 to setup4 serve round one and setupB1 to setupB4 round two.
    /// </summary>
    [BoxGroup("hiding spots setups")]
    public List<InteractableStaticProp> setup1;
    [BoxGroup("hiding spots setups")]
    public List<InteractableStaticProp> setup2;
    [BoxGroup("hiding spots setups")]
    public List<InteractableStaticProp> setup3;
    [BoxGroup("hiding spots setups")]
    public List<InteractableStaticProp> setup4;
    [BoxGroup("hiding spots setups")]
    public List<InteractableStaticProp> setupB1;
    [BoxGroup("hiding spots setups")]
    public List<InteractableStaticProp> setupB2;
    [BoxGroup("hiding spots setups")]
    public List<InteractableStaticProp> setupB3;
    [BoxGroup("hiding spots setups")]
    public List<InteractableStaticProp> setupB4;
    /// <summary>
    /// Props still holding an unfound hider; entries are removed when found, so vibration and
    /// sparks only point at the rest.
    /// </summary>
    public List<InteractableStaticProp> choosenHidingPlaces = new List<InteractableStaticProp>();
    /// <summary>
    /// Props already hit this round; a second hit on one is ignored, so each prop counts at most
    /// once.
    /// </summary>
    public List<InteractableStaticProp> alreadyCheckedPlaces = new List<InteractableStaticProp>();
    /// <summary>
    /// Also the index of the next cross to fill in BadHit.
    /// </summary>
    public int currentMisses = 0;
    public int MaxMisses = 5;
    public int foundPlayers = 0;

    [BoxGroup("unique UI")]
    public CanvasGroup UI_HideSeek;
    [BoxGroup("unique UI")]
    public GameObject UI_CrossesRoot, UI_CrossPrefab;

    [SerializeField] private GameObject VFX_sparks;
    
    /// <summary>
    /// Seconds left, counted down in 0.2-second SearchUpdate ticks, before the sparks move; a
    /// negative value triggers the next showing.
    /// </summary>
    private float CurrentsparksCooldown;
    private float sparksCooldown = 4.5f;
    /// <summary>
    /// VibrationMaxDistance is compared against a squared distance in SearchUpdate, so 1.3 covers
    /// about 1.14 units of real distance.
    /// </summary>
    [SerializeField] private float VibrationMaxDistance = 1.3f, VibrationMultplier = 0.1f;
    //The crosses that will represent the missed guesses
    private Animator[] crosses;

    public Transform afterFadePlayerPos;
    private bool scanNearBySpirits = false;

    [SerializeField, SoundGroup] string SFX_Fail, SFX_Found;

    public TextTable table;

    /// <summary>
    /// Draws a yellow, half-transparent post and wire sphere at each hiding place when this object
    /// is selected in the editor.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        foreach (var hidingPlace in HidingPlaces)
        {
            Gizmos.color = new Color(1, 1, 0, 0.5F);
            Gizmos.DrawCube(hidingPlace.transform.position, new Vector3(0.1f, 0.5f, 0.1f));              
            Gizmos.DrawWireSphere(hidingPlace.transform.position, 0.25f);
        }
    }

    public override void Start()
    {
        base.Start();
        // Arrays get one extra slot for the spirit fragment; with 3 OtherPlayers, slots 0 to 2
        // hold them and slot 3 holds the fragment.
        _otherPlayers = new Transform[OtherPlayers.Length+1];
        initialsPositions = new Vector3[OtherPlayers.Length + 1];
        initialsRotation = new Quaternion[OtherPlayers.Length + 1];

        for (int i = 0; i < OtherPlayers.Length; i++)
        {
            _otherPlayers[i] = OtherPlayers[i].transform;
        }

        _otherPlayers[OtherPlayers.Length] = _SpiritFragment.transform;

        // Starting poses are recorded here, before any round moves a hider, and are the reference
        // for every later reset.
        for (int i = 0; i < _otherPlayers.Length; i++)
        {
            initialsPositions[i] = _otherPlayers[i].position;
            initialsRotation[i] = _otherPlayers[i].rotation;
        }
        scanNearBySpirits = false;
        HideSparks();
        CancelInvoke("SearchUpdate");
    }

    void HidingPlaces_OnPropsHit(InteractableStaticProp itc)
    {     
        // Only the first hit on a prop counts; repeated hits return before any scoring.
        if (alreadyCheckedPlaces.Contains(itc))
            return;

        alreadyCheckedPlaces.Add(itc);

        if (choosenHidingPlaces.Contains(itc))
        {
            // GoodHit runs before removal so it can still read the prop's hidden object; removing
            // it afterwards stops vibration and sparks from pointing at a found hider.
            GoodHit(itc);
            choosenHidingPlaces.Remove(itc);
        }
        else
            BadHit();

        // Turning conductivity off marks the prop as spent, and HideSparks restarts the spark
        // timer.
        itc.SetLayerConductive(false);
        HideSparks();
    }

    //force stops minigame when leaving the zone
    public override void ForceCancel()
    {
        // SetUpdate(true) runs the fade on unscaled time, so it completes even if Time.timeScale
        // is zero.
        UI_HideSeek.DOFade(0, 0.1f).SetUpdate(true);
        scanNearBySpirits = false;
        CancelInvoke("SearchUpdate");
        HideSparks();
        CancelMinigame();
    }

    public override void CancelMinigame()
    {
        base.CancelMinigame();
        InputManager.ActiveDevice.StopVibration();

        foreach (var hidingPlace in HidingPlaces)
        {
            // Each place gives back its hidden object, resets its state and energy drop, and its
            // animator returns to scaled time after GoodHit may have switched it to unscaled.
            hidingPlace.OnPropsHit -= HidingPlaces_OnPropsHit;
            //ensures no actors are left hidden
            hidingPlace.DetachHiddenObject();
            hidingPlace.ResetState();
            hidingPlace.dropEnergyOnHit = true;
            hidingPlace.animator.updateMode = AnimatorUpdateMode.Normal;
        }

        choosenHidingPlaces.Clear();

        // Restores the shock limits that StartMinigame and StartSecondRound lower to 1 hit and a
        // radius of 0.075.
        PlayerGlobalData.Instance.PLAYER.maxShockHits = 10;
        ResetSpirits();

        // Clears the round flag both in the dialogue database and locally, so the next start
        // begins at round one.
        DialogueLua.SetVariable(RoundVar, false);
        inRoundTwo = false;
        PlayerGlobalData.Instance.PLAYER.ShockMeleeRadius = 0.15f;
    }

    public override void CancelMinigameRequest()
    {
        base.CancelMinigameRequest();
        // Only pauses the search; the props stay subscribed here.
        UI_HideSeek.DOFade(0, 0.2f).SetUpdate(true);
        scanNearBySpirits = false;
        CancelInvoke("SearchUpdate");
        HideSparks();
    }

    public override void RestartMinigame()
    {
        base.RestartMinigame();
        //Unsubscribes to all methods in the delegate
        foreach (var hidingPlace in HidingPlaces)
        {
            hidingPlace.OnPropsHit -= HidingPlaces_OnPropsHit;
        }        
    }

    public override void RestartMinigameRequest()
    {
        base.RestartMinigameRequest();
        // BadHit reaches this when misses hit MaxMisses; after the base request, the scan loop and
        // sparks are halted.
        scanNearBySpirits = false;
        CancelInvoke("SearchUpdate");
        HideSparks();
    }

    public override void Resume()
    {
        base.Resume();
        // Re-enables the scan loop that the pause paths cancelled and fades the UI back in over
        // half a second.
        scanNearBySpirits = true;        
        InvokeRepeating("SearchUpdate", 0f, 0.2f);
        UI_HideSeek.DOFade(1, 0.5f).SetUpdate(true);
    }

    public override void StartMinigame()
    {
        base.StartMinigame();
        // Clears the found-everyone flag from any earlier attempt before hiders are placed.
        DialogueLua.SetVariable("Quest.Kiplanque.FoundEveryone",false);
        inRoundTwo = false;
        DialogueLua.SetVariable(RoundVar, false);
        // Lowers the player's shock to one hit and half the usual melee radius (0.075 against the
        // 0.15 restored on cancel or win).
        PlayerGlobalData.Instance.PLAYER.maxShockHits = 1;
        PlayerGlobalData.Instance.PLAYER.ShockMeleeRadius = 0.075f;
        //resets players
        foreach (var player in OtherPlayers)
        {
            player.kibblinAnimationController.ResetTransform();
            player.ResetActor();
        }
        _SpiritFragment._kibblinAnimationController.ResetTransform();

        foreach (var hidingPlace in HidingPlaces)
        {
            // Subscribed with +=, so each exit path has to remove the handler before the next
            // start, or every hit would be handled twice.
            hidingPlace.OnPropsHit += HidingPlaces_OnPropsHit;
            hidingPlace.SetLayerConductive(true);
            hidingPlace.dropEnergyOnHit = false;
        }

        alreadyCheckedPlaces.Clear();

        currentMisses = 0;
        foundPlayers = 0;
        // true selects from setup1 to setup4.
        HideSpirits(true);        
    }

    /// <summary>
    /// Puts every hider back at its Start pose, active and idle, and stops any prop that is still
    /// ejecting a hider.
    /// </summary>
    private void ResetSpirits()
    {
        for (int i = 0; i < _otherPlayers.Length; i++)
        {
            _otherPlayers[i].position = initialsPositions[i];
            _otherPlayers[i].rotation = initialsRotation[i];
            _otherPlayers[i].gameObject.SetActive(true);
            _otherPlayers[i].gameObject.GetComponentInChildren<KibblinAnimationController>().Idle();

        }

        foreach (var hidingPlace in HidingPlaces)
        {
            hidingPlace.ForceStopEjectSequence();
        }
    }

    #region Hide and Seek
    public void HideSpirits(bool roundOne)
    {
        ResetSpirits();
        // The player is moved to PlayerPosition each time the hiders are placed.
        _player.transform.position = PlayerPosition.position;
        _player.transform.rotation = PlayerPosition.rotation;

        List<InteractableStaticProp> setupToUse = new List<InteractableStaticProp>();
        // Random.value in [0,1] picks one of four setups with equal chance; for example, 0.6 falls
        // in the third band and gives setup3 in round one or setupB3 in round two.
        float rnd = Random.value;

        if (rnd < 0.25f)
        {
            setupToUse = roundOne ? setup1 : setupB1;
        }
        else if (rnd >= 0.25f && rnd < 0.5f)
        {
            setupToUse = roundOne ? setup2 : setupB2;
        }
        else if (rnd >= 0.5f && rnd < 0.75f)
        {
            setupToUse = roundOne ? setup3 : setupB3;
        }
        else
        {
            setupToUse = roundOne ?  setup4 : setupB4;
        }

        // While hiders are hidden, hits on any place drop no energy.
        foreach (var hidingPlace in HidingPlaces)
        {
            hidingPlace.dropEnergyOnHit = false;
        }

        choosenHidingPlaces.Clear();
        // Hider i goes into setupToUse[i], so the fragment, last in _otherPlayers, takes the last
        // slot used.
        for (int i = 0; i < _otherPlayers.Length; i++)
        {
            //this sets them hidden
            setupToUse[i].HideObjectInside(_otherPlayers[i]);
            //sets spark to be shown
            choosenHidingPlaces.Add(setupToUse[i]);
        }
        // Starts the 0.2-second scan with no delay.
        scanNearBySpirits = true;
        InvokeRepeating("SearchUpdate", 0f, 0.2f);
    }

    //shows ui and stuff
    public override void ShowUniqueMinigameUI()
    {
        // Shows the localized alert for 3 seconds, picking the text from the table by the current
        // language ID.
        DialogueManager.ShowAlert(table.GetField("alert.hideseek").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID), 3);
        ShowUI();
    }
    public override void HideUniqueMinigameUI()
    {
        HideUI();
    }

    void GoodHit(InteractableStaticProp itc)
    {
        // Unscaled time lets the prop's animation play regardless of Time.timeScale;
        // CancelMinigame and WinMinigame set it back to Normal.
        itc.animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        MasterAudio.PlaySoundAndForget(SFX_Found);
        foundPlayers++;
        UpdateUI();

        // The hider is moved to the prop's eject start before FoundDialogue pops it out.
        itc.HiddenObject.position = itc.EjectStartPos.position;
        // With 3 other actors plus the fragment, the fourth find sets the flag.
        if (foundPlayers >= _otherPlayers.Length)
        {
            DialogueLua.SetVariable("Quest.Kiplanque.FoundEveryone", true);
        }
        FoundDialogue(itc);
        PlayerGlobalData.Instance.VIBRATION.DoHardVibration();
    }

    public void SearchUpdate()
    {
        // The count check also keeps TryshowSparks from picking from an empty list.
        if (!scanNearBySpirits || choosenHidingPlaces.Count <= 0)
            return;

        // There is no vibration while a conversation is open, such as the one a find starts.
        if (DialogueManager.isConversationActive)
        {
            InputManager.ActiveDevice.StopVibration();
            return;
        }
        // 100 is only a starting value; any hider closer than a squared distance of 100 replaces
        // it.
        float distance = 100;
        foreach (var place in choosenHidingPlaces)
        {
            // The squared distance is used as is, without a square root, both for the nearest
            // choice and for the threshold below.
            float currentDistance = Vector3.SqrMagnitude(place.transform.position - _player.transform.position);
            if (currentDistance < distance)
            {
                distance = currentDistance;
            }
        }

        if (distance < VibrationMaxDistance && PlayerGlobalData.Instance.VIBRATION.doVibration)
        {
            // Strength grows as the player nears. A squared distance of 0.65 with the default 1.3
            // gives 1 - 0.5 = 0.5, and with a multiplier of 0.1 each motor gets 0.05.
            float normalizeDistance = Mathf.Clamp01(1 - distance / VibrationMaxDistance);
            InputManager.ActiveDevice.Vibrate(normalizeDistance * VibrationMultplier, normalizeDistance * VibrationMultplier);
        }
        else
        {
            InputManager.ActiveDevice.StopVibration();
        }

        // The timer loses 0.2 each tick to match the InvokeRepeating interval; once it is below
        // zero, sparks are shown and the timer is reset.
        if (CurrentsparksCooldown >= 0)
        {
            CurrentsparksCooldown -= 0.2f;
        }
        else
        {
            if(inRoundTwo)
            {
                // Round two waits 5.0 to 7.7 seconds between sparks; round one waits 4.3 to 4.7.
                CurrentsparksCooldown = sparksCooldown + UnityEngine.Random.Range(0.5f, 3.2f);
            }
            else
            {
                CurrentsparksCooldown = sparksCooldown + UnityEngine.Random.Range(-0.2f, 0.2f);
            }
            
            TryshowSparks();
        }

    }
    void FoundDialogue(InteractableStaticProp itc)
    {

        // A hidden object with a MinigameActor is one of OtherPlayers; any other object is handled
        // as the spirit fragment, which starts its conversation instead of OnUse. Both branches
        // enable the hider, play its eject-up animation and make its collider solid again.
        if (itc.HiddenObject.GetComponent<MinigameActor>())
        {
            MinigameActor actor = itc.HiddenObject.GetComponent<MinigameActor>();
            actor.OnUse();
            actor.gameObject.SetActive(true);
            actor.kibblinAnimationController.SetUnscaledTime(3);
            actor.kibblinAnimationController.EjectUp();
            actor.MainCollider.isTrigger = false;
            InputManager.ActiveDevice.StopVibration();
        }
        else
        {
            _SpiritFragment.StartConversation();
            _SpiritFragment.gameObject.SetActive(true);
            _SpiritFragment._kibblinAnimationController.SetUnscaledTime(3);
            _SpiritFragment._kibblinAnimationController.EjectUp();
            _SpiritFragment.TriggerCollider.isTrigger = false;
            InputManager.ActiveDevice.StopVibration();
        }
    }

    void BadHit()
    {
        // ResetTrigger before SetTrigger keeps an earlier trigger from lingering. The cross at
        // index currentMisses is filled, then the count moves on; with MaxMisses 5, the fifth miss
        // requests a restart.
        crosses[currentMisses].ResetTrigger("Fill");
        crosses[currentMisses].SetTrigger("Fill");
        currentMisses++;
        MasterAudio.PlaySoundAndForget(SFX_Fail);

        if (currentMisses >= MaxMisses)
        {
            RestartMinigameRequest();
        }
        UpdateUI();
    }

    public void ShowUI()
    {
        // Clears crosses left from an earlier showing before new ones are made; the root check
        // skips the container itself.
        foreach (Transform child in UI_CrossesRoot.transform)
		{
            if(child != UI_CrossesRoot.transform)
            {
                Destroy(child.gameObject);
            }
			
		}
        UI_HideSeek.gameObject.SetActive(true);
        UI_HideSeek.alpha = 1;
        UpdateUI();
        ShowCrosses();        
    }
    private void ShowCrosses()
    {
        // One cross per allowed miss, each parented to UI_CrossesRoot with the prefab's local
        // layout kept (worldPositionStays false).
        crosses = new Animator[MaxMisses];

        for (int i = 0; i < MaxMisses; i++)
        {
            GameObject go = Instantiate(UI_CrossPrefab, UI_CrossesRoot.transform, worldPositionStays: false);
            crosses[i] = go.GetComponent<Animator>();
        }
    }
    public void HideUI()
    {
        if(crosses.Length > 0)
        {
            for (int i = 0; i < crosses.Length; i++)
            {
                Destroy(crosses[i]);
            }
        }
        UI_HideSeek.gameObject.SetActive(false);
    }
    public void UpdateUI()
    {
        // The objective text is found over total hiders, for example "2/4" with three other actors
        // and the fragment.
        UpdateMinigameObjective(foundPlayers.ToString() + "/" + _otherPlayers.Length.ToString());
    }

    public override void UpdateMinigameObjective(string textToAppend)
    {
        base.UpdateMinigameObjective(textToAppend);
    }

    #endregion
 
    public override void ReplaceDuringFade()
    {
        base.ReplaceDuringFade();
        // While the screen is faded, the hiders return to their start poses and the player moves
        // to afterFadePlayerPos.
        ResetSpirits();
        _player.transform.position = afterFadePlayerPos.position;
    }

    public void WinFirstRound()
    {
        // Marks round two in the dialogue database and locally, which lengthens the spark interval
        // in SearchUpdate. It then stops round-one input; handlers are removed so that
        // StartSecondRound's += does not add a second one per place.
        DialogueLua.SetVariable("Quest.Kiplanque.FoundEveryone", false);
        DialogueLua.SetVariable(RoundVar, true);
        inRoundTwo = true;
        HideUI();
        HideSparks();

        foreach (var hidingPlace in HidingPlaces)
        {
            hidingPlace.OnPropsHit -= HidingPlaces_OnPropsHit;
        }

        scanNearBySpirits = false;
        CancelInvoke("SearchUpdate");
        InputManager.ActiveDevice.StopVibration();
    }

    public void StartSecondRound()
    {
        // Calls the base StartMinigame directly, skipping this class's override, which would set
        // the round flag back to false.
        base.StartMinigame();
        DialogueLua.SetVariable("Quest.Kiplanque.FoundEveryone", false);
        DialogueLua.SetVariable(RoundVar, true);

        PlayerGlobalData.Instance.PLAYER.maxShockHits = 1;
        PlayerGlobalData.Instance.PLAYER.ShockMeleeRadius = 0.075f;
        //resets players
        foreach (var player in OtherPlayers)
        {
            player.kibblinAnimationController.ResetTransform();
            player.ResetActor();
        }
        _SpiritFragment._kibblinAnimationController.ResetTransform();

        foreach (var hidingPlace in HidingPlaces)
        {
            hidingPlace.OnPropsHit += HidingPlaces_OnPropsHit;
            hidingPlace.SetLayerConductive(true);
        }

        alreadyCheckedPlaces.Clear();

        currentMisses = 0;
        foundPlayers = 0;
        // false picks from setupB1 to setupB4.
        HideSpirits(false);
    }

    public override void WinMinigame()
    {
        // Restores the props and the player's shock settings to their values outside the minigame
        // before the base win runs.
        HideUI();
        HideSparks();

        foreach (var hidingPlace in HidingPlaces)
        {
            hidingPlace.OnPropsHit -= HidingPlaces_OnPropsHit;
            hidingPlace.dropEnergyOnHit = true;
            hidingPlace.ResetState();
            hidingPlace.animator.updateMode = AnimatorUpdateMode.Normal;
        }

        PlayerGlobalData.Instance.PLAYER.maxShockHits = 10;
        PlayerGlobalData.Instance.PLAYER.ShockMeleeRadius = 0.15f;

        base.WinMinigame();
        scanNearBySpirits = false;
        CancelInvoke("SearchUpdate");
        InputManager.ActiveDevice.StopVibration();
    }

    [BoxGroup("Rounds")]
    [VariablePopup(false)]
    public string RoundVar;
    bool inRoundTwo = false;
    /// <summary>
    /// Turns the spark object off and zeroes the cooldown so the next tick that runs out shows
    /// sparks at a new spot.
    /// </summary>
    void HideSparks()
    {
        VFX_sparks.SetActive(false);
        CurrentsparksCooldown = 0;
    }
    void TryshowSparks()
    {
        // Picks a random unfound hider's prop and places the sparks at its energySpawn; int
        // Random.Range excludes Count, so the index is always valid.
        var randomIndex = choosenHidingPlaces[Random.Range(0, choosenHidingPlaces.Count)].energySpawn; 
        VFX_sparks.transform.position = randomIndex.position;
        VFX_sparks.transform.rotation = randomIndex.rotation;
        // Off, then on, so the effect starts again even if it was already showing.
        VFX_sparks.SetActive(false);
        VFX_sparks.SetActive(true);
    }
}
