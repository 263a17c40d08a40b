/*
 * Exposes game actions to Dialogue System Lua scripts: Awake registers handlers under Lua names,
 * and each handler finds its target only when it is called. Most handlers look up a component
 * (SpiritBox, SpiritFragment, MinigameActor or Minigame) on DialogueManager.currentActor, while
 * the rest go through the PlayerGlobalData singleton and its current minigame, UI manager, notes
 * and achievements. Handlers return a double so the result maps to a Lua number: 0 after the
 * action and -1 when a lookup fails, though Achievement, ForceTracking, TeleportToLumion and
 * SetNoteState return -1 after acting. Quest handlers use a UI manager cached in Start, and
 * several handlers end by saving player data.
 */
using PixelCrushers.DialogueSystem;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;


public class CustomLuaFunctions : MonoBehaviour
{
    /// <summary>
    /// Gates the "LUA :" trace logs in most handlers; Achievement and RefreshObjective log whether
    /// or not it is set.
    /// </summary>
    public bool showDebugInfo;

    /// <summary>
    /// Set in Start and used by ActivateQuest, FinishQuest, ShowQuestNotification and
    /// ShowQuestionNumber, so it is null until Start has run; other handlers read UIMANAGER from
    /// the singleton each time instead.
    /// </summary>
    private UI_Manager uimanager;

