/*
 * Runs a three-page pause menu in which the note journal, quest and settings pages sit side by
 * side, left to right, and are swapped by horizontal swipes. Show completes pending tweens and
 * hides every page. It then either shows the current tab directly or swipes toward the tab
 * requested through ForceQuestView or ForceNoteView. GoMenuLeft and GoMenuRight change
 * currentPauseTab at once, slide the page rects, fade the header titles and schedule
 * OnPageSwipeComplete after the swipe duration in real time. transitionComplete, which Show
 * subscribes, then enables only the centered page and refreshes dots, titles, icon and arrow
 * buttons. Update turns page and close inputs into these calls, and the unstuck popup closes the
 * menu and sends the player back to spawn.
 */
using System;
using System.Collections;
using DG.Tweening;
using Sirenix.OdinInspector;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_PauseViewManager : MonoBehaviour
{
    /// <summary>
    /// Tab whose page is centered. The swipe methods set it when a swipe starts, not when it ends,
    /// so during the 0.25 s swipe it already names the destination.
    /// </summary>
    public PauseMenuTab currentPauseTab;
    public PlayerGlobalData _playerGlobalData;
    [FoldoutGroup("Views")] public UI_SettingViewManager settingsView;
    [FoldoutGroup("Views")] public UI_NoteJournalViewManager noteJournalView;
    [FoldoutGroup("Views")] public UI_QuestViewManager questView;
    [FoldoutGroup("Dot")] public Color DotOff;
    [FoldoutGroup("Dot")] public Image DotLeft;
    [FoldoutGroup("Dot")] public Image DotCenter;
    [FoldoutGroup("Dot")] public Image DotRight;
    [FoldoutGroup("Header")]     public TextMeshProUGUI tmp_TitleCenter;
    [FoldoutGroup("Header")]     public TextMeshProUGUI tmp_TitleLeft;
    [FoldoutGroup("Header")]     public TextMeshProUGUI tmp_TitleRight;
    [FoldoutGroup("Header")]     public Image img_iconTab;
    [FoldoutGroup("Header")]     public Sprite sprt_quest;
    [FoldoutGroup("Header")]     public Sprite sprt_notes;
    [FoldoutGroup("Header")]     public Sprite sprt_settings;
    [FoldoutGroup("Header")]     public Button btn_goLeft;
    [FoldoutGroup("Header")]     public Button btnGoRight;

    /// <summary>
    /// Rest x positions of the three header titles, captured in Awake. Swipes offset the titles
    /// from these values, and RefreshNames snaps them back to them.
    /// </summary>
    private float _centerTitleX = 0;
    private float _leftTitlex = 0;
    private float _rightTitlex = 0;
    public UI_Manager manager;
    public TextTable tableSettings;
    /// <summary>
    /// Callback run when a swipe's delay ends. Show adds transitionComplete and Hide removes it. A
    /// delegate is immutable, so each swipe passes the list as it stands at that moment to the
    /// Invoke coroutine.
    /// </summary>
    private Action OnPageSwipeComplete;
    /// <summary>
    /// Each read looks up the text table field again for the current LANGUAGE_ID, so the title
    /// follows whatever language is active when it is read.
    /// </summary>
    private string titleQuest => tableSettings.GetField("questjournal").GetTextForLanguage(_playerGlobalData.LANGUAGE_ID);
    private string titleNoteJournal => tableSettings.GetField("notes").GetTextForLanguage(_playerGlobalData.LANGUAGE_ID);
    private string titleSettings => tableSettings.GetField("settings").GetTextForLanguage(_playerGlobalData.LANGUAGE_ID);
    
    public void Awake()
    {
        // Must run before any tween moves the titles, because every later offset and reset is
        // computed from these stored values.
        _centerTitleX = tmp_TitleCenter.rectTransform.anchoredPosition.x;
        _leftTitlex = tmp_TitleLeft.rectTransform.anchoredPosition.x;
        _rightTitlex = tmp_TitleRight.rectTransform.anchoredPosition.x;
        _playerGlobalData.LOCALIZATION.OnLanguageChanged += OnLanguageChangeSettingsLanguage;
    }

    /// <summary>
    /// Writes the same texts as the Settings case of initLocalization, whatever tab is current.
    /// </summary>
    public void OnLanguageChangeSettingsLanguage()
    {
        tmp_TitleRight.text = "";
        tmp_TitleLeft.text = titleQuest;
        tmp_TitleCenter.text = titleSettings;
    }

    public void OnDestroy()
    {
        _playerGlobalData.LOCALIZATION.OnLanguageChanged -= OnLanguageChangeSettingsLanguage;
    }

    public void Show()
    {
        // Blocks Cancel/Close from hiding the menu until Update sees the OpenMenu input no longer
        // held.
        canHide = false;
        initLocalization();
        this.gameObject.SetActive(true);
        questView.Hide();
        settingsView.Hide();
        noteJournalView.Hide();
        canScrollPages = true;
        manager.gameView.questNotification.Hide();
        manager.gameView.noteJournalNotification.Hide();
        manager.gameView.lightbulbUpgradeNotification.Hide();
        UpdateDots();
        // DOComplete jumps any running tween on these targets to its end value, so pages and
        // titles start from settled positions rather than from the middle of a swipe interrupted
        // by an earlier Hide.
        questView.rect.DOComplete();
        settingsView.rect.DOComplete();
        noteJournalView.rect.DOComplete();
        tmp_TitleCenter.DOComplete();
        tmp_TitleLeft.DOComplete();
        tmp_TitleRight.DOComplete();
        tmp_TitleCenter.rectTransform.DOComplete();
        tmp_TitleLeft.rectTransform.DOComplete();
        tmp_TitleRight.rectTransform.DOComplete();
        // Pairs with the removal in Hide; without it a swipe would finish with no dots, titles or
        // page enabling updated.
        OnPageSwipeComplete += transitionComplete;
        // Re-evaluated on each open so that the unstuck label reflects the player's state at that
        // moment.
        CheckIfCanUnstuck();

        // TabToShowOpen stays equal to currentPauseTab after each completed swipe. It differs only
        // after ForceQuestView or ForceNoteView, in which case the menu animates to the requested
        // tab instead of showing it directly.
        if (TabToShowOpen == currentPauseTab)
        {
            switch (currentPauseTab)
            {
                case PauseMenuTab.Quests:
                    questView.enabled = true;
                    settingsView.enabled = false;
                    noteJournalView.enabled = false;
                    questView.Show();
                    break;
                case PauseMenuTab.Settings:
                    questView.enabled = false;
                    settingsView.enabled = true;
                    noteJournalView.enabled = false;
                    settingsView.Show();
                    break;
                case PauseMenuTab.NoteJournal:
                    questView.enabled = false;
                    settingsView.enabled = false;
                    noteJournalView.enabled = true;
                    noteJournalView.Show();
                    break;
            }
        }
        else
        {

            if (TabToShowOpen == PauseMenuTab.Quests)
            {
                if (currentPauseTab == PauseMenuTab.NoteJournal)
                {
                    GoMenuRight();
                    return;
                }
                
                if (currentPauseTab == PauseMenuTab.Settings)
                {
                    GoMenuLeft();
                    return;
                }
            }

            // Example: current tab Settings, target NoteJournal. The tab is first set to Quests so
            // that one GoMenuLeft runs the Quests case, which puts the journal at x 0, quests at
            // 1920 and settings at 3840 in a single swipe. A Settings target has no swipe branch
            // here and reaches the final initLocalization.
            if (TabToShowOpen == PauseMenuTab.NoteJournal)
            {
                if (currentPauseTab == PauseMenuTab.Settings)
                {
                    currentPauseTab = PauseMenuTab.Quests;
                    GoMenuLeft();
                    return;
                }
                else
                {
                    if (currentPauseTab == PauseMenuTab.Quests)
                    {
                        GoMenuLeft();
                        return;
                    }
                }
               
            }

                
           
            
        }
        // Reached only when no swipe was started above; the swipe branches return early and
        // transitionComplete sets the titles when their swipe ends.
        initLocalization();
    }

    /// <summary>
    /// Sets the three header texts for currentPauseTab without animation. An empty string marks the
    /// side with no neighbouring page.
    /// </summary>
    public void initLocalization()
    {
        switch (currentPauseTab)
        {
            case PauseMenuTab.Quests:
                tmp_TitleCenter.text = titleQuest;
                tmp_TitleLeft.text = titleNoteJournal;
                tmp_TitleRight.text = titleSettings;
                break;
            case PauseMenuTab.Settings:
                tmp_TitleCenter.text = titleSettings;
                tmp_TitleLeft.text = titleQuest;
                tmp_TitleRight.text = "";
                break;
            case PauseMenuTab.NoteJournal:
                tmp_TitleCenter.text = titleNoteJournal;
                tmp_TitleLeft.text = "";
                tmp_TitleRight.text = titleQuest;
                break;
        }
    }
    
    public void CheckIfCanUnstuck()
    {
        // && binds tighter than ||, so the dialogue clause is true only when South.RevealDone is
        // false and the story flag is below 3. For example, with the reveal not done, a flag of 2
        // disables unstuck and a flag of 3 does not.
        if (PlayerGlobalData.Instance.PLAYER.isInWire
            || PlayerGlobalData.Instance.PLAYER.OVERRIDEMOVEMENT
            || PlayerGlobalData.Instance.PLAYER.isInSewers 
            || PlayerGlobalData.Instance.PLAYER.isClimbing
            || !DialogueLua.GetVariable("South.RevealDone").AsBool && PlayerGlobalData.Instance.GetStoryFlag() < 3
            || PlayerGlobalData.Instance.UIMANAGER.blockAllMenus 
            || forceDisableUnstuckFeature)
        {
            canDoUnstuck = false;
        }
        else
        {
            canDoUnstuck = true;
        }
        // The unstuck label's GameObject is active exactly when canDoUnstuck is true.
        TMP_UnstuckLabel.gameObject.SetActive(canDoUnstuck);
    }

    /// <summary>
    /// Read only by CheckIfCanUnstuck, so a change takes effect on the next Show.
    /// </summary>
    public bool forceDisableUnstuckFeature = false;
    
    public void Update()
    {
        // Ignores all input while the application is unfocused, while a control rebind is waiting
        // or while a popup is open.
        if (!Application.isFocused)return;
        if (settingsView.rebindController.isWaitingForRebind || manager.isInPopup)
        {
            return;
        }
        
        if (!manager._inPauseTransition)
        {
            // canHide turns true once OpenMenu is released or not held, and it stays true until
            // the next Show.
            if (!_playerGlobalData.PLAYER.PlayerInputs.OpenMenu.IsPressed || _playerGlobalData.PLAYER.PlayerInputs.OpenMenu.WasReleased)
            {
                canHide = true;
            }
            
            
            if (manager.MenuInputs.Cancel.WasPressed || manager.MenuInputs.Close.WasPressed)
            {
                if (canHide)
                {
                    // On the settings page the menu closes only from the top-level sub-view while
                    // settings can interact, so Cancel inside a sub-view is left to the settings
                    // screen.
                    if (currentPauseTab != PauseMenuTab.Settings)
                        manager.HidePause();

                    else
                    {
                        if (settingsView.currentSubView == settingsView.topLevelSubView && settingsView.canInteract)
                        {
                            manager.HidePause();
                        }
                    }
                }
            }


            if (isInTransition == false)
            {
                if (canScrollPages)
                {
                    // IsPressed is true on every frame the input is held, but isInTransition stops
                    // a new swipe until the current one completes. Holding the input therefore
                    // steps one page about every 0.25 s.
                    if (manager.MenuInputs.PageLeft.IsPressed)
                    {
                        GoMenuLeft();
                    }
                    if (manager.MenuInputs.PageRight.IsPressed)
                    {
                        GoMenuRight();
                    }
                }
                
                
            }
            
            
        }
    }

    /// <summary>
    /// Same closing rule as Cancel/Close in Update, but it does not check canHide.
    /// </summary>
    public void ResumeButton()
    {
        if (!manager._inPauseTransition)
        {
           
            if (currentPauseTab != PauseMenuTab.Settings)
                manager.HidePause();

            else
            {
                if (settingsView.currentSubView == settingsView.topLevelSubView && settingsView.canInteract)
                {
                    manager.HidePause();
                }
            }
        }
    }

    public void Hide()
    {
        PlayerGlobalData.Instance.QUALITY.SetMenuQuality(false);
        // Deactivating the GameObject stops coroutines running on this component, so a pending
        // swipe callback never runs. That is why isInTransition is cleared here.
        gameObject.SetActive(false);
        questView.rect.DOComplete();
        settingsView.DOComplete();
        noteJournalView.DOComplete();
        isInTransition = false;
        OnPageSwipeComplete -= transitionComplete;
        settingsView.Hide();
        questView.Hide();
        noteJournalView.Hide();
    }


    /// <summary>
    /// GoMenuLeft checks only canScrollPages, so this click handler adds the isInTransition guard
    /// itself.
    /// </summary>
    public void GoLeftMouseClicked()
    {
        if(isInTransition == false)GoMenuLeft();
    }

    public void GoRightMouseClicked()
    {
        if(isInTransition == false)GoMenuRight();
    }


    /// <summary>
    /// Set true by Show. While false, both swipe methods return before changing anything.
    /// </summary>
    [HideInInspector] public bool canScrollPages = true;
    public bool canDoUnstuck = true;
    /// <summary>
    /// Used both as the tween duration and as the callback delay, so transitionComplete runs as the
    /// slides finish.
    /// </summary>
    private float _pageSwipeSpeed = 0.25f;
    /// <summary>
    /// Moves one page to the left. Pages sit at multiples of 1920 in anchored x; from Quests the
    /// journal slides in to 0, quests to 1920 and settings to 3840. SetUpdate(true) runs the tweens
    /// on unscaled time, so they animate whatever Time.timeScale is.
    /// </summary>
    public void GoMenuLeft()
    {
        if(canScrollPages == false)return;
        
        isInTransition = true;
        switch (currentPauseTab)
        {
            case PauseMenuTab.Quests:
                questView.rect.DOComplete();
                questView.rect.DOAnchorPosX(1920, _pageSwipeSpeed).SetUpdate(true).SetEase(Ease.InOutCubic);
                settingsView.DOComplete();
                settingsView.rect.DOAnchorPosX(1920*2, _pageSwipeSpeed).SetUpdate(true).SetEase(Ease.InOutCubic);
                noteJournalView.rect.DOComplete();
                noteJournalView.rect.DOAnchorPosX(0, _pageSwipeSpeed).SetUpdate(true).SetEase(Ease.InOutCubic);
                currentPauseTab = PauseMenuTab.NoteJournal;
                noteJournalView.Show();
                StartCoroutine(Invoke(OnPageSwipeComplete, _pageSwipeSpeed));
                break;
            case PauseMenuTab.Settings:
                questView.rect.DOComplete();
                questView.rect.DOAnchorPosX(0, _pageSwipeSpeed).SetUpdate(true).SetEase(Ease.InOutCubic);
                settingsView.DOComplete();
                settingsView.rect.DOAnchorPosX(1920, _pageSwipeSpeed).SetUpdate(true).SetEase(Ease.InOutCubic);
                currentPauseTab = PauseMenuTab.Quests;
                StartCoroutine(Invoke(OnPageSwipeComplete, _pageSwipeSpeed));
                questView.Show();
                break;
            // NoteJournal is the leftmost page; the flag is reset and the method returns before
            // any title animation.
            case PauseMenuTab.NoteJournal:
                isInTransition = false;
                return;
            default:
                break;
        }
        tmp_TitleCenter.DOComplete();
        tmp_TitleLeft.DOComplete();
        tmp_TitleRight.DOComplete();
        // Titles fade to 0 and shift 80 units right, following the pages, and RefreshNames later
        // restores them with the new texts.
        tmp_TitleCenter.DOFade(0, _pageSwipeSpeed).SetUpdate(true);
        tmp_TitleLeft.DOFade(0, _pageSwipeSpeed).SetUpdate(true);
        tmp_TitleRight.DOFade(0, _pageSwipeSpeed).SetUpdate(true);
        tmp_TitleCenter.rectTransform.DOAnchorPosX(_centerTitleX+offsetMove, _pageSwipeSpeed).SetUpdate(true);
        tmp_TitleLeft.rectTransform.DOAnchorPosX(_leftTitlex+offsetMove, _pageSwipeSpeed).SetUpdate(true);
        tmp_TitleRight.rectTransform.DOAnchorPosX(_rightTitlex+offsetMove, _pageSwipeSpeed).SetUpdate(true);
        
    }

    /// <summary>
    /// Only records the wish; the next Show reads TabToShowOpen and swipes to it.
    /// </summary>
    public void ForceQuestView()
    {
        TabToShowOpen = PauseMenuTab.Quests;
    }

    public void ForceNoteView()
    {
        TabToShowOpen = PauseMenuTab.NoteJournal;
    }
    
    /// <summary>
    /// Distance in anchored units that the titles drift during a swipe: added when swiping left,
    /// subtracted when swiping right.
    /// </summary>
    private float offsetMove = 80;
    /// <summary>
    /// Mirror of GoMenuLeft. From Quests the settings page slides to 0, quests to -1920 and the
    /// journal to -3840. From NoteJournal, quests slide back to 0 and settings to 1920. Settings is
    /// the rightmost page and returns at once.
    /// </summary>
    public void GoMenuRight()
    {
        if(canScrollPages == false)return;
        
        isInTransition = true;
        switch (currentPauseTab)
        {
            case PauseMenuTab.Quests:
                questView.rect.DOComplete();
                questView.rect.DOAnchorPosX(-1920, _pageSwipeSpeed).SetUpdate(true).SetEase(Ease.InOutCubic);
                settingsView.DOComplete();
                settingsView.rect.DOAnchorPosX(0, _pageSwipeSpeed).SetUpdate(true).SetEase(Ease.InOutCubic);
                noteJournalView.rect.DOComplete();
                noteJournalView.rect.DOAnchorPosX(-1920*2, _pageSwipeSpeed).SetUpdate(true).SetEase(Ease.InOutCubic);
                currentPauseTab = PauseMenuTab.Settings;
                settingsView.Show();
                StartCoroutine(Invoke(OnPageSwipeComplete, _pageSwipeSpeed));
                break;
            case PauseMenuTab.Settings:
                isInTransition = false;
                return;
            case PauseMenuTab.NoteJournal:
                noteJournalView.rect.DOComplete();
                noteJournalView.rect.DOAnchorPosX(-1920, _pageSwipeSpeed).SetUpdate(true).SetEase(Ease.InOutCubic);
                questView.rect.DOComplete();
                questView.rect.DOAnchorPosX(0, _pageSwipeSpeed).SetUpdate(true).SetEase(Ease.InOutCubic);
                settingsView.DOComplete();
                settingsView.rect.DOAnchorPosX(1920, _pageSwipeSpeed).SetUpdate(true).SetEase(Ease.InOutCubic);
                currentPauseTab = PauseMenuTab.Quests;
                StartCoroutine(Invoke(OnPageSwipeComplete, _pageSwipeSpeed));
                questView.Show();
                break;
        }
        tmp_TitleCenter.DOComplete();
        tmp_TitleLeft.DOComplete();
        tmp_TitleRight.DOComplete();
        tmp_TitleCenter.DOFade(0, _pageSwipeSpeed).SetUpdate(true);
        tmp_TitleLeft.DOFade(0, _pageSwipeSpeed).SetUpdate(true);
        tmp_TitleRight.DOFade(0, _pageSwipeSpeed).SetUpdate(true);
        tmp_TitleCenter.rectTransform.DOAnchorPosX(_centerTitleX-offsetMove, _pageSwipeSpeed).SetUpdate(true);
        tmp_TitleLeft.rectTransform.DOAnchorPosX(_leftTitlex-offsetMove, _pageSwipeSpeed).SetUpdate(true);
        tmp_TitleRight.rectTransform.DOAnchorPosX(_rightTitlex-offsetMove, _pageSwipeSpeed).SetUpdate(true);
    }

    /// <summary>
    /// Runs after the swipe delay. Example: after GoMenuRight from Quests the tab is Settings, so
    /// the right dot turns white, the settings icon is shown and the right arrow is hidden because
    /// Settings has no page to its right.
    /// </summary>
    public void transitionComplete()
    {
        isInTransition = false;
        UpdateDots();
        RefreshNames();
        // Keeps TabToShowOpen equal to the shown tab, so the next Show takes the direct branch
        // unless a Force method changes it first.
        TabToShowOpen = currentPauseTab;

        switch (currentPauseTab)
        {
            case PauseMenuTab.Quests:
                questView.enabled = true;
                settingsView.enabled = false;
                noteJournalView.enabled = false;
                settingsView.Hide();
                noteJournalView.Hide();
                img_iconTab.sprite = sprt_quest;
                btn_goLeft.gameObject.SetActive(true);
                btnGoRight.gameObject.SetActive(true);
                break;
            case PauseMenuTab.Settings:
                questView.enabled = false;
                settingsView.enabled = true;
                noteJournalView.enabled = false;
                questView.Hide();
                noteJournalView.Hide();
                img_iconTab.sprite = sprt_settings;
                btn_goLeft.gameObject.SetActive(true);
                btnGoRight.gameObject.SetActive(false);
                break;
            case PauseMenuTab.NoteJournal:
                questView.enabled = false;
                settingsView.enabled = false;
                noteJournalView.enabled = true;
                questView.Hide();
                settingsView.Hide();
                img_iconTab.sprite = sprt_notes;
                btnGoRight.gameObject.SetActive(true);
                btn_goLeft.gameObject.SetActive(false);
                break;
        }
    }


    /// <summary>
    /// Finishes the outgoing fade and slide, then resets every title to alpha 0 at its Awake
    /// position, so the new texts start from a known state. They fade up to alpha 0.1, not to full
    /// opacity.
    /// </summary>
    public void RefreshNames()
    {
        tmp_TitleCenter.DOComplete();
        tmp_TitleLeft.DOComplete();
        tmp_TitleRight.DOComplete();
        tmp_TitleCenter.rectTransform.DOComplete();
        tmp_TitleLeft.rectTransform.DOComplete();
        tmp_TitleRight.rectTransform.DOComplete();
        
        tmp_TitleCenter.alpha = 0;
        tmp_TitleLeft.alpha = 0;
        tmp_TitleRight.alpha = 0;
        tmp_TitleCenter.rectTransform.anchoredPosition = new Vector2(_centerTitleX,  tmp_TitleCenter.rectTransform.anchoredPosition.y) ;
        tmp_TitleLeft.rectTransform.anchoredPosition = new Vector2(_leftTitlex,  tmp_TitleLeft.rectTransform.anchoredPosition.y);
        tmp_TitleRight.rectTransform.anchoredPosition = new Vector2(_rightTitlex,  tmp_TitleRight.rectTransform.anchoredPosition.y);
        
        switch (currentPauseTab)
        {
            case PauseMenuTab.Quests:
                tmp_TitleCenter.text = titleQuest;
                tmp_TitleLeft.text = titleNoteJournal;
                tmp_TitleRight.text = titleSettings;
                break;
            case PauseMenuTab.Settings:
                tmp_TitleCenter.text = titleSettings;
                tmp_TitleLeft.text = titleQuest;
                tmp_TitleRight.text = "";
                break;
            case PauseMenuTab.NoteJournal:
                tmp_TitleCenter.text = titleNoteJournal;
                tmp_TitleLeft.text = "";
                tmp_TitleRight.text = titleQuest;
                break;
        }
        tmp_TitleCenter.DOFade(0.1f, _pageSwipeSpeed).SetUpdate(true);
        tmp_TitleLeft.DOFade(0.1f, _pageSwipeSpeed).SetUpdate(true);
        tmp_TitleRight.DOFade(0.1f, _pageSwipeSpeed).SetUpdate(true);
    }


    /// <summary>
    /// Lights the dot matching the page's place in the row (journal left, quests center, settings
    /// right) and sets the other two to DotOff.
    /// </summary>
    public void UpdateDots()
    {
        switch (currentPauseTab)
        {
            case PauseMenuTab.Quests:
                DotLeft.color = DotOff;
                DotCenter.color = Color.white;
                DotRight.color = DotOff;
                break;
            case PauseMenuTab.Settings:
                DotLeft.color = DotOff;
                DotCenter.color = DotOff;
                DotRight.color = Color.white;
                break;
            case PauseMenuTab.NoteJournal:
                DotLeft.color = Color.white;
                DotCenter.color = DotOff;
                DotRight.color = DotOff;
                break;
        }
    }

    /// <summary>
    /// Waits in real time, so the delay ignores Time.timeScale. The null-conditional call does
    /// nothing when no handler is subscribed, for example when a swipe runs before Show has added
    /// transitionComplete.
    /// </summary>
    public IEnumerator Invoke(Action action, float Delay)
     {
         yield return new WaitForSecondsRealtime(Delay);
         action?.Invoke();
     }

    public void ShowStuckPopUp()
    {
        // Setting isInPopup also makes Update ignore input while the popup is open.
        if (manager.isInPopup)
            return;
        
        manager.isInPopup = true;
        // Both handlers remove both subscriptions, so whichever answer is chosen leaves the popup
        // with no handlers from this menu and a later call does not attach duplicates.
        settingsView.popup.OnAccept += OnStuckPopUpAccept;
        settingsView.popup.OnRefuse += OnStuckPopupRefused;
        settingsView.popup.Show(tableSettings.GetField("unstuck.desc")
            .GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID));
    }


    private void OnStuckPopUpAccept()
    {
        settingsView.popup.OnAccept -= OnStuckPopUpAccept;
        settingsView.popup.OnRefuse -= OnStuckPopupRefused;
        // The pause menu is asked to close before the player is moved.
        manager.HidePause();
        UnstuckSeq();
    }

    private void OnStuckPopupRefused()
    {
        settingsView.popup.OnAccept -= OnStuckPopUpAccept;
        settingsView.popup.OnRefuse -= OnStuckPopupRefused;
    }


    /// <summary>
    /// Blocks player controls under the "Unstuck" key and leaves wall climbing. It force-cancels
    /// the current minigame when its CanBeInterupted is false, and restores Time.timeScale to 1 so
    /// the respawn coroutine runs at normal game speed.
    /// </summary>
    private void UnstuckSeq()
    {
        PlayerGlobalData.Instance.PLAYER.BLOCKCONTROLS("Unstuck");
        if (PlayerGlobalData.Instance.PLAYER.isClimbing)
        {
            PlayerGlobalData.Instance.PLAYER.ForceExitWallClimb();
        }
        if (PlayerGlobalData.Instance.currentMinigame != null)
        {
            if (PlayerGlobalData.Instance.currentMinigame.CanBeInterupted == false)
            {
                PlayerGlobalData.Instance.currentMinigame.ForceCancel();
            }
        }
        Time.timeScale = 1;
        // Started on the player's component, so its lifetime is tied to the player and not to this
        // menu.
        PlayerGlobalData.Instance.PLAYER.StartCoroutine(PlayerGlobalData.Instance.PLAYER.ReplacePlayerToSpawn());
        manager._inPauseTransition = false;
    }


    public GameObject TMP_UnstuckLabel;
    public enum PauseMenuTab
    {
        Quests,
        Settings,
        NoteJournal,
    }

    /// <summary>
    /// True from the start of a swipe until transitionComplete or Hide. It gates the page inputs in
    /// Update and the mouse-click handlers.
    /// </summary>
    private bool isInTransition;
    public bool canHide = false;
    /// <summary>
    /// Tab that Show should end on. It defaults to Quests, the first enum value, and is set by the
    /// Force methods and by transitionComplete.
    /// </summary>
    private PauseMenuTab TabToShowOpen;
}
