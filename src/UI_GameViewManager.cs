/*
 * Controls the in-game HUD layer: context button prompts, black bars, the energy counter,
 * notifications, the quest tracker, minigame overlays and the lightbulb and happiness widgets.
 * Awake puts most widgets into a hidden or idle state, and Show re-enables the layer and restores
 * the tracked quest when no zone objective or minigame is using the tracker. The minigame
 * objective and the main quest tracker take turns: showing an objective hides the tracker, and
 * hiding the objective resumes the tracker if a quest is tracked. Most other methods forward to
 * child UI components and complete any running DOTween tween before starting a new one.
 */
using DG.Tweening;
using InControl;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.UnityGUI;
using Sirenix.OdinInspector;

using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class UI_GameViewManager : MonoBehaviour
{
    public PlayerGlobalData _playerGlobalData;
    public GameObject BlackBars;
    public CanvasGroup BlackBarGroup;

    public TextMeshProUGUI InteractButtonText;
    public GameObject InteractButtonContainer;
    public GameObject InteractButton;
    public GameObject TravelButton;
    public GameObject ShockButton;
    public TextMeshProUGUI CancelButtonText;
    public GameObject CancelButton;
    public TextMeshProUGUI SecondInteractButtonText;
    public GameObject SecondInteractButton;
    public GameObject InteractButtonElec;
    public GameObject GenericControls;
    public GameObject LightbulbIndicator;
    public GameObject RadarIndicator;



    /// <summary>
    /// Set by each Show*Button method that opens the interact container and cleared by
    /// HideInteractButton.
    /// </summary>
    public bool showingInteractButton;

    public TextMeshProUGUI EnergyCounterText;
    public GameObject EnergyContainer;

    public UI_Lightbulbs Lightbulbs;
    public UI_Happiness Happiness;
    public Image CamBlock;

    public Animator EnergyAnimator;
    public GameObject photoModeControl;
    public SelectorUseStandardUIElements usePrompt;


    #region NOTIFICATIONS
    public UI_QuestStartEndNotification questStartEndNotification;
    public UI_QuestNotification questNotification;

    public UI_QuestNotification noteJournalNotification;
    public UI_QuestNotification lightbulbUpgradeNotification;

    public CanvasGroup noteJournalPersistentNotif;
    #endregion

    public UI_MinigameObjective minigameObjective;
    public UI_MainQuestTracker mainQuestTracker;
    public UI_KibblinTrackScreen kibblinTrackScreen;

    public GameObject LumionCallUI;
    public bool isShowingZoneObjective;

    public UI_NumberResponseMenu numberMinigame;
    public UI_FeedSequence feedSequence;

    public TextTable textTable_Usable;


    public bool isshowing = false;
    void Awake()
    {
        HideInteractButton();
        questStartEndNotification.Hide();
        questNotification.gameObject.SetActive(false);
        noteJournalNotification.gameObject.SetActive(false);
        lightbulbUpgradeNotification.gameObject.SetActive(false);



        // The black bars are left as they are while a timeline cutscene is running.
        if (_playerGlobalData.currentTimelineCutscene == null)
            HideBlacksBars();

        HideMinigameObjective();
        numberMinigame.Hide();

        kibblinTrackScreen.Hide();

        // Also plays the energy punch and the EnergyGet animation once at startup.
        UpdateEnergyCount();

        feedSequence.Hide();

        Lightbulbs.HideInstant();
        Happiness.HideInstant();

        SetLumionCallUI(false);
        SetLightbulbIndicator(false);
    }
    public void RestoreTrackedQuest()
    {
        // savedTrackedQuest names a Lua variable whose string value is the quest to track. A null
        // or empty value hides the tracker instead.
        string savedquest = DialogueLua.GetVariable(PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.savedTrackedQuest).AsString;
        if (!string.IsNullOrEmpty(savedquest))
        {

            PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.TrackQuest(savedquest);
            _playerGlobalData.UIMANAGER.isTrackingQuest = true;
        
            PlayerGlobalData.Instance.UIMANAGER.gameView.mainQuestTracker.ForceShow();
            PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.ObjectiveMarker.ForceShow();
        }else
        {
            mainQuestTracker.Hide();
        }
    }
    public void Show()
    {
        gameObject.SetActive(true);
        EnergyContainerSetVisibility(true);
        ShowRadarEquipped(PlayerGlobalData.Instance.upg_radar.equipped);
        isshowing = true;
        photoModeControl.SetActive(_playerGlobalData.upg_photo.purchased);

        // The tracked quest is restored only when neither a zone objective nor a minigame is using
        // the tracker slot.
        if(!isShowingZoneObjective && _playerGlobalData.currentMinigame == null)
        {
            RestoreTrackedQuest();
        }   
    }

    public void EnergyContainerSetVisibility(bool b)
    {
        // The container shows only when this is requested, the electric shock power is owned and
        // the game state is Game. Any failed condition forces false.
        if (!_playerGlobalData.pwr_ElectrickShock)
        {
            b = false;
        }
        if (PlayerGlobalData.Instance.GAMESTATE != PlayerGlobalData.GameState.Game)
            b = false;

        EnergyContainer.SetActive(b);
    }

    public void PersistentNoteIconShow()
    {
        // Returning when the icon is already active keeps repeated calls from restarting the fade.
        if (noteJournalPersistentNotif.gameObject.activeInHierarchy)
            return;
        noteJournalPersistentNotif.gameObject.SetActive(true);
        noteJournalPersistentNotif.DOComplete();
        noteJournalPersistentNotif.DOFade(1, 0.5f);
    }

    public void PersistentNoteIconHide()
    {
        // Completing the fade before deactivation leaves the group at the fade's target alpha.
        noteJournalPersistentNotif.DOComplete();
        noteJournalPersistentNotif.gameObject.SetActive(false);
    }
    public void Hide()
    {
        gameObject.SetActive(false);
        isshowing = false;
    }


    #region SHOW CONTROLS



    public void ShowInteractButton(string key)
    {
        // Button labels are localized text-table entries looked up by key.
        InteractButtonText.text = usableTextFromKey(key);
        InteractButton.SetActive(true);
        CancelButton.SetActive(false);
        TravelButton.SetActive(false);
        ShockButton.SetActive(false);
        InteractButtonContainer.SetActive(true);
        showingInteractButton = true;
    }

    public void ShowTravelButton()
    {

        TravelButton.SetActive(true);
        InteractButton.SetActive(false);
        CancelButton.SetActive(false);
        ShockButton.SetActive(false);
        InteractButtonContainer.SetActive(true);
        showingInteractButton = true;
    }

    public void ShowCancelButton(string key)
    {
        // TravelButton, SecondInteractButton and InteractButtonElec keep their current state here.
        InteractButton.SetActive(false);
        ShockButton.SetActive(false);
        CancelButtonText.text = usableTextFromKey(key);
        CancelButton.SetActive(true);
        InteractButtonContainer.SetActive(true);
        showingInteractButton = true;
    }

    public void ShowCamBlock()
    {
        // Pop-in: finish the earlier tweens, start grey at alpha 0 and 75% scale, then scale to
        // full size with an OutBack overshoot over 0.45 s while fading in over 0.4 s.
        CamBlock.transform.DOComplete();
        CamBlock.DOComplete();
        CamBlock.color = new Color(0.5f, 0.5f, 0.5f, 0);
        CamBlock.transform.localScale = Vector3.one *0.75f;
        CamBlock.gameObject.SetActive(true);
        CamBlock.transform.DOScale(Vector3.one, 0.45f).SetEase(Ease.OutBack);
        CamBlock.DOFade(1, 0.4f);
    }

    public void HideCamBlock()
    {
        CamBlock.gameObject.SetActive(false);
    }

    public void ShowElekButton()
    {
        // Swaps the interact button for the electric one and leaves the cancel and travel buttons
        // untouched.
        ShockButton.SetActive(false);
        InteractButton.SetActive(false);
        InteractButtonElec.SetActive(true);
        InteractButtonContainer.SetActive(true);
        showingInteractButton = true;
    }


    public void ShowDoubleInteractButton(string key1, string key2)
    {
        // Both labels come from the same text table, and the cancel, travel and electric buttons
        // are left as they are.
        ShockButton.SetActive(false);
        InteractButtonText.text = usableTextFromKey ( key1);
        InteractButton.SetActive(true);

        SecondInteractButtonText.text = usableTextFromKey ( key2);
        SecondInteractButton.SetActive(true);
        InteractButtonContainer.SetActive(true);
        showingInteractButton = true;
    }


    /// <summary>
    /// Odin Inspector buttons expose these notification triggers in the editor, and the methods are
    /// also public.
    /// </summary>
    [Button("test quest notif")]
    public void TriggerQuestNotification()
    {
        questNotification.Show();
        _playerGlobalData.UIMANAGER.pauseView.ForceQuestView();
    }
    [Button("test quest lightbulb")]
    public void TriggerLightbulbUpgradeNotification()
    {
        lightbulbUpgradeNotification.Show();
    }
    [Button("test quest journal")]
    public void TriggerNoteJournalNotification()
    {
        noteJournalNotification.Show();
        _playerGlobalData.SaveData();
        _playerGlobalData.UIMANAGER.pauseView.ForceNoteView();
    }

    #endregion

    public void HideInteractButton()
    {
        // Only the container reference is checked before the other buttons are disabled.
        if (InteractButtonContainer == null)
            return;
        InteractButtonContainer.SetActive(false);
        SecondInteractButton.SetActive(false);
        InteractButtonElec.SetActive(false);
        InteractButton.SetActive(false);
        CancelButton.SetActive(false);
        TravelButton.SetActive(false);
        ShockButton.SetActive(false);
        showingInteractButton = false;
    }

    public void ShowShockButton()
    {
        ShockButton.SetActive(true);
        TravelButton.SetActive(false);
        InteractButton.SetActive(false);
        CancelButton.SetActive(false);
        InteractButtonContainer.SetActive(true);
        showingInteractButton = true;
    }

    public void ShowUsableControls()
    {
        usePrompt.ShowControls();
    }

    public void HideUsableControls()
    {
        usePrompt.HideControls();
    }

    #region BLACKBARS
    public void ShowBlackBars()
    {
        // Generic controls stay hidden while the bars are up and come back with HideBlacksBars.
        GenericControls.SetActive(false);
        BlackBars.SetActive(true);
        // Completing any running fade before setting alpha to 1 stops a FadeOutBlackBars tween
        // from lowering it afterwards.
        BlackBarGroup.DOComplete();
        BlackBarGroup.alpha = 1;
    }

    public void HideBlacksBars()
    {
        BlackBars.SetActive(false);
        GenericControls.SetActive(true);
    }

    public void FadeOutBlackBars()
    {
        BlackBarGroup.DOComplete();
        // Fades the alpha to 0 over 1.5 s but leaves BlackBars active, so HideBlacksBars is still
        // needed to deactivate it.
        BlackBarGroup.DOFade(0, 1.5f);
    }

    #endregion
    public void UpdateEnergyCount()
    {
        EnergyCounterText.text = _playerGlobalData.ENERGY.ToString();
        // After the previous flash and punch are completed, the text flashes yellow back to white
        // over 0.5 s and its scale punches on unscaled time, so repeated gains restart the effect.
        EnergyCounterText.transform.DOComplete();
        EnergyCounterText.DOComplete();
        EnergyCounterText.color = Color.yellow;
        EnergyCounterText.DOColor( Color.white, 0.5f);
        EnergyCounterText.transform.DOPunchScale(Vector3.one * 0.15f, 0.15f, 1, 1f).SetUpdate(true);
        EnergyAnimator.Play("EnergyGet");
    }

    /// <summary>
    /// Updates the text only, with no flash, punch or animation.
    /// </summary>
    public void UpdateEnergyCountNoAnim()
    {
        EnergyCounterText.text = _playerGlobalData.ENERGY.ToString();
    }
    public void ResumeMainQuestTracker()
    {
        // The tracker doesn't resume when the tracking text is force-hidden, during a minigame, or
        // when no quest is tracked.
        if (PlayerGlobalData.Instance.UIMANAGER.forceHideQuestTrackingText)
            return;

        if (_playerGlobalData.currentMinigame == null)
        {
            if (_playerGlobalData.UIMANAGER.isTrackingQuest)
            {
                mainQuestTracker.Resume();
            }
        }
    }

    public void HideMainQuestTracker()
    {
        mainQuestTracker.Hide();
    }

    #region MINIGAME_OBEJCTIVE APIS
    public void ShowMinigameObjective(string KeyTitle, string KeyObjective, bool hideProgress, bool showCancel)
    {
        // The objective takes the quest tracker's place on screen, and HideMinigameObjective
        // brings the tracker back.
        minigameObjective.Show(KeyTitle, KeyObjective, hideProgress, showCancel);
        if (_playerGlobalData.UIMANAGER.isTrackingQuest)
        {
            HideMainQuestTracker();
        }
    }

    public void UpdateMinigameObject(string KeyObjective, string textToAppend)
    {
        minigameObjective.UpdateObjective(KeyObjective, textToAppend);
    }
    public void HideMinigameObjective()
    {
        minigameObjective.Hide();
        if (_playerGlobalData.UIMANAGER.isTrackingQuest)
        {
            ResumeMainQuestTracker();
        }
    }

    public void WinMinigame()
    {
        minigameObjective.Win();
    }

    #endregion

    #region NUMBER MINIGAME APIS

    public void ShowNumberMinigame(int awaitedResponse, NumberSelectorType type)
    {
        // numberMinigame.Show returns an IEnumerator, so it runs as a coroutine owned by this
        // component and stops if this object is deactivated.
        StartCoroutine(
        numberMinigame.Show( awaitedResponse, type));
    }

    public void HideNumberMinigame()
    {
        numberMinigame.Hide();
    }

    #endregion


    #region KIBBLIN TRACK SCREEN

    public void ShowKibblinTrackScreen()
    {
        // The track screen opens together with the black bars, which also hide the generic
        // controls. Hiding the screen leaves the bars up.
        ShowBlackBars();
        kibblinTrackScreen.Show();
    }

    public void HideKibblinTrackScreen()
    {
        kibblinTrackScreen.Hide();
    }

    public void UpdateKibblinTrackScreen(string title, KibblinSlotState state)
    {
        kibblinTrackScreen.UpdateText(title, state);
    }

    #endregion


    #region FEED SEQUENCE
    public void ShowFeedSequence(int target)
    {
        // Init resets the counter before the sequence becomes visible.
        feedSequence.Init(target);
        feedSequence.Show();
    }

    public void CloseFeedSequence()
    {
        feedSequence.Hide();
    }

    public void UpdateFeedSequence(int currentCount)
    {
        feedSequence.UpdateCount(currentCount);
    }
    #endregion

    #region Lightbulb_happiess
    public void ShowLightbulbAndHappiness()
    {
        // The counts are refreshed and both widgets shown only when the lightbulb widget isn't
        // already active, so repeated calls don't re-run their show.
        if (!Lightbulbs.isActiveAndEnabled)
        {
            Lightbulbs.RefreshLightbulbCount();
            Lightbulbs.Show();
            Happiness.RefreshHappinessCount();
            Happiness.Show();
        }
    }

    public void SetLightbulbIndicator(bool b)
    {
        LightbulbIndicator.SetActive(b);
    }

    public void ShowRadarEquipped(bool b)
    {
        RadarIndicator.SetActive(b);
    }


    #endregion
    #region MISC
    public void SetLumionCallUI(bool b)
    {
        LumionCallUI.SetActive(b);
    }

    string usableTextFromKey(string s)
    {
        // Looks up the key in textTable_Usable and returns its text for the player's current
        // language ID.
        return  textTable_Usable.GetField(s).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
    }
    #endregion
}