    void Awake()
    {
        // The lambda is only inspected to pull out the MethodInfo, never run, and binding to this
        // instance routes every Lua call of the name to this component's method.
        Lua.RegisterFunction("ActivateQuest", this, SymbolExtensions.GetMethodInfo(() => ActivateQuest(string.Empty)));
        Lua.RegisterFunction("FinishQuest", this, SymbolExtensions.GetMethodInfo(() => FinishQuest(string.Empty)));
        Lua.RegisterFunction("ShowQuestNotification", this, SymbolExtensions.GetMethodInfo(() => ShowQuestNotification(string.Empty)));
        // Lua passes numbers as doubles, so numeric parameters are declared double here and cast
        // to int inside the handler.
        Lua.RegisterFunction("SetNoteState", this, SymbolExtensions.GetMethodInfo(() => SetNoteState(0, 0)));
        Lua.RegisterFunction("ForceTracking", this, SymbolExtensions.GetMethodInfo(() => ForceTracking(string.Empty)));
        

        //boxes
        Lua.RegisterFunction("StartSpiritBoxActivationSequence", this, SymbolExtensions.GetMethodInfo(() => StartSpiritBoxActivationSequence()));
        Lua.RegisterFunction("SpiritBoxActivationSequenceDone", this, SymbolExtensions.GetMethodInfo(() => SpiritBoxActivationSequenceDone()));
        Lua.RegisterFunction("EndBoxCompleteSequence", this, SymbolExtensions.GetMethodInfo(() => EndBoxCompleteSequence()));
        Lua.RegisterFunction("EndBoxFinishedSequence", this, SymbolExtensions.GetMethodInfo(() => EndBoxFinishedSequence()));
        //spiritfragment
        Lua.RegisterFunction("EndSpiritFragment", this, SymbolExtensions.GetMethodInfo(() => EndSpiritFragment()));
        //minigame
        Lua.RegisterFunction("StartMinigame", this, SymbolExtensions.GetMethodInfo(() => StartMinigame()));
        Lua.RegisterFunction("CancelMinigame", this, SymbolExtensions.GetMethodInfo(() => CancelMinigame()));
        Lua.RegisterFunction("RestartMinigame", this, SymbolExtensions.GetMethodInfo(() => RestartMinigame()));
        Lua.RegisterFunction("WinMinigame", this, SymbolExtensions.GetMethodInfo(() => WinMinigame()));
        Lua.RegisterFunction("ResumeMinigame", this, SymbolExtensions.GetMethodInfo(() => ResumeMinigame()));
        //minigame guest
        Lua.RegisterFunction("CancelRequestDenied", this, SymbolExtensions.GetMethodInfo(() => CancelRequestDenied()));
        Lua.RegisterFunction("AttachToPlayer", this, SymbolExtensions.GetMethodInfo(() => AttachToPlayer()));
        Lua.RegisterFunction("DetachFromPlayer", this, SymbolExtensions.GetMethodInfo(() => DetachFromPlayer()));
        //minigame number selector
        Lua.RegisterFunction("RepositionDuringFade", this, SymbolExtensions.GetMethodInfo(() => RepositionDuringFade()));
        Lua.RegisterFunction("ShowQuestionNumber", this, SymbolExtensions.GetMethodInfo(() => ShowQuestionNumber(0, 0)));
        Lua.RegisterFunction("RefreshObjective", this, SymbolExtensions.GetMethodInfo(() => RefreshObjective("")));
        //tracking
        Lua.RegisterFunction("LumionRedirectFlow", this, SymbolExtensions.GetMethodInfo(() => LumionRedirectFlow()));

        Lua.RegisterFunction("EnterTrackingMode", this, SymbolExtensions.GetMethodInfo(() => EnterTrackingMode()));
        Lua.RegisterFunction("ExitTrackingMode", this, SymbolExtensions.GetMethodInfo(() => ExitTrackingMode()));
        Lua.RegisterFunction("ForceExitTrackingMode", this, SymbolExtensions.GetMethodInfo(() => ForceExitTrackingMode()));
        Lua.RegisterFunction("ValidateTracking", this, SymbolExtensions.GetMethodInfo(() => ValidateTracking()));
        Lua.RegisterFunction("ValidateTrackingConvEnd", this, SymbolExtensions.GetMethodInfo(() => ValidateTrackingConvEnd()));
        Lua.RegisterFunction("CancelTracking", this, SymbolExtensions.GetMethodInfo(() => CancelTracking()));
        Lua.RegisterFunction("StartFeedBoxSequence", this, SymbolExtensions.GetMethodInfo(() => StartFeedBoxSequence(0)));
        Lua.RegisterFunction("StopFeedBoxSequence", this, SymbolExtensions.GetMethodInfo(() => StopFeedBoxSequence()));
        Lua.RegisterFunction("ShowTrackingUI", this, SymbolExtensions.GetMethodInfo(() => ShowTrackingUI()));
        Lua.RegisterFunction("UpdateEnergy", this, SymbolExtensions.GetMethodInfo(() => UpdateEnergy()));

        Lua.RegisterFunction("DisableKibblin", this, SymbolExtensions.GetMethodInfo(() => DisableKibblin()));
        Lua.RegisterFunction("TeleportToLumion", this, SymbolExtensions.GetMethodInfo(() => TeleportToLumion()));
        Lua.RegisterFunction("CanPurchaseClues", this, SymbolExtensions.GetMethodInfo(() => CanPurchaseClues()));
        Lua.RegisterFunction("Achievement", this, SymbolExtensions.GetMethodInfo(() => Achievement(string.Empty)));
    }
    /// <summary>
    /// Reading the manager in Start rather than Awake means PlayerGlobalData.Instance only has to
    /// be set by the time every object's Awake has finished.
    /// </summary>
    private void Start()
    {
        uimanager = PlayerGlobalData.Instance.UIMANAGER;
    }

    /// <summary>
    /// Unlocks the achievement by key and logs on every call, then returns -1 even though the
    /// unlock was requested.
    /// </summary>
    double Achievement(string key)
    {
        PlayerGlobalData.Instance.ACHIEVEMENTS.UnlockUniqueAchievement(key);
        Debug.Log("Set" + key + "achievement");
        return -1;
    }

    /// <summary>
    /// Forces the pause view's quest objective marker onto the given quest through the singleton's
    /// UI manager, not the cached field.
    /// </summary>
    double ForceTracking(string quest)
    {
        PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.ForceObjectiveMarker(quest);
        return -1;
    }

    /// <summary>
    /// The only handler returning a bool, handing the clue check's result straight to Lua as a
    /// boolean.
    /// </summary>
    bool CanPurchaseClues()
    {
        return PlayerGlobalData.Instance.LIGHTBULBS.CheckIfCluePossible();
    }

    double TeleportToLumion()
    {
        // Always teleports to the same target, the South town zone with the "LUMION_TP" marker.
        PlayerGlobalData.Instance.PLAYER.TeleportPlayerTo(TownZone.South, "LUMION_TP");
        return -1;
    }

