/*
 * Runs a timed game in which the player shocks the requested ingredient. StartMinigame shows the
 * ingredient targets, subscribes to their onShocked events and schedules RequestIngredient, which
 * picks a random ingredient and count from questions[foundParts], shows the request bubble and
 * starts a 20-second timeout. Shocks arrive in OnIngredientShocked and go to GoodHit or BadHit.
 * Reaching the full count schedules RequestCompleted, while a wrong target or the timeout runs
 * RequestFailed, which clears the current part's finished requests and asks again. After
 * questions[foundParts].requestCounts completed requests, foundParts rises and a conversation
 * starts, and Resume then asks the next request. Scheduling uses Invoke with method-name strings,
 * and CancelInvoke clears every pending call on this component.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using DarkTonic.MasterAudio;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using PixelCrushers;
public class Minigame_Fishing : Minigame
{

   
    public EletrickTarget _requestedIngredient;
    /// <summary>
    /// Ingredient count asked by the current request; GoodHit compares currentIngredientsCount
    /// against it.
    /// </summary>
    public int _currentRequestedCount;
    [SerializeField]public int partsToFind=3;
    public GameObject minigameBlockerObject;
    public int foundParts = 0;
    public FishingQuestion[] questions;
    public int currentIngredientsCount=0;
    public int currentRequestsDone=0;
    [VariablePopup(false)]public string PartsFoundVariable;
    [VariablePopup(false)]public string ingredientCountVariable;
   [VariablePopup(false)] public string requestedIngredientVariable;
    public bool canReceiveIngredients = false;
    /// <summary>
    /// Indexed in parallel with ingredientVariableNamesKeys: the same random index picks the target
    /// here and its name key there, so both arrays need the same order and at least as many targets
    /// as keys.
    /// </summary>
    public EletrickTarget[] EletrickTargetIngredients;
    public string[] ingredientVariableNamesKeys;
    public TextTable extraFieldsTable;
    public TextTable alertTable;
    /// <summary>
    /// Indexed by currentRequestsDone, so it needs one key per request of the question with the
    /// most requests.
    /// </summary>
    public string[] fishingAlertsKeys;
    public string failAlertKey;
    public int RequestCompleteDialogueEntry;
    public TextMeshProUGUI TMP_RequestText;
    public GameObject RequestTextBubble;
    public CanvasGroup RequestTextBubbleGroup;
    public GameObject ThrowPrefab;
    /// <summary>
    /// _startpos is the shocked target's position, where the thrown copy spawns; _endPos is read
    /// once in Start from endPosTr.
    /// </summary>
    Vector3 _startpos;
    Vector3 _endPos;
    public Transform endPosTr;
    private List<int> usedValues = new List<int>();
    public override void Start()
    {
        base.Start();
         _endPos = endPosTr.position;
        DectivateFishingIngredients();
    }
    /// <summary>
    /// Delay between the last correct shock and RequestCompleted, followed by the time a request
    /// may stay unanswered before RequestTimeOver.
    /// </summary>
    float waitTimeBeforeValidate = 1.5f;
    float requestTime = 20f;


    [DarkTonic.MasterAudio.SoundGroup]
    public string OKsound;
    [DarkTonic.MasterAudio.SoundGroup]
    public string Failsound;

    /// <summary>
    /// Remembers whether the request bubble was visible when the pause menu opened, so OnResume
    /// brings it back only in that case.
    /// </summary>
    bool statusBeforePause = false;
    public void OnPause()
    {
        statusBeforePause = RequestTextBubble.activeInHierarchy;
        RequestTextBubble.SetActive(false);
        RequestTextBubbleGroup.alpha = 0;
    }
    public void OnResume()
    { 
        if (statusBeforePause)
        {
            RequestTextBubble.SetActive(true);
            RequestTextBubbleGroup.DOFade(1, 0.5f); 
        }
    }
    public void OnIngredientShocked(EletrickTarget target)
    {
        if (!canReceiveIngredients)
            return;


        _SpiritFragment.usable.enabled = false;
        
        _startpos = target.transform.position;
        // Example: a request for 3 of an ingredient accepts shocks on that target while the count
        // is 0, 1 or 2; a fourth shock on it, or any shock on another target, is a bad hit.
        if (target == _requestedIngredient && currentIngredientsCount < _currentRequestedCount)
        {
            GoodHit();
        }
        else
        {
            BadHit();
        }
    }
    public override void ForceCancel()
    {
        // Pending RequestIngredient, RequestTimeOver or RequestCompleted calls are dropped first,
        // since CancelMinigame does not cancel them itself.
        CancelInvoke();
        CancelMinigame();
    }
    public override void CancelMinigame()
    {
        base.CancelMinigame();
  
       UnsubcribeIngredients();
        DectivateFishingIngredients();
        ResumeNeigbMusic();


        // Restores the shock radius that StartMinigame narrowed to 0.075.
        PlayerGlobalData.Instance.PLAYER.ShockMeleeRadius = 0.15f;
        minigameBlockerObject.gameObject.SetActive(false);
        RequestTextBubble.SetActive(false);
    }

    public override void CancelMinigameRequest()
    {
        CancelInvoke();
        base.CancelMinigameRequest();
    }
    public override void RestartMinigame()
    {
        base.RestartMinigame();
        CancelInvoke();
        UnsubcribeIngredients();
    }

    public override void RestartMinigameRequest()
    {
        base.RestartMinigameRequest();
    }

    public override void Resume()
    {
        Debug.Log("resume fishing");
        base.Resume();
        CancelInvoke();
        // Progress within a part starts over while foundParts is kept, so the next request reads
        // the following question.
        currentIngredientsCount = 0;
        currentRequestsDone = 0;
        Invoke("RequestIngredient", 0.75f);
        RestartMusic();
    }

    public override void StartMinigame()
    {
        base.StartMinigame();

        ActivateFishingIngredients();
        _SpiritFragment._kibblinAnimationController.ResetTransform();
        SubscribeIngredients();
        foundParts = 0;
        currentRequestsDone = 0;
        currentIngredientsCount = 0;
        Invoke("RequestIngredient", 1f);
        UpdateMinigameObjective(foundParts.ToString() + "/" + partsToFind.ToString());
        // Narrower melee shock radius while the game runs; cancel and win set it back to 0.15.
        PlayerGlobalData.Instance.PLAYER.ShockMeleeRadius = 0.075f;
        minigameBlockerObject.gameObject.SetActive(true);
    }


    [Button("ask ingredient")]
    public void RequestIngredient()
    {
        // questions needs an entry for every foundParts value reached before the game is won.
        FishingQuestion question = questions[foundParts];

        int randomIngredientIndex = getRandomIngredientIndex();
        // The int overload of Random.Range excludes its maximum: minIngredients 2 and
        // maxIngredients 4 give 2 or 3, and equal bounds always give that value.
        _currentRequestedCount = UnityEngine.Random.Range(question.minIngredients, question.maxIngredients);
        _requestedIngredient = EletrickTargetIngredients[(randomIngredientIndex)];
        DialogueLua.SetVariable(ingredientCountVariable, _currentRequestedCount);

        string field = extraFieldsTable.GetField(ingredientVariableNamesKeys[randomIngredientIndex]).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);

        DialogueLua.SetVariable(requestedIngredientVariable, field);

       string text = alertTable.GetField(fishingAlertsKeys[currentRequestsDone]).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);


        // Hiding and re-showing at zero alpha restarts the fade even when the bubble is already on
        // screen.
        RequestTextBubble.SetActive(false);
        RequestTextBubbleGroup.alpha = 0;
        RequestTextBubble.SetActive(true);
        RequestTextBubbleGroup.DOFade(1f, 0.5f);
        TMP_RequestText.text = PixelCrushers.DialogueSystem.FormattedText.Parse(text).text;
        canReceiveIngredients = true;
        // Timeout for this request; GoodHit and BadHit cancel it through CancelInvoke.
        Invoke("RequestTimeOver", requestTime);
    }


    public int getRandomIngredientIndex()
    {
        // The history resets once it holds five indices, or every key when there are fewer, so the
        // loop below always finds an unused index.
        if (usedValues.Count > 4 || usedValues.Count >= ingredientVariableNamesKeys.Length)
        {
            usedValues = new List<int>();
        }

        // With three keys the history fills after three requests and is cleared on the fourth
        // call, so the fourth index can equal the third.
        int randomindex = UnityEngine.Random.Range(0, ingredientVariableNamesKeys.Length);
        while (usedValues.Contains(randomindex))
        {
            randomindex = UnityEngine.Random.Range(0, ingredientVariableNamesKeys.Length);
        }
        usedValues.Add(randomindex);
        return randomindex;

    }

    public void RequestCompleted()
    {
         currentRequestsDone++;
         currentIngredientsCount = 0;
         // As after a failure, nothing counts until the next request is asked.
         canReceiveIngredients = false;

        // Example: with requestCounts 3, the third completion raises foundParts from 0 to 1. When
        // a part is done no new request is scheduled here; Resume schedules the next one.
        if (currentRequestsDone >= questions[foundParts].requestCounts)
        {
            foundParts++;
            UpdateMinigameObjective(foundParts.ToString() + "/" + partsToFind.ToString());
            DialogueLua.SetVariable(PartsFoundVariable, foundParts);
            RequestTextBubbleGroup.DOFade(0, 0.1f);
            _SpiritFragment.StartConversationAtEntry(RequestCompleteDialogueEntry);
            return;
        }

        
        MasterAudio.PlaySoundAndForget(OKsound, 1f, 1f, 0.5f);
        Invoke("RequestIngredient", 0.5f);

    }

    public void RequestFailed()
    {
        currentIngredientsCount = 0;
        // A failure loses the current part's completed requests but not foundParts.
        currentRequestsDone = 0;

        canReceiveIngredients = false;

        string text = alertTable.GetField(failAlertKey).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
        RequestTextBubble.SetActive(false);
        RequestTextBubbleGroup.alpha = 0;
        RequestTextBubble.SetActive(true);
        RequestTextBubbleGroup.DOFade(1f, 0.5f);
        TMP_RequestText.text = PixelCrushers.DialogueSystem.FormattedText.Parse(text).text;
        MasterAudio.PlaySoundAndForget(Failsound, 1f, 1f, 0.5f);
        // The fail alert stays for 3.5 seconds before RequestIngredient replaces the bubble text.
        Invoke("RequestIngredient", 3.5f);

    }

    public void RequestTimeOver()
    {

         RequestFailed();
    }


    public void GoodHit()
    {
        // Cancels the request timeout on each correct shock, so after the first one the request no
        // longer times out.
        CancelInvoke();
        currentIngredientsCount++;
        // The thrown copy jumps from the shocked target to _endPos while spinning and shrinking
        // over about a second, and is destroyed after two.
        var a = Instantiate(ThrowPrefab, _startpos, Quaternion.identity);

        a.transform.DOJump(_endPos, UnityEngine.Random.Range(0.35f, 0.5f), 1, UnityEngine.Random.Range(0.7f,1f), false);
        a.transform.DOShakeRotation(1f, 90, 10, 90);
        a.transform.DOScale(0.01f, 1).SetEase(Ease.InCubic);
        Destroy(a, 2);

        if (currentIngredientsCount == _currentRequestedCount)
        {
            // Until RequestCompleted runs, canReceiveIngredients stays true, so another shock in
            // that 1.5-second window is a bad hit whose CancelInvoke drops the pending completion.
            Invoke("RequestCompleted", waitTimeBeforeValidate);
        }
    }

    public void BadHit()
    {
        // Stops the timeout first so RequestFailed does not run a second time from it.
        CancelInvoke();
        RequestFailed();
    }

    public override void UpdateMinigameObjective(string textToAppend)
    {
        base.UpdateMinigameObjective(textToAppend);
    }
    public override void ReplaceDuringFade()
    {
        base.ReplaceDuringFade();

        _player.transform.position = PlayerPosition.position;
    }
    public override void WinMinigame()
    {
        _SpiritFragment.usable.enabled = true;
        UnsubcribeIngredients();
        base.WinMinigame();

        DectivateFishingIngredients();
        PlayerGlobalData.Instance.PLAYER.ShockMeleeRadius = 0.15f;
        minigameBlockerObject.gameObject.SetActive(false);

    }


    //abonnement a l'event de choc des ingrédients
    public void SubscribeIngredients()
    {
        for (int i = 0; i < EletrickTargetIngredients.Length; i++)
        {
            EletrickTargetIngredients[i].onShocked += OnIngredientShocked;
        }
        // Each call adds one more handler per event, so every call needs a matching
        // UnsubcribeIngredients.
        PlayerGlobalData.Instance.UIMANAGER.OnPause += OnPause;
        PlayerGlobalData.Instance.UIMANAGER.OnResume += OnResume;
    }

    //désabonnement a l'event de choc des ingrédients
    public void UnsubcribeIngredients()
    {
        for (int i = 0; i < EletrickTargetIngredients.Length; i++)
        {
            EletrickTargetIngredients[i].onShocked -= OnIngredientShocked;
        }
        PlayerGlobalData.Instance.UIMANAGER.OnPause -= OnPause;
        PlayerGlobalData.Instance.UIMANAGER.OnResume -= OnResume;
    }

    public void ActivateFishingIngredients()
    {
        for (int i = 0; i < EletrickTargetIngredients.Length; i++)
        {
            EletrickTargetIngredients[i].gameObject.SetActive(true);
        }
        // Starting the game also pauses the zone music; CancelMinigame resumes it through
        // ResumeNeigbMusic.
        PlayerGlobalData.Instance.MUSIC.PauseZoneMusic();

    }
    public void DectivateFishingIngredients()
    {
        for (int i = 0; i < EletrickTargetIngredients.Length; i++)
        {
            EletrickTargetIngredients[i].gameObject.SetActive(false);
        }
    }

}
