/*
 * Runs a fetch minigame where three characters ask for materials one at a time and the player
 * picks one of three shocked objects. StartMinigame resets the step, blocks interaction with the
 * characters and starts RequestSequence. RequestSequence spawns the requested prefab for the
 * current step and two random junk prefabs, shows a localized request bubble, walks the characters
 * to the pile and back, then lays the objects out in shuffled slots. The first shock to reach
 * OnMatShocked locks input and hands off to ReceiveMatSeq, which grades the pick, clears the
 * objects and either asks again or, after four correct picks, starts the closing conversation.
 * CancelMinigame and WinMinigame restore the shock radius, re-enable interaction and remove the
 * pause handlers.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using UnityEngine;

public class Minigame_AntennaConstruction : Minigame
{
    /// <summary>
    /// Pool for the two decoy objects of each request, drawn independently, so both decoys can come
    /// from the same prefab.
    /// </summary>
    public GameObject[] JunkPrefabs;
    /// <summary>
    /// Indexed by _currentStep, so entry n is the correct object for request n.
    /// </summary>
    public GameObject[] RequestMaterialsList;
    /// <summary>
    /// The one object of the current trio that counts as a correct pick; OnMatShocked compares the
    /// shocked target against it.
    /// </summary>
    private EletrickTarget _currentRequestedMaterial;
    /// <summary>
    /// Count of correct picks so far. It picks the prefab and the text keys, and reaching 4 ends
    /// the game.
    /// </summary>
    private int _currentStep;
    public EletrickTarget _requestedIngredient;

    /// <summary>
    /// Dialogue entry passed to StartConversationAtEntry once the fourth correct pick is graded.
    /// </summary>
    [FoldoutGroup("Request bubble")]
    public int RequestCompleteDialogueEntry;
    [FoldoutGroup("Request bubble")]
    public TMPro.TextMeshProUGUI TMP_RequestText;
    [FoldoutGroup("Request bubble")]
    public GameObject RequestTextBubble;
    [FoldoutGroup("Request bubble")]
    public CanvasGroup RequestTextBubbleGroup;
    /// <summary>
    /// Looked up with the keys "antennaconstruct.&lt;step&gt;",
    /// "antennaconstruct.good.&lt;step&gt;" and "antennaconstruct.bad".
    /// </summary>
    [FoldoutGroup("Request bubble")]
    public TextTable alertTable;
    [FoldoutGroup("Request bubble")]
    [FoldoutGroup("refs")]
    public Transform TablePos;
    /// <summary>
    /// Where each character runs to search. The first position is also where all three objects
    /// spawn, hidden, before they are moved to their slots.
    /// </summary>
    [FoldoutGroup("refs")]
    public Transform PileSearchPos_kiplanque;
    [FoldoutGroup("refs")]
    public Transform PileSearchPos_kitrouve;
    [FoldoutGroup("refs")]
    public Transform PileSearchPos_kicache;
    /// <summary>
    /// Spots the characters return to before the objects appear.
    /// </summary>
    [FoldoutGroup("refs")]
    public Transform KidsPresentPos_kiplanque;
    [FoldoutGroup("refs")]
    public Transform KidsPresentPos_kitrouve;
    [FoldoutGroup("refs")]
    public Transform KidsPresentPos_kicache;
    /// <summary>
    /// The three slots the objects are shuffled into.
    /// </summary>
    [FoldoutGroup("refs")]
    public Transform objPos_kiplanque;
    [FoldoutGroup("refs")]
    public Transform objPos_kitrouve;
    [FoldoutGroup("refs")]
    public Transform objPos_kicache;
    [FoldoutGroup("refs")]
    public SpiritFragment Kiplanque;
    [FoldoutGroup("refs")]
    public MinigameActor Kitrouve;
    [FoldoutGroup("refs")]
    public MinigameActor Kicache;

    [FoldoutGroup("refs")]
    public GameObject VFX_objDisappear;
    /// <summary>
    /// Three reusable copies of VFX_objDisappear, one per target, created once in StartMinigame and
    /// re-triggered rather than re-instantiated.
    /// </summary>
    private GameObject vfx1;
    private GameObject vfx2;
    private GameObject vfx3;

    // Fonction à appeler quand le jeu est mis en pause pour couper le dialog.
    public void OnPause()
    {
        // Records whether the bubble was showing so OnResume only brings back a bubble that was
        // visible at pause time.
        statusBeforePause = RequestTextBubble.activeInHierarchy;
        RequestTextBubble.SetActive(false);
        RequestTextBubbleGroup.alpha = 0;
    }

    public void OnResume()
    {
        // The bubble was hidden with alpha 0, so it is faded back in rather than just activated.
        if (statusBeforePause)
        {
            RequestTextBubble.SetActive(true);
            RequestTextBubbleGroup.DOFade(1, 0.5f);
        }
    }

    [SoundGroup]
    public string OKsound;
    [SoundGroup]
    public string Failsound;

	[SoundGroup]
	public string KidsHappy;
	[SoundGroup]
	public string KidsSad;
    /// <summary>
    /// Runs one request: it spawns the trio, shows the text, plays the search animation, then
    /// reveals the objects. Interaction with _SpiritFragment stays off throughout. Input opens only
    /// in its last statement.
    /// </summary>
    public IEnumerator RequestSequence()
    {
        _SpiritFragment.usable.enabled = false;
        yield return  new WaitForSeconds(0.5f);
        // The requested object keeps its prefab rotation, while the decoys below get a random
        // rotation.
        GameObject go = Instantiate(RequestMaterialsList[_currentStep], PileSearchPos_kiplanque.transform.position, RequestMaterialsList[_currentStep].transform.rotation);
        E_target1 = go.GetComponent<EletrickTarget>();
        E_target1.onShocked += OnMatShocked;
        _currentRequestedMaterial = E_target1;
        go.SetActive(false);

        GameObject go2 = Instantiate(JunkPrefabs[UnityEngine.Random.Range(0,JunkPrefabs.Length)], PileSearchPos_kiplanque.transform.position, Random.rotation);
        E_target2 = go2.GetComponent<EletrickTarget>();
        E_target2.onShocked += OnMatShocked;
        go2.SetActive(false);

        GameObject go3 = Instantiate(JunkPrefabs[UnityEngine.Random.Range(0,JunkPrefabs.Length)], PileSearchPos_kiplanque.transform.position, Random.rotation);
        E_target3 = go3.GetComponent<EletrickTarget>();
        E_target3.onShocked += OnMatShocked;
        go3.SetActive(false);

        // For example, at step 2 this reads "antennaconstruct.2" in the player's language.
        var alertText = alertTable.GetField("antennaconstruct."+_currentStep);
        string returnText = alertText.GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID); 
        // Turning the bubble off and back on at alpha 0 restarts it cleanly even if a previous
        // fade was still running.
        RequestTextBubble.SetActive(false);
        RequestTextBubbleGroup.alpha = 0;
        RequestTextBubble.SetActive(true);
        RequestTextBubbleGroup.DOFade(1, 0.5f);
        TMP_RequestText.text = FormattedText.Parse(returnText).text;

        yield return new WaitForSeconds(1.2f);
        // Snaps any unfinished tween from the previous round to its end so the new LookAt and move
        // start from settled transforms.
        Kiplanque.transform.DOComplete();
        Kicache.transform.DOComplete();
        Kitrouve.transform.DOComplete();
        
        Kiplanque.transform.DOLookAt(PileSearchPos_kiplanque.position, 0.1f);
        Kicache.transform.DOLookAt(PileSearchPos_kicache.position, 0.1f);
        Kitrouve.transform.DOLookAt(PileSearchPos_kitrouve.position, 0.1f);
        yield return new WaitForSeconds(0.1f);
        // Each character gets its own duration between 0.8 and 1.2 s, so they arrive at slightly
        // different times.
        Kiplanque.transform.DOMove(PileSearchPos_kiplanque.position, Random.Range(0.8f, 1.2f));
        Kicache.transform.DOMove(PileSearchPos_kicache.position, Random.Range(0.8f, 1.2f));
        Kitrouve.transform.DOMove(PileSearchPos_kitrouve.position, Random.Range(0.8f, 1.2f));
        Kiplanque._kibblinAnimationController.StartRun();
        Kicache.kibblinAnimationController.StartRun();
        Kitrouve.kibblinAnimationController.StartRun();

        // Thinking starts at 0.9 s, possibly before a slower character has arrived; the DOComplete
        // after the next wait (1.9 s total) snaps any of them still moving.
        yield return new WaitForSeconds(0.9f);
        Kiplanque._kibblinAnimationController.Thinking();
        Kicache.kibblinAnimationController.Thinking();
        Kitrouve.kibblinAnimationController.Thinking();
        yield return new WaitForSeconds(1);
        
        Kiplanque._kibblinAnimationController.Idle();
        Kicache.kibblinAnimationController.Idle();
        Kitrouve.kibblinAnimationController.Idle();
        Kiplanque.transform.DOComplete();
        Kicache.transform.DOComplete();
        Kitrouve.transform.DOComplete();
        
        Kiplanque.transform.DOLookAt(KidsPresentPos_kiplanque.position, 0.1f);
        Kicache.transform.DOLookAt(KidsPresentPos_kicache.position, 0.1f);
        Kitrouve.transform.DOLookAt(KidsPresentPos_kitrouve.position, 0.1f);
        yield return new WaitForSeconds(0.1f);
        Kiplanque.transform.DOMove(KidsPresentPos_kiplanque.position, Random.Range(0.8f, 1.2f));
        Kicache.transform.DOMove(KidsPresentPos_kicache.position, Random.Range(0.8f, 1.2f));
        Kitrouve.transform.DOMove(KidsPresentPos_kitrouve.position, Random.Range(0.8f, 1.2f));
        Kiplanque._kibblinAnimationController.StartRun();
        Kicache.kibblinAnimationController.StartRun();
        Kitrouve.kibblinAnimationController.StartRun();

        // A return move can last up to 1.2 s, so this DOComplete may cut the last 0.2 s and jump
        // the character to its spot.
        yield return new WaitForSeconds(1);
        Kiplanque.transform.DOComplete();
        Kicache.transform.DOComplete();
        Kitrouve.transform.DOComplete();

        Kiplanque._kibblinAnimationController.Idle();
        Kicache.kibblinAnimationController.Idle();
        Kitrouve.kibblinAnimationController.Idle();
        
        // Zero duration makes all three face the player at once.
        Kiplanque.transform.DOLookAt(_player.transform.position, 0);
        Kicache.transform.DOLookAt(_player.transform.position, 0);
        Kitrouve.transform.DOLookAt(_player.transform.position, 0);

        // Shuffles the three slots: each target takes a random remaining slot, which is then
        // removed.
        List<Vector3> objP = new List<Vector3>();
        objP.Add(objPos_kiplanque.position);
        objP.Add(objPos_kitrouve.position);
        objP.Add(objPos_kicache.position);

        // rand pour mélanger les positions
        int rand = Random.Range(0, objP.Count);
        // Random.Range with int bounds excludes the maximum, so this picks 0 to 2. For example,
        // rand 1 puts the requested object at the second slot and leaves the first and third for
        // the decoys.
        E_target1.transform.position = objP[rand];
        // On supprime la position déja attribuée
        objP.RemoveAt(rand);
        rand = Random.Range(0, objP.Count);
        E_target2.transform.position = objP[rand];
        // On supprime la position déja attribuée
        objP.RemoveAt(rand);
        rand = Random.Range(0, objP.Count);
        // Only one slot remains here, so rand is always 0.
        E_target3.transform.position = objP[rand];

        // Objects start at zero scale and pop in with an overshoot ease as they are activated.
        E_target1.transform.localScale = Vector3.zero;
        E_target2.transform.localScale = Vector3.zero;
        E_target3.transform.localScale = Vector3.zero;
        E_target1.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
        E_target2.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
        E_target3.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
        E_target1.gameObject.SetActive(true);
        E_target2.gameObject.SetActive(true);
        E_target3.gameObject.SetActive(true);
        // Opens input; OnMatShocked ignores shocks until this is set.
        canReceiveMats = true;
    }

    /// <summary>
    /// Unhooks and destroys the current trio and clears every reference, so E_target1 being null
    /// marks a gap between rounds.
    /// </summary>
    public void DestroyMats()
    {
        E_target1.onShocked -= OnMatShocked;
        E_target2.onShocked -= OnMatShocked;
        E_target3.onShocked -= OnMatShocked;
        Destroy(E_target1.gameObject);
        Destroy(E_target2.gameObject);
        Destroy(E_target3.gameObject);
        // CancelMinigame relies on these nulls to skip destruction when no trio exists.
        E_target1 = null;
        E_target2 = null;
        E_target3 = null;
        _currentRequestedMaterial = null;
    }
    
    /// <summary>
    /// Gate for OnMatShocked: set back to true only at the end of RequestSequence, so only the
    /// first shock of a round counts.
    /// </summary>
    private bool canReceiveMats = true;
    /// <summary>
    /// A fixed value written back to the player on cancel and win; it is not read from the player
    /// before StartMinigame changes it.
    /// </summary>
    float initPlayerShockRadius = 0.15f;
    public void OnMatShocked(EletrickTarget t)
    {
        // Later shocks of the same round, including ones during the grading sequence, are dropped
        // here.
        if(canReceiveMats == false) return;
        _SpiritFragment.usable.enabled = false;
        canReceiveMats = false;
        // Whichever target was shocked, the other two shrink away with their own effect copy
        // played at their position.
        if (t == E_target1)
        {
            E_target2.transform.DOScale(0, 0.5f).SetEase(Ease.InBack);
            vfx2.transform.position = E_target2.transform.position;
            // Deactivating then activating restarts the effect even if it is still active from an
            // earlier round.
            vfx2.gameObject.SetActive(false);
            vfx2.gameObject.SetActive(true);
            E_target3.transform.DOScale(0, 0.5f).SetEase(Ease.InBack);
            vfx3.transform.position = E_target3.transform.position;
            vfx3.gameObject.SetActive(false);
            vfx3.gameObject.SetActive(true);
        }
        if (t == E_target2)
        {
            E_target1.transform.DOScale(0, 0.5f).SetEase(Ease.InBack);
            vfx1.transform.position = E_target1.transform.position;
            vfx1.gameObject.SetActive(false);
            vfx1.gameObject.SetActive(true);
            E_target3.transform.DOScale(0, 0.5f).SetEase(Ease.InBack);
            vfx3.transform.position = E_target3.transform.position;
            vfx3.gameObject.SetActive(false);
            vfx3.gameObject.SetActive(true);
        }
        if (t == E_target3)
        {
            E_target1.transform.DOScale(0, 0.5f).SetEase(Ease.InBack);
            vfx1.transform.position = E_target1.transform.position;
            vfx1.gameObject.SetActive(false);
            vfx1.gameObject.SetActive(true);
            E_target2.transform.DOScale(0, 0.5f).SetEase(Ease.InBack);
            vfx2.transform.position = E_target2.transform.position;
            vfx2.gameObject.SetActive(false);
            vfx2.gameObject.SetActive(true);
        }

        // Grading depends only on identity with _currentRequestedMaterial, not on which slot the
        // object landed in.
        if (t == _currentRequestedMaterial)
        {
            StartCoroutine(ReceiveMatSeq(true, t));
        }
        else
        {
            StartCoroutine(ReceiveMatSeq(false, t));
        }
    }
    /// <summary>
    /// The current trio; E_target1 always holds the requested object, though its slot is random.
    /// </summary>
    EletrickTarget E_target1;
    EletrickTarget E_target2;
    EletrickTarget E_target3;
    /// <summary>
    /// Grades a pick over about 4 s: 2 s for the object to fly to the table, then 2 s of feedback
    /// text. It then either advances, retries the same step, or finishes.
    /// </summary>
    public IEnumerator ReceiveMatSeq( bool good, EletrickTarget t)
    {
        RequestTextBubble.SetActive(false);
        RequestTextBubbleGroup.alpha = 0;
        _SpiritFragment.usable.enabled = false;
        // Finishes the pop-in scale if the pick came early, so the shrink starts from full size.
        t.transform.DOComplete();
        t.transform.parent = null;
        t.transform.DOScale(0,1.5f).SetEase(Ease.InExpo);
        t.transform.DOJump(TablePos.position, Random.Range(0.1f,0.25f), 1, 1.5f);
        // The object for step index 2 gets no emission flash.
        if (_currentStep != 2)
        {
            // Accessing .material gives this renderer its own material copy, so the flash only
            // tints this object.
            var mat = t.GetComponentInChildren<MeshRenderer>().material;
            mat.SetColor("_EmissionColor", PlayerGlobalData.Instance.PLAYER.MouseElectrickColor);
            mat.DOColor(Color.black, "_EmissionColor", 0.75f);
        }
        // Covers the 1.5 s jump and shrink plus a short pause before feedback.
        yield return new WaitForSeconds(2f);
        
		string returnText = "";
		if (good)
        {
            var alertText = alertTable.GetField("antennaconstruct.good."+_currentStep);
            returnText = alertText.GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
            Kicache.kibblinAnimationController.Idea();
            Kitrouve.kibblinAnimationController.Idea();
            Kiplanque._kibblinAnimationController.Idea();
			MasterAudio.PlaySoundAndForget(KidsHappy, 0.5f);
			MasterAudio.PlaySoundAndForget(OKsound);
        }
        else
        {
            // Every wrong pick uses the same text, whatever the step.
            var alertText = alertTable.GetField("antennaconstruct.bad");
            returnText = alertText.GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
            Kicache.kibblinAnimationController.IdleSad();
            Kitrouve.kibblinAnimationController.IdleSad();
            Kiplanque._kibblinAnimationController.IdleSad();
	
			MasterAudio.PlaySoundAndForget(KidsSad, 0.5f);
            MasterAudio.PlaySoundAndForget(Failsound);
        }

        RequestTextBubble.SetActive(true);
        RequestTextBubbleGroup.DOFade(1, 0.5f);
        TMP_RequestText.text = FormattedText.Parse(returnText).text;
        yield return new WaitForSeconds(2f);
        RequestTextBubble.SetActive(false);
        // A wrong pick leaves _currentStep unchanged, so the same material is requested again with
        // new decoys and a new layout.
        if (good)
        {
            _currentStep += 1;
            // The step goes from 3 to 4 on the fourth correct pick, which ends the game regardless
            // of RequestMaterialsList length.
            if (_currentStep >= 4)
            {
                PlayerGlobalData.Instance.MUSIC.PauseCutsceneMusic();
                _SpiritFragment.StartConversationAtEntry(RequestCompleteDialogueEntry);
                DestroyMats();
                
                // Stops this sequence and any other running sequence, so no further request starts
                // after completion.
                StopAllCoroutines();
            }
            else
            {
                // The old trio must be destroyed before RequestSequence overwrites the E_target
                // fields with new objects.
                DestroyMats();
                StartCoroutine(RequestSequence());
            }
        }
        else
        {
            DestroyMats();
            StartCoroutine(RequestSequence());
        }
    }

    /// <summary>
    /// Order matters: the coroutine runs synchronously up to its first 0.5 s wait, so the effect
    /// copies below already exist before any object can be shocked.
    /// </summary>
    public override void StartMinigame()
    {
        base.StartMinigame();
        _SpiritFragment._kibblinAnimationController.ResetTransform();
        _currentStep = 0;
        // Shrinks the player's melee shock reach for the game; CancelMinigame and WinMinigame set
        // it back to initPlayerShockRadius.
        PlayerGlobalData.Instance.PLAYER.ShockMeleeRadius = 0.1f;
        StartCoroutine(RequestSequence());
        // For example, with five materials listed this shows "0/5".
        UpdateMinigameObjective(_currentStep+"/"+RequestMaterialsList.Length);

        // The null checks keep the same three effect objects across restarts instead of creating
        // new ones each time.
        if (vfx1 == null)
        {
            vfx1 = Instantiate(VFX_objDisappear);
        }
        if (vfx2 == null)
        {
            vfx2 = Instantiate(VFX_objDisappear);
        }
        if (vfx3 == null)
        {
            vfx3 = Instantiate(VFX_objDisappear);
        }
        vfx1.SetActive(false);
        vfx2.SetActive(false);
        vfx3.SetActive(false);

        // Blocks interaction with all four characters during the game; cancel and win turn it back
        // on.
        _SpiritFragment.usable.enabled = false;
        Kiplanque.usable.enabled = false;
        Kitrouve._usable.enabled = false;
        Kicache._usable.enabled = false;

        // Paired with the unsubscriptions in CancelMinigame and WinMinigame; starting twice
        // without either would run the handlers twice.
        PlayerGlobalData.Instance.UIMANAGER.OnPause += OnPause;
        PlayerGlobalData.Instance.UIMANAGER.OnResume += OnResume;
    }

    public override void RestoreMinigameLoad()
    {
        base.RestoreMinigameLoad();
    }

    /// <summary>
    /// Puts the three characters back at their stored start position and rotation; called on cancel
    /// only.
    /// </summary>
    public void ReplaceKids()
    {
        Kicache.transform.position = Kicache.startPosition;
        Kicache.transform.rotation = Kicache.startRotation;
        Kitrouve.transform.position = Kitrouve.startPosition;
        Kitrouve.transform.rotation = Kitrouve.startRotation;
        Kiplanque.transform.position = Kiplanque.startPosition;
        Kiplanque.transform.rotation = Kiplanque.startRotation;
    }

    public override void CancelMinigameRequest()
    {
        base.CancelMinigameRequest();
    }

    /// <summary>
    /// Set by OnPause and read by OnResume.
    /// </summary>
    bool statusBeforePause;
    public override void CancelMinigame()
    {
        // The request and receive sequences stop with the game, so nothing more is asked or spawned.
        StopAllCoroutines();
        // CancelMinigame undoes the setup from StartMinigame in reverse: shock radius, interaction
        // and pause hooks.
        PlayerGlobalData.Instance.PLAYER.ShockMeleeRadius = initPlayerShockRadius;
        _SpiritFragment.usable.enabled = true;
        Kiplanque.usable.enabled = true;
        Kitrouve._usable.enabled = true;
        Kicache._usable.enabled = true;
        base.CancelMinigame();
        PlayerGlobalData.Instance.UIMANAGER.OnPause -= OnPause;
        PlayerGlobalData.Instance.UIMANAGER.OnResume -= OnResume;

        ReplaceKids();
        RequestTextBubble.SetActive(false);
        RequestTextBubbleGroup.alpha = 0;
        // Between a pick and the next request there are no objects to destroy.
        if (E_target1 != null) DestroyMats();
    }

    public override void Resume()
    {
        base.Resume();
    }

    /// <summary>
    /// Restores the same state as CancelMinigame but leaves the characters where they stand and the
    /// current trio in place.
    /// </summary>
    public override void WinMinigame()
    {
        base.WinMinigame();
        PlayerGlobalData.Instance.PLAYER.ShockMeleeRadius = initPlayerShockRadius;
        _SpiritFragment.usable.enabled = true;
        Kiplanque.usable.enabled = true;
        Kitrouve._usable.enabled = true;
        Kicache._usable.enabled = true;
        PlayerGlobalData.Instance.UIMANAGER.OnPause -= OnPause;
        PlayerGlobalData.Instance.UIMANAGER.OnResume -= OnResume;

    }

    public override void OnMinigameExitZone(CollisionEventsListener sourceCol, Collider other)
    {
        base.OnMinigameExitZone(sourceCol, other);
    }
    
    public override void InterruptMinigame()
    {
        base.InterruptMinigame();

    }

    public override void RefreshObjective(string s)
    {
        base.RefreshObjective(s);
    }

    public override void UpdateMinigameObjective(string textToAppend)
    {
        base.UpdateMinigameObjective(textToAppend);
    }

    public override void ReplaceDuringFade()
    {
        base.ReplaceDuringFade();
    }
}