    double SetNoteState(double id, double state)
    {
        // The casts truncate toward zero, so a Lua call SetNoteState(3.9, 1.2) sets entry 3 to
        // state 1.
        PlayerGlobalData.Instance.NOTES.SetEntryState((int)id, (int)state);
        return -1;
    }

    //__________________________________BOX

    double StartSpiritBoxActivationSequence()
    {
        // Each SpiritBox handler follows the same steps: an optional log, then -1 when there is no
        // current actor or it has no SpiritBox, else the box call and 0.
        if(showDebugInfo)
        Debug.Log("LUA : StartSpiritBoxActivationSequence()");

        if (DialogueManager.currentActor == null)
            return -1;
        
        SpiritBox spiritBox = DialogueManager.currentActor.GetComponent<SpiritBox>();
        if (spiritBox == null)        
            return -1;
        
        spiritBox.RevealSpiritSequence();
        return 0;
    }

    double SpiritBoxActivationSequenceDone()
    {
        if (showDebugInfo)
            Debug.Log("LUA : SpiritBoxActivationSequenceDone()");

        if (DialogueManager.currentActor == null)
            return -1;

        SpiritBox spiritBox = DialogueManager.currentActor.GetComponent<SpiritBox>();
        if (spiritBox == null)
            return -1;

        // Starts the box music once the reveal begun by StartSpiritBoxActivationSequence is
        // reported done from Lua.
        spiritBox.StartMusic();
        return 0;
    }    

    double EndBoxCompleteSequence()
    {
        if (showDebugInfo)
            Debug.Log("LUA : EndBoxCompleteSequence()");

        if (DialogueManager.currentActor == null)
            return -1;

        SpiritBox spiritBox = DialogueManager.currentActor.GetComponent<SpiritBox>();
        if (spiritBox == null)
            return -1;

        spiritBox.CompleteBox();
        return 0;
    }

    double EndBoxFinishedSequence()
    {
        if (showDebugInfo)
            Debug.Log("LUA : EndBoxFinishedSequence()");

        if (DialogueManager.currentActor == null)
            return -1;

        SpiritBox spiritBox = DialogueManager.currentActor.GetComponent<SpiritBox>();
        if (spiritBox == null)
            return -1;

        spiritBox.FinalRewardClaimed();
        return 0;
    }

    double LumionRedirectFlow()
    {
        if (showDebugInfo)
            Debug.Log("LUA : LumionRedirectFlow()");

        if (DialogueManager.currentActor == null)
            return -1;

        SpiritBox spiritBox = DialogueManager.currentActor.GetComponent<SpiritBox>();
        if (spiritBox == null)
            return -1;

        // Filed under tracking in the registrations, but it acts on the current actor's SpiritBox
        // like the box handlers.
        spiritBox.DoLumionRedirectDialogue();
        return 0;
    }

    //__________________________________ SPIRIT

    double EndSpiritFragment()
    {
        if (showDebugInfo)
            Debug.Log("LUA : EndSpiritFragment()");

        // The lookup has two steps: a SpiritFragment on the current actor, else the SpiritFragment
        // on the ForceActor of a MinigameActor on it; with neither component an error is logged
        // and -1 returned.
        if (DialogueManager.currentActor == null)
        {
            Debug.LogError("wrong actor");
            return -1;
        }

        SpiritFragment spiritFragment = DialogueManager.currentActor.GetComponent<SpiritFragment>();
        if (spiritFragment == null)
        {
            MinigameActor ma = DialogueManager.currentActor.GetComponent<MinigameActor>();
            if(ma != null)
            {
                // This branch lets a conversation run by a minigame participant still reach the
                // fragment it stands for.
                spiritFragment = ma.ForceActor.GetComponent<SpiritFragment>();
            }
            else
            {
                Debug.LogError("wrong actor");
                return -1;
            }      
        }


        spiritFragment.ReturnToBox();
        return 0;
    }


    /// <summary>
    /// Public, unlike the other handlers, and uses the same two-step lookup as EndSpiritFragment
    /// before telling the fragment to disable the Kibblin.
    /// </summary>
    public double DisableKibblin()
    {
        if (showDebugInfo)
            Debug.Log("LUA : EndSpiritFragment()");

        if (DialogueManager.currentActor == null)
        {
            Debug.LogError("wrong actor");
            return -1;
        }

        SpiritFragment spiritFragment = DialogueManager.currentActor.GetComponent<SpiritFragment>();
        if (spiritFragment == null)
        {
            MinigameActor ma = DialogueManager.currentActor.GetComponent<MinigameActor>();
            if (ma != null)
            {
                spiritFragment = ma.ForceActor.GetComponent<SpiritFragment>();
            }
            else
            {
                Debug.LogError("wrong actor");
                return -1;
            }
        }


        spiritFragment.DisableKibblin();
        return 0;
    }

    double StartMinigame()
    {
        if (DialogueManager.currentActor == null)
            return -1;
        
        SpiritFragment spiritFragment;

        // Unity's bool conversion of a component is false when it is missing, so without a
        // SpiritFragment the fragment comes from the MinigameActor's
        // PartOfMinigame._SpiritFragment instead of ForceActor.
        if(!DialogueManager.currentActor.GetComponent<SpiritFragment>())
            spiritFragment = DialogueManager.currentActor.GetComponent<MinigameActor>().PartOfMinigame._SpiritFragment;
        else
            spiritFragment = DialogueManager.currentActor.GetComponent<SpiritFragment>();

        // Still -1 when the minigame's fragment reference is unset.
        if (spiritFragment == null)        
            return -1;
        
        spiritFragment.StartMinigame();

        // Logged after the start call, so the message names the fragment that was started.
        if (showDebugInfo)
            Debug.Log("LUA : StartMinigame(" + spiritFragment + ")");

        return 0;

    }

    double CancelMinigame()
    {
        if (showDebugInfo)
            Debug.Log("LUA : Cancel Minigame");

        // Minigame handlers act on the singleton's currentMinigame, not the conversation actor,
        // and return 0 whether or not a minigame is running.
        if (PlayerGlobalData.Instance.currentMinigame != null)
        {
            PlayerGlobalData.Instance.currentMinigame.CancelMinigame();
        }
        return 0;
    }

    double RestartMinigame()
    {
        if (showDebugInfo)
            Debug.Log("LUA : Restart Minigame");
        if (PlayerGlobalData.Instance.currentMinigame != null)
        {
            PlayerGlobalData.Instance.currentMinigame.RestartMinigame();
        }
        return 0;
    }

    double WinMinigame()
    {
        if (showDebugInfo)
            Debug.Log("LUA : Win Minigame");
        if (PlayerGlobalData.Instance.currentMinigame != null)
        {
            PlayerGlobalData.Instance.currentMinigame.WinMinigame();
        }
        return 0;
    }

    /// <summary>
    /// The string is passed through as the objective to refresh and is logged on every call, with
    /// no showDebugInfo check.
    /// </summary>
    double RefreshObjective(string s)
    {
        Debug.Log("LUA : refresh Minigame [" + s + "]");

        // The running minigame takes priority; only when none is set does the current actor's
        // Minigame component get the refresh.
        if (PlayerGlobalData.Instance.currentMinigame != null)
        {
            PlayerGlobalData.Instance.currentMinigame.RefreshObjective(s);
            return 0;
        }

        // With no running minigame and no actor this still returns 0, while an actor without a
        // Minigame gives -1; for example a conversation with a plain NPC returns -1.
        if (DialogueManager.currentActor == null)
            return 0;

        Minigame miniGame = DialogueManager.currentActor.GetComponent<Minigame>();
        if (miniGame == null)
            return -1;

        miniGame.RefreshObjective(s);
        return 0;
    }

    double RepositionDuringFade()
    {
        if (PlayerGlobalData.Instance.currentMinigame != null)
        {
            // Exposed to Lua as RepositionDuringFade but calls the minigame's ReplaceDuringFade.
            PlayerGlobalData.Instance.currentMinigame.ReplaceDuringFade();
        }
        if (showDebugInfo)
            Debug.Log("LUA : Replace during fade");
        return 0;
    }

    double ResumeMinigame()
    {

        if (showDebugInfo)
            Debug.Log("LUA : Resume Minigame");

        if (PlayerGlobalData.Instance.currentMinigame != null)
        {
            PlayerGlobalData.Instance.currentMinigame.Resume();
        }
        return 0;
    }

    //__________________________________ GUEST

    double CancelRequestDenied()
    {
        if (showDebugInfo)
            Debug.Log("LUA : CancelRequestDenied");

        if (DialogueManager.currentActor == null)
            return -1;

        // Unlike EndSpiritFragment there is no MinigameActor fallback, so only an actor that
        // carries its own SpiritFragment works here.
        SpiritFragment spiritFragment = DialogueManager.currentActor.GetComponent<SpiritFragment>();
        if (spiritFragment == null)
            return -1;

        spiritFragment.replacePlayerAfterCancelRequest();
        return 0;
    }
    //__________________________________ DIALOGUE


    double ActivateQuest(string quest)
    {
        if (showDebugInfo)
            Debug.Log("LUA : Activate quest");

        // Marks both the quest and its entry 1 Active before notifying the UI; unlike FinishQuest,
        // nothing is saved here.
        QuestLog.SetQuestState(quest, QuestState.Active);
        QuestLog.SetQuestEntryState(quest, 1, QuestState.Active);
        uimanager.onQuestActivated(quest);
        return 0;
    }

    double FinishQuest(string quest)
    {
        if(showDebugInfo)
            Debug.Log("LUA : Finish quest");

        // An empty or null name returns 0 without changing quest state, notifying the UI or
        // saving.
        if(quest==null||quest == string.Empty)
        {
            Debug.Log("Finish quest NULL");
            return 0;
        }


        // The state change and UI notification come before Save, so the saved data includes the
        // completed quest.
        QuestLog.SetQuestState(quest, QuestState.Success);
        uimanager.onQuestCompleted(quest);

        Save();

        return 0;
    }

    double ShowQuestNotification(string quest)
    {
        if (showDebugInfo)
            Debug.Log("LUA : show quest notfication");

        // The quest argument is not passed on; the UI shows its notification and the game then
        // saves.
        uimanager.showQuestNotification();
        Save();
        return 0;
    }    

    double AttachToPlayer()
    {
        if (showDebugInfo)
            Debug.Log("LUA : Attach To player");

        if (DialogueManager.currentActor == null)
            return -1;

        SpiritFragment spiritFragment = DialogueManager.currentActor.GetComponent<SpiritFragment>();
        if (spiritFragment == null)
            return -1;

        spiritFragment.AttachToPlayer();
        return 0;
    }

    double DetachFromPlayer()
    {
        if (showDebugInfo)
            Debug.Log("LUA : Detach From player");

        if (DialogueManager.currentActor == null)
            return -1;

        SpiritFragment spiritFragment = DialogueManager.currentActor.GetComponent<SpiritFragment>();
        if (spiritFragment == null)
            return -1;

        spiritFragment.DetachFromPlayer();
        return 0;
    }
    //__________________________________ DIALOGUE NUMBER




    double ShowQuestionNumber(double answer, double type)
    {
        if (showDebugInfo)
            Debug.Log("LUA : Show Question Number");

        // Only type 1 selects threePrice, and any other value, such as 0 or 2, keeps the four
        // selector; the answer is truncated to an int.
        NumberSelectorType numSelect =  NumberSelectorType.four;

        if (type == 1)
        {
            numSelect = NumberSelectorType.threePrice;
        }

        uimanager.gameView.ShowNumberMinigame((int)answer, numSelect);
        return 0;
    }

    //___________________________ TRACKING

    double EnterTrackingMode()
    {
        if (showDebugInfo)
            Debug.Log("LUA : Enter Tracking");

        if (DialogueManager.currentActor == null)
            return -1;

        SpiritBox spiritBox = DialogueManager.currentActor.GetComponent<SpiritBox>();
        if (spiritBox == null)
            return -1;

        // Opens the box's tracking view; unlike the exit handlers it leaves the isInTrackingView
        // flag unchanged.
        spiritBox.trackingView.OnFocus();
        return 0;
    }

    double ExitTrackingMode()
    {
        if (showDebugInfo)
            Debug.Log("LUA : Exit Tracking");

        if (DialogueManager.currentActor == null)
            return -1;

        SpiritBox spiritBox = DialogueManager.currentActor.GetComponent<SpiritBox>();
        if (spiritBox == null)
            return -1;

        // The flag is cleared only after the SpiritBox lookup succeeds, so a -1 return leaves
        // isInTrackingView as it was; ForceExitTrackingMode runs these same steps.
        PlayerGlobalData.Instance.isInTrackingView = false;
        spiritBox.trackingView.OnExit();

        return 0;

    }

    double ForceExitTrackingMode()
    {
        if (showDebugInfo)
            Debug.Log("LUA : Force Exit Tracking");


        if (DialogueManager.currentActor == null)
            return -1;

        SpiritBox spiritBox = DialogueManager.currentActor.GetComponent<SpiritBox>();
        if (spiritBox == null)
            return -1;

        PlayerGlobalData.Instance.isInTrackingView = false;
        spiritBox.trackingView.OnExit();

        return 0;

    }

    double ValidateTracking()
    {
        if (showDebugInfo)
            Debug.Log("LUA : Validate Tracking");


        if (DialogueManager.currentActor == null)
            return -1;

        SpiritBox spiritBox = DialogueManager.currentActor.GetComponent<SpiritBox>();
        if (spiritBox == null)
            return -1;

        // Validation is saved at once, and ValidateTrackingConvEnd and CancelTracking save after
        // their tracking-view calls the same way.
        spiritBox.trackingView.ValidateTrack();
        Save();

        return 0;
    }

    double ValidateTrackingConvEnd()
    {
        if (showDebugInfo)
            Debug.Log("LUA : Validate Tracking conv End");


        if (DialogueManager.currentActor == null)
            return -1;

        SpiritBox spiritBox = DialogueManager.currentActor.GetComponent<SpiritBox>();
        if (spiritBox == null)
            return -1;

        spiritBox.trackingView.ConversationEndAfterTracking();
        Save();
        return 0;
    }

    double CancelTracking()
    {
        if (showDebugInfo)
            Debug.Log("LUA : Cancel Tracking");

        if (DialogueManager.currentActor == null)
            return -1;

        SpiritBox spiritBox = DialogueManager.currentActor.GetComponent<SpiritBox>();
        if (spiritBox == null)
            return -1;

        spiritBox.trackingView.RemoveTracking();
        Save();
        return 0;
    }

    double StartFeedBoxSequence(double requiredEnergy)
    {
        if (showDebugInfo)
            Debug.Log("LUA : Start Box Feed sequence");

        if (DialogueManager.currentActor == null)
            return -1;

        SpiritBox spiritBox = DialogueManager.currentActor.GetComponent<SpiritBox>();
        if (spiritBox == null)
            return -1;

        // The energy amount is truncated, so 2.5 becomes a requirement of 2.
        spiritBox.StartFeedSequence((int)requiredEnergy);

        return 0;
    }

    double StopFeedBoxSequence()
    {
        if (showDebugInfo)
            Debug.Log("LUA : Stop Box Feed sequence");

        if (DialogueManager.currentActor == null)
            return -1;

        SpiritBox spiritBox = DialogueManager.currentActor.GetComponent<SpiritBox>();
        // Only does the SpiritBox lookup, so the result just reports whether the current actor has
        // a box: -1 without one, 0 with one.
        if (spiritBox == null)
            return -1;


        return 0;
    }

    double ShowTrackingUI()
    {
        if (showDebugInfo)
            Debug.Log("LUA : Show Tracking UI");

        // Needs no current actor and always returns 0 after asking the game view for the Kibblin
        // track screen.
        PlayerGlobalData.Instance.UIMANAGER.gameView.ShowKibblinTrackScreen();

        return 0;
    }

    double UpdateEnergy()
    {
        // Returns 0 with no other effect.
        return 0;
    }

    /// <summary>
    /// Shared by FinishQuest, ShowQuestNotification, ValidateTracking, ValidateTrackingConvEnd and
    /// CancelTracking, so each writes player data right after changing quest or tracking state.
    /// </summary>
    void Save()
    {
            PlayerGlobalData.Instance.SaveData();

    }
}
