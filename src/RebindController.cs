/*
 * Runs the controls-remapping screen, with a controller tab and a keyboard-and-mouse tab. A row
 * calls StartRebind, which gives an InControl action the listen options of the active tab and
 * starts listening; OnBindingFound then rejects, cancels, offers a swap popup for, or accepts each
 * captured input. Accepted inputs reach OnBindingsChanged and swaps reach FinalizeSwap, and both
 * update prompts before EndRebind clears the shared rebind and swap state. The waiting flags and
 * canRebind block tab changes and new rebinds while one is pending. Changed bindings are saved to
 * the game settings when the screen is disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine.UI;
using UnityEngine;
using PixelCrushers;
using TMPro;
using DG.Tweening;
using Sirenix.OdinInspector;
using InControl;

public class RebindController : MonoBehaviour
{
    #region Inspector

    /// <summary>
    /// The two tabs of the screen. The value picks which listen options are used, which binding
    /// family is cleared and which prompt updater runs during a rebind.
    /// </summary>
    public enum RebindSubScreen
    {
        Controller,
        Keyboard
    }

    /// <summary>
    /// Set on enable from the active input device and changed only through ChangeMode. ChangeMode's
    /// early return relies on this holding the tab currently shown.
    /// </summary>
    [BoxGroup("subscreen")] public RebindSubScreen currentSubScreen;

    [BoxGroup("subscreen"), SerializeField] private CanvasGroup contentGroup;
    [BoxGroup("subscreen"), SerializeField] private TextMeshProUGUI titleController, titleKeyboard;
    [BoxGroup("subscreen"), SerializeField] private Image KbdModeHighlight, controllerModeHighlight;
    [BoxGroup("subscreen"), SerializeField] private Color selectOff, selectOn, titleOff;
    [BoxGroup("subscreen"), SerializeField] private GameObject bgTitle, Header;

    /// <summary>
    /// Settings view that owns the description text, the alert and the popup, plus the outer menu
    /// manager whose isInPopup flag and MenuInputs this class reads.
    /// </summary>
    [SerializeField] private UI_SettingViewManager manager;
    /// <summary>
    /// One entry per remappable row. Its bindData links the row to a RebindableActions value, a
    /// context and remap permissions, and most loops here refresh or reset every entry.
    /// </summary>
    [SerializeField] private List<SettingMenuOption_Rebind> rebinds = new List<SettingMenuOption_Rebind>();
    [SerializeField] private UI_SettingsSubview controlsSubview;
    /// <summary>
    /// Seconds of unscaled time, after enabling or after any rebind ends, before StartRebind
    /// accepts a new request; WaitforInitDelay enforces it through canRebind.
    /// </summary>
    private float initDelay = 0.25f;

    [SerializeField] private Color descColorWaiting;
    [SerializeField] private Color descColorNormal;

    /// <summary>
    /// Localized text source. Every alert, popup text and the waiting description is looked up here
    /// by key and shown in PlayerGlobalData.Instance.LANGUAGE_ID.
    /// </summary>
    [SerializeField] private TextTable remapTable;

    #endregion Inspector

    /// <summary>
    /// Row being remapped. It is set in StartRebind and cleared in EndRebind, so it is null
    /// whenever no rebind is pending.
    /// </summary>
    [NonSerialized] public SettingMenuOption_Rebind currentRebindOption = null;
    /// <summary>
    /// True from StartRebind until EndRebind. While it is set, Update and the tab buttons ignore
    /// tab switching and StartRebind refuses a second rebind.
    /// </summary>
    [NonSerialized] public bool isWaitingForRebind = false;

    /// <summary>
    /// True while the swap popup awaits an answer. It stays set alongside isWaitingForRebind until
    /// EndRebind clears both.
    /// </summary>
    [NonSerialized] public bool isWaitingForSwapConfirmation = false;
    /// <summary>
    /// The listening action and its row data. OnBindingFound and OnBindingsChanged read them, and
    /// EndRebind uses the action to unsubscribe before nulling both.
    /// </summary>
    private PlayerAction _actionBeingRebinded = null;
    private GameBindData _dataBeingRebinded = null;
    /// <summary>
    /// Controller buttons that ConvertToGenericBinding folds into LeftCommand.
    /// </summary>
    private List<InputControlType> selectButtons = new List<InputControlType>();

    /// <summary>
    /// Controller inputs that isLegalBinding refuses. The list is filled in initializeRebind and
    /// emptied in OnDisable.
    /// </summary>
    private List<InputControlType> forbiddenControllersButtons = new List<InputControlType>();
    /// <summary>
    /// False until initializeRebind runs. OnDisable resets it so the next OnEnable rebuilds the
    /// lists and resubscribes the listen-option callbacks.
    /// </summary>
    private bool init = false;
    private BindingListenOptions listenOptionControllers, listenOptionKeyboard;
    /// <summary>
    /// Description text shown before the rebind started; EndRebind restores it.
    /// </summary>
    private string prevDesc = "";
    /// <summary>
    /// Gate for StartRebind. It is cleared on enable and after each rebind, then raised again by
    /// WaitforInitDelay.
    /// </summary>
    private bool canRebind = false;

    /// <summary>
    /// Shortcuts to shared objects. Each read goes through PlayerGlobalData.Instance or the
    /// manager, so the result reflects whatever those hold at call time.
    /// </summary>
    private GamePromptsController promptsController
    {
        get { return PlayerGlobalData.Instance.PROMPTS; }
    }

    private CharacterActionsSet playerActionSet
    {
        get { return PlayerGlobalData.Instance.PLAYER.PlayerInputs; }
    }

    private MenuActionsSet menuActionSet
    {
        // Menu actions live on the outer manager, separate from the player actions, so a menu
        // binding and a gameplay binding can use the same input.
        get { return manager.manager.MenuInputs; }
    }

    // INIT /////////////////////////////////////////////////////////////////////////////////////////////////

    private void initializeRebind()
    {
        // Builds both listen option sets and the button lists once. The controller set takes only
        // pad input, and the keyboard set takes only keys, modifiers and mouse.
        listenOptionControllers = new BindingListenOptions();
        listenOptionControllers.IncludeControllers = true;
        listenOptionControllers.IncludeUnknownControllers = true;

        // Non-standard and unknown controllers are accepted so pads without a known profile can
        // still be remapped. Bindings from known devices are still checked against the forbidden list.
        listenOptionControllers.IncludeNonStandardControls = true;
        
        // Keys and mouse are left to the keyboard set, so in the Controller tab only pad input
        // reaches OnBindingFound.
        listenOptionControllers.IncludeMouseButtons = false;
        listenOptionControllers.IncludeKeys = false;

        // With UnsetDuplicateBindingsOnSet off, InControl does not strip the input from other
        // actions on its own. OnBindingFound looks for such conflicts itself and offers a swap.
        listenOptionControllers.UnsetDuplicateBindingsOnSet = false;
        listenOptionControllers.AllowDuplicateBindingsPerSet = false;

        // Both sets share the same handlers, so OnBindingFound tells the tabs apart through
        // currentSubScreen rather than through the options that fired.
        listenOptionControllers.OnBindingFound += OnBindingFound;
        listenOptionControllers.OnBindingRejected += OnBindingRejected;

        listenOptionKeyboard = new BindingListenOptions();
        listenOptionKeyboard.IncludeControllers = false;

        // Lets a modifier such as Shift or Ctrl be bound on its own rather than only together with
        // another key.
        listenOptionKeyboard.IncludeModifiersAsFirstClassKeys = true;
        listenOptionKeyboard.IncludeUnknownControllers = false;
        listenOptionKeyboard.IncludeNonStandardControls = false;

        // Mouse buttons and the wheel are allowed here, but OnBindingFound still refuses them for
        // menu-context actions.
        listenOptionKeyboard.IncludeMouseButtons = true;
        listenOptionKeyboard.IncludeMouseScrollWheel = true;
        listenOptionKeyboard.IncludeKeys = true;

        listenOptionKeyboard.UnsetDuplicateBindingsOnSet = false;
        listenOptionKeyboard.AllowDuplicateBindingsPerSet = false;

        listenOptionKeyboard.OnBindingFound += OnBindingFound;
        listenOptionKeyboard.OnBindingRejected += OnBindingRejected;

        // Platform variants of the select-style button; see ConvertToGenericBinding.
        selectButtons.Add(InputControlType.Select);
        selectButtons.Add(InputControlType.Minus);
        selectButtons.Add(InputControlType.Share);
        selectButtons.Add(InputControlType.Back);
        selectButtons.Add(InputControlType.View);

        // Both sticks are refused in all four directions, as are the system and special buttons
        // and the SL/SR side buttons below.
        forbiddenControllersButtons.Add(InputControlType.LeftStickLeft);
        forbiddenControllersButtons.Add(InputControlType.LeftStickRight);
        forbiddenControllersButtons.Add(InputControlType.LeftStickUp);
        forbiddenControllersButtons.Add(InputControlType.LeftStickDown);
        forbiddenControllersButtons.Add(InputControlType.RightStickLeft);
        forbiddenControllersButtons.Add(InputControlType.RightStickRight);
        forbiddenControllersButtons.Add(InputControlType.RightStickUp);
        forbiddenControllersButtons.Add(InputControlType.RightStickDown);

        forbiddenControllersButtons.Add(InputControlType.TouchPadButton);
        forbiddenControllersButtons.Add(InputControlType.Home);
        forbiddenControllersButtons.Add(InputControlType.Share);
        forbiddenControllersButtons.Add(InputControlType.Capture);
        forbiddenControllersButtons.Add(InputControlType.Mute);
        forbiddenControllersButtons.Add(InputControlType.Power);
        forbiddenControllersButtons.Add(InputControlType.System);
        forbiddenControllersButtons.Add((InputControlType) 117);

        forbiddenControllersButtons.Add(InputControlType.LeftSR);
        forbiddenControllersButtons.Add(InputControlType.LeftSL);
        forbiddenControllersButtons.Add(InputControlType.RightSL);
        forbiddenControllersButtons.Add(InputControlType.RightSR);

        // Marks the lists and subscriptions as built so OnEnable does not add them twice while the
        // screen stays enabled.
        init = true;
    }

    /// <summary>
    /// Each time the screen opens, this picks the tab matching the active input device and clears
    /// any leftover rebind target. It then builds the listen options if needed, redraws the tabs
    /// without animation and blocks rebinding for initDelay.
    /// </summary>
    private void OnEnable()
    {
        if (PlayerGlobalData.Instance.ControllerInputs)
            currentSubScreen = RebindSubScreen.Controller;
        else
            currentSubScreen = RebindSubScreen.Keyboard;

        currentRebindOption = null;
        _actionBeingRebinded = null;
        _dataBeingRebinded = null;

        // PageLeft and PageRight switch tabs in Update, so page scrolling of the pause view is
        // turned off while this screen is enabled and turned back on in OnDisable.
        manager.manager.pauseView.canScrollPages = false;

        // Cleared so that OnDisable saves only if something changes during this visit.
        bindingChanged = false;

        if (!init) initializeRebind();


        bgTitle.gameObject.SetActive(true);
        RestoreModeInstant();
        canRebind = false;
        // StartRebind returns early until this coroutine raises canRebind.
        StartCoroutine(WaitforInitDelay());
    }

    /// <summary>
    /// Waits in real time, so the delay runs out even when the game's time scale is zero.
    /// </summary>
    private IEnumerator WaitforInitDelay()
    {
        yield return new WaitForSecondsRealtime(initDelay);
        canRebind = true;
    }

    /// <summary>
    /// Saves once on close if any rebind, swap or reset set bindingChanged, then undoes what
    /// OnEnable and initializeRebind set up.
    /// </summary>
    private void OnDisable()
    {
        if (bindingChanged) SaveBindings();

        // initializeRebind subscribes again on the next enable because init is reset below.
        // Unsubscribing here keeps each handler attached only once.
        listenOptionControllers.OnBindingFound -= OnBindingFound;
        listenOptionControllers.OnBindingRejected -= OnBindingRejected;

        listenOptionKeyboard.OnBindingFound -= OnBindingFound;
        listenOptionKeyboard.OnBindingRejected -= OnBindingRejected;

        // Emptied because initializeRebind appends to these lists; without clearing, each visit
        // would add duplicate entries.
        selectButtons.Clear();
        forbiddenControllersButtons.Clear();

        init = false;

        bgTitle.gameObject.SetActive(false);
        manager.manager.pauseView.canScrollPages = true;
        canRebind = false;
    }

    // UPDATE //////////////////////////////////////////////////////////////////////////////////////////////

    public void Update()
    {
        // No tab switching while a popup is open or a rebind or swap is pending. Holding a page
        // button calls ChangeMode every frame, but it returns at once when that tab is already
        // shown.
        if (manager.manager.isInPopup || isWaitingForRebind || isWaitingForSwapConfirmation) return;

        if (menuActionSet.PageLeft.IsPressed) GoToControllerMode();
        if (menuActionSet.PageRight.IsPressed) GoToKeyboardMode();
    }


    /// <summary>
    /// Inspector button. Finds the row whose bindData is the menu submit entry and checks whether
    /// its action has any DeviceBindingSource. If none is found, or no such row exists, every
    /// binding is reset to defaults. Example: submit bound only to a key has no device binding, so
    /// the reset runs.
    /// </summary>
    [Button("PRINT")]
    public void CheckForCorruptedBinding()
    {
        bool submitController = false;

        for (int a = 0; a < rebinds.Count; a++)
            if (rebinds[a].bindData.NameInStyle == "menu/submit")
            {
                ReadOnlyCollection<BindingSource> bindings = GetPlayerActionFromBindData(rebinds[a].bindData.action)
                    .Bindings;
                for (int x = 0; x < bindings.Count; x++)
                    if (bindings[x].BindingSourceType == BindingSourceType.DeviceBindingSource) submitController = true;
            }

        if (!submitController)
        {
            Debug.Log("SUBMIT IS NOT ASSIGNED! Reseting controllers bindings");
            ForceResetControllerCorrupted();
        }
    }

    /// <summary>
    /// Also an inspector button. For each row it resets the stored prompts and keyboard binds,
    /// restores the InControl defaults of its action and redraws the row for the active tab. It
    /// then rebuilds and refreshes prompts, and repeats the per-row ResetPromptsController after
    /// the refresh.
    /// </summary>
    [Button("FORCE RESET")]
    private void ForceResetControllerCorrupted()
    {
        for (int a = 0; a < rebinds.Count; a++)
        {
            rebinds[a].bindData.ResetPromptsController();
            rebinds[a].bindData.ResetBindsKeyboard();
            GetPlayerActionFromBindData(rebinds[a].bindData.action).ResetBindings();
            if (currentSubScreen == RebindSubScreen.Keyboard)
                rebinds[a].SetControllerBinds(false);
            else
                rebinds[a].SetControllerBinds(true);
        }

        promptsController.ResetPromptsController();
        promptsController.ForceRefreshPrompts();
        for (int a = 0; a < rebinds.Count; a++) rebinds[a].bindData.ResetPromptsController();

        // Makes OnDisable write the reset bindings to the settings.
        bindingChanged = true;
    }

    // CLICK FUNCTIONS BUTTONS /////////////////////////////////////////////////////////////////////////////

    public void GoToControllerMode()
    {
        // Both tab buttons refuse while a rebind, swap or popup is active, so the tab cannot
        // change while an action is listening.
        if (isWaitingForRebind || isWaitingForSwapConfirmation || manager.manager.isInPopup) return;
        ChangeMode(RebindSubScreen.Controller);
    }

    public void GoToKeyboardMode()
    {
        if (isWaitingForRebind || isWaitingForSwapConfirmation || manager.manager.isInPopup) return;
        ChangeMode(RebindSubScreen.Keyboard);
    }

    //TABS FX & LOGIC /////////////////////////////////////////////////////////////////////////////////////
    public void ChangeMode(RebindSubScreen screen)
    {
        // Old and new roles are taken from currentSubScreen before it is updated below. With
        // Controller shown, prevTitle and prev are the controller title and highlight, and
        // newTitle and current are the keyboard ones.
        if (currentSubScreen == screen) return;

        TextMeshProUGUI prevTitle = currentSubScreen == RebindSubScreen.Controller ? titleController : titleKeyboard;
        TextMeshProUGUI newTitle = currentSubScreen == RebindSubScreen.Controller ? titleKeyboard : titleController;
        Image prev = currentSubScreen == RebindSubScreen.Controller ? controllerModeHighlight : KbdModeHighlight;
        Image current = currentSubScreen == RebindSubScreen.Controller ? KbdModeHighlight : controllerModeHighlight;

        // Finishes any running fade at once without callbacks, so a quick double switch starts the
        // new fade from a settled state.
        contentGroup.DOComplete(false);

        //reset table position

        contentGroup.alpha = 0;
        contentGroup.gameObject.SetActive(false);
        contentGroup.gameObject.SetActive(true);
        // SetUpdate(true) runs the fade on unscaled time, so it plays even when the time scale is
        // zero; the highlight tweens below use the same setting.
        contentGroup.DOFade(1f, 0.5f).SetUpdate(true);

        prevTitle.fontStyle = FontStyles.Normal;
        prevTitle.color = titleOff;

        prev.transform.DOComplete(false);
        // The old highlight shrinks horizontally to nothing in 0.3 s while the new one grows to
        // full width in 0.4 s.
        prev.transform.DOScaleX(0f, 0.3f).SetEase(Ease.OutExpo).SetUpdate(true);
        prev.color = selectOff;

        newTitle.fontStyle = FontStyles.Bold;
        newTitle.color = Color.white;

        current.transform.DOComplete(false);
        current.transform.DOScaleX(1f, 0.4f).SetEase(Ease.InOutExpo).SetUpdate(true);
        current.color = selectOn;

        // Updated only after the old and new widgets were chosen, because those lookups depend on
        // the previous value.
        currentSubScreen = screen;

        // Selection jumps to the first row and the list scrolls to it; every row then reloads for
        // the new tab through InitValues.
        controlsSubview.manager.SelectButton(0);
        controlsSubview.focusSelection.CenterOnItem(controlsSubview.selectedOption.rect);

        for (int a = 0; a < rebinds.Count; a++) rebinds[a].InitValues();
    }

    /// <summary>
    /// Redraws the tabs for currentSubScreen with no tweens, and is used on enable. Here prevTitle
    /// and prev belong to the tab now shown and become bold, white and selectOn, while the other
    /// tab's title and highlight get the off styling. Every row then reloads its values.
    /// </summary>
    private void RestoreModeInstant()
    {
        TextMeshProUGUI prevTitle = currentSubScreen == RebindSubScreen.Controller ? titleController : titleKeyboard;
        TextMeshProUGUI newTitle = currentSubScreen == RebindSubScreen.Controller ? titleKeyboard : titleController;
        Image prev = currentSubScreen == RebindSubScreen.Controller ? controllerModeHighlight : KbdModeHighlight;
        Image current = currentSubScreen == RebindSubScreen.Controller ? KbdModeHighlight : controllerModeHighlight;

        //reset table position

        contentGroup.gameObject.SetActive(false);
        contentGroup.gameObject.SetActive(true);
        // Alpha is set to full at once because no fade runs in this path.
        contentGroup.alpha = 1;

        newTitle.fontStyle = FontStyles.Normal;
        newTitle.color = titleOff;

        current.transform.localScale = new Vector3(0f, 1f, 1f);
        current.color = selectOff;
        prevTitle.fontStyle = FontStyles.Bold;
        prevTitle.color = Color.white;

        current.transform.localScale = new Vector3(1f, 1f, 1f);
        prev.color = selectOn;

        for (int a = 0; a < rebinds.Count; a++) rebinds[a].InitValues();
    }

    ///LOGIC //////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Actions are devided into diferent actionslots, to avoid cross collision (jump button vs confirm menu):
    /// -Player
    /// -Menu
    /// -Npc (future)
    /// -Vehicles (future)
    /// </summary>
    public void StartRebind(SettingMenuOption_Rebind option, GameBindData data)
    {
        Debug.Log("START REBIND - " + currentSubScreen.ToString());

        // Refuses during the post-rebind delay or while another rebind or swap is pending. The tab
        // must match the active device: the Keyboard tab refuses while controller input is active,
        // and the Controller tab refuses while it is not, each with its own alert. Locked rows get
        // a third alert.
        if (!canRebind || isWaitingForRebind || isWaitingForSwapConfirmation) return;

        if (currentSubScreen == RebindSubScreen.Keyboard && PlayerGlobalData.Instance.ControllerInputs)
        {
            manager.alert.ShowInPause("warningbind2", remapTable);
            return;
        }


        if (currentSubScreen == RebindSubScreen.Controller && !PlayerGlobalData.Instance.ControllerInputs)
        {
            manager.alert.ShowInPause("warningbind1", remapTable);
            return;
        }
        
        if (option.LockedBind)
        {
            manager.alert.ShowInPause("lockedAction", remapTable);
            return;
        }

        // From here the rebind counts as started; the row is told before its action is looked up.
        currentRebindOption = option;
        currentRebindOption.OnStartRebind();
        isWaitingForRebind = true;

        // Rows map to actions through GetPlayerActionFromBindData. A null result means the
        // RebindableActions value has no case there.
        PlayerAction target = GetPlayerActionFromBindData(data.action);

        if (target == null)
        {
            Debug.LogError("Cant find linked action!", option);
            isWaitingForRebind = false;
            return;
        }

        _dataBeingRebinded = data;
        _actionBeingRebinded = target;
        // The tab decides whether InControl listens to pads or to keys and mouse; both options
        // call OnBindingFound.
        if (currentSubScreen == RebindSubScreen.Controller)
            _actionBeingRebinded.ListenOptions = listenOptionControllers;
        if (currentSubScreen == RebindSubScreen.Keyboard)
            _actionBeingRebinded.ListenOptions = listenOptionKeyboard;
        // Subscribed for each rebind and removed in EndRebind, so only the action being remapped
        // reports binding changes here.
        _actionBeingRebinded.OnBindingsChanged += OnBindingsChanged;

        _actionBeingRebinded.ListenForBinding();
        // The current description is saved and replaced by the localized waiting hint in
        // descColorWaiting; EndRebind puts the old text and color back.
        prevDesc = manager.tmp_description.text;
        manager.tmp_description.color = descColorWaiting;
        manager.tmp_description.text = remapTable.GetField("bind.desc").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
        currentRebindOption.StartRebind();
    }

    //the return bool tells whether the binding listen should continue or not
    //here we make sure we dont overlap with player's controls
    private bool OnBindingFound(PlayerAction modifiedAction, BindingSource newBinding)
    {
        // Checks run in a fixed order, and each failure ends the rebind. An input already on
        // OpenMenu cancels with its own message; then come the forbidden list, the row's remap
        // flags for the tab, and mouse input on menu actions. Returning false keeps InControl from
        // adding the input, and only an unconverted input that passes every check returns true.
        Debug.Log("name = " + modifiedAction.Name + " | binding name = " + GetButtonName(newBinding));

        // Kept so OnBindingsChanged can rebuild the prompt after the binding is added. It is the
        // raw binding and is not replaced by the LeftCommand conversion below.
        currentNewBinding = newBinding;

        // Checked against the gameplay OpenMenu action whatever context the row has, so no other
        // action can take the menu-opening input.
        if (playerActionSet.OpenMenu.HasBinding(newBinding))
        {
            CancelForbbidenBind(modifiedAction, "rebindcancel");
            return false;
        }

        if (!isLegalBinding(newBinding))
        {
            CancelForbbidenBind(modifiedAction, "forbidden");
            Debug.Log("Forbidden binding!");
            return false;
        }

        // Rows can be locked per tab, so a row may accept keyboard remaps but not controller ones,
        // or the reverse.
        if (!_dataBeingRebinded.canRemapController && currentSubScreen == RebindSubScreen.Controller)
        {
            CancelForbbidenBind(modifiedAction, "forbidden");
            return false;
        }

        if (!_dataBeingRebinded.canRemapKbd && currentSubScreen == RebindSubScreen.Keyboard)
        {
            CancelForbbidenBind(modifiedAction, "forbidden");
            return false;
        }

        // Menu actions in the Keyboard tab take keys only; wheel and mouse-button inputs are
        // refused.
        if (_dataBeingRebinded.context == InputContext.menu && currentSubScreen == RebindSubScreen.Keyboard)
            if (IsScrollWheel(newBinding) || newBinding.BindingSourceType == BindingSourceType.MouseBindingSource)
            {
                CancelForbbidenBind(modifiedAction, "forbidden");
                return false;
            }

        // Select-style pad buttons are replaced by a new LeftCommand binding, while other buttons
        // give null and keep the raw binding. Example: pressing View gives LeftCommand, so the
        // checks below and the stored binding use LeftCommand.
        if (currentSubScreen == RebindSubScreen.Controller)
        {
            DeviceBindingSource deviceBinding = newBinding as DeviceBindingSource;
            DeviceBindingSource converted = deviceBinding != null ? ConvertToGenericBinding(deviceBinding) : null;
            if (converted != null) newBinding = converted;
        }


        // Pressing the input the action already has ends the rebind with no alert; the row is
        // notified before CancelRebind.
        if (modifiedAction.HasBinding(newBinding))
        {
            Debug.Log("same input, cancel");
            modifiedAction.StopListeningForBinding();
            currentRebindOption.OnBindChanged();
            CancelRebind();
            return false;
        }

        // Conflicts are searched only inside the set matching the row's context, so a gameplay
        // action and a menu action may share an input.
        PlayerActionSet actionSet = playerActionSet;
        switch (_dataBeingRebinded.context)
        {
            case InputContext.game:
                actionSet = playerActionSet;
                break;
            case InputContext.menu:
                actionSet = menuActionSet;
                break;
        }

        // Only the first other action holding the input is handled, because both tab branches
        // return. Example: remapping Interact in the Controller tab to a button held by Crouch
        // finds Crouch. If Crouch's row allows controller remaps, a swap popup opens; otherwise
        // the attempt is refused.
        foreach (PlayerAction playeractionLoop in actionSet.Actions)
        {
            if (!playeractionLoop.HasBinding(newBinding) || playeractionLoop == modifiedAction) continue;

            Debug.Log("warning:" + playeractionLoop.Name + " is already using the same input!");
            GameBindData dataLinked = promptsController.DataFromAction(playeractionLoop);

            if (currentSubScreen == RebindSubScreen.Controller)
            {
                if (dataLinked == null || !dataLinked.canRemapController)
                {
                    CancelForbbidenBind(modifiedAction, "forbidden");
                    return false;
                }

                // Listening stops but isWaitingForRebind stays true, and the rebind finishes
                // through OnPopUpAccept or OnPopUpRefuse.
                modifiedAction.StopListeningForBinding();
                SwapBindPopup(modifiedAction, newBinding, playeractionLoop);
                return false;
            }

            if (currentSubScreen == RebindSubScreen.Keyboard)
            {
                if (dataLinked == null || !dataLinked.canRemapKbd)
                {
                    CancelForbbidenBind(modifiedAction, "forbidden");
                    return false;
                }

                modifiedAction.StopListeningForBinding();
                SwapBindPopup(modifiedAction, newBinding, playeractionLoop);
                return false;
            }
        }

        // Old bindings for the current device family are cleared only after every check has
        // passed. Returning true then lets InControl add newBinding, which raises
        // OnBindingsChanged. InControl would add the raw button, so a converted Select-type button
        // is added here as LeftCommand instead, which raises OnBindingsChanged the same way.
        if (currentSubScreen == RebindSubScreen.Controller)
            ClearControllersBindings(_actionBeingRebinded);
        else
            ClearKeyboardBinding(_actionBeingRebinded);

        Debug.Log("Confirmed:" + modifiedAction.Name + " is remppaed to" + GetButtonName(newBinding));
        modifiedAction.StopListeningForBinding();

        // Compared by reference. Without conversion, newBinding is still the object InControl
        // passed in; a converted LeftCommand is a new object, so it is added here instead.
        if (newBinding == currentNewBinding) return true;
        modifiedAction.AddBinding(newBinding);
        return false;
    }
    
    /// <summary>
    /// Shared refusal path: shows the alert for errorKey, stops listening and cancels, so the row
    /// returns to its unchanged state.
    /// </summary>
    private void CancelForbbidenBind(PlayerAction modifiedAction, string errorKey)
    {
        manager.alert.ShowInPause(errorKey, remapTable);
        modifiedAction.StopListeningForBinding();
        CancelRebind();
    }

    /// <summary>
    /// Only logs; no rebind state changes here.
    /// </summary>
    private void OnBindingRejected(PlayerAction modifiedAction, BindingSource newBinding,
        BindingSourceRejectionType rejectionType)
    {
        Debug.Log("warning:" + modifiedAction.Name + " mapping on " + GetButtonName(newBinding) + "REJECTED. Reason: " +
                  rejectionType.ToString());
    }

    /// <summary>
    /// Runs when the remapped action's bindings change while subscribed, including InControl adding
    /// the accepted input and the manual AddBinding of a converted one. It ends the row's rebind as
    /// successful, updates the prompt from currentNewBinding, marks bindings for saving and clears
    /// all rebind state. For a converted View press, the raw View binding still gives the Select
    /// sprite, the same name LeftCommand gives.
    /// </summary>
    private void OnBindingsChanged()
    {
        Debug.Log("Rebind OCCURED");

        if (currentRebindOption != null)
            currentRebindOption.EndRebind(true);
        else
            Debug.LogWarning("currentRebindOption is null");

        // Skipped when no captured input is recorded; in that case no prompt changes and
        // bindingChanged keeps its value.
        if (currentNewBinding != null)
        {
            // In Controller mode the prompt is updated only when currentNewBinding is a
            // DeviceBindingSource. The device listen options include no keys or mouse buttons.
            if (currentSubScreen == RebindSubScreen.Controller)
            {
                if (currentNewBinding is DeviceBindingSource)
                    UpdatePromptController((DeviceBindingSource) currentNewBinding, _dataBeingRebinded);
            }
            else
                UpdatePromptKeyboard(currentNewBinding, _dataBeingRebinded);

            bindingChanged = true;
        }

        EndRebind();
    }

    /// <summary>
    /// Converts the pad control to a sprite name, stores it on the row's data through the prompts
    /// controller and reloads every row so the new icon shows. Example: Action1 gives
    /// "Button-South".
    /// </summary>
    public void UpdatePromptController(DeviceBindingSource newBinding, GameBindData data)
    {
        string inputNameController = GetControllerSpriteName(newBinding);

        promptsController.UpdateControllerGameBinding(data, inputNameController);
        for (int a = 0; a < rebinds.Count; a++) rebinds[a].InitValues();
    }

    /// <summary>
    /// Keys use the binding's own Name, and mouse controls become fixed names. For example,
    /// PositiveScrollWheel becomes "WheelUp", and any mouse control without a case stays "unknown".
    /// </summary>
    public void UpdatePromptKeyboard(BindingSource newBinding, GameBindData data)
    {
        string inputNameKeyboard = newBinding.Name;
        if (newBinding.BindingSourceType == BindingSourceType.MouseBindingSource)
        {
            MouseBindingSource mouseSource = (MouseBindingSource) newBinding;
            inputNameKeyboard = "unknown";
            switch (mouseSource.Control)
            {
                case Mouse.None:
                    inputNameKeyboard = "unknown";
                    break;
                case Mouse.LeftButton:
                    inputNameKeyboard = "LeftClick";
                    break;
                case Mouse.RightButton:
                    inputNameKeyboard = "RightClick";
                    break;
                case Mouse.MiddleButton:
                    inputNameKeyboard = "MiddleClick";
                    break;
                case Mouse.PositiveScrollWheel:
                    inputNameKeyboard = "WheelUp";
                    break;
                case Mouse.NegativeScrollWheel:
                    inputNameKeyboard = "WheelDown";
                    break;
            }
        }

        promptsController.UpdateKeyboardGameBinding(data, inputNameKeyboard);
        for (int a = 0; a < rebinds.Count; a++) rebinds[a].InitValues();
    }

    /// <summary>
    /// Reports failure to the row before the shared cleanup. currentRebindOption must still be set,
    /// so this runs only while a rebind is active.
    /// </summary>
    public void CancelRebind()
    {
        Debug.Log("Rebind Canceled");

        currentRebindOption.EndRebind(false);
        EndRebind();
    }

    /// <summary>
    /// Common exit of every rebind path. It clears both waiting flags and unsubscribes
    /// OnBindingsChanged through _actionBeingRebinded, so that field must be non-null here. It also
    /// empties the swap queue and restores the description. canRebind is dropped and raised again
    /// after initDelay, so StartRebind is refused for that long after each rebind.
    /// </summary>
    public void EndRebind()
    {
        Debug.Log("Rebind Ended");

        isWaitingForRebind = false;
        currentRebindOption = null;

        Debug.Log("UNSUBSCRIBE to binding change for: " + _actionBeingRebinded.Name + "******");
        _actionBeingRebinded.OnBindingsChanged -= OnBindingsChanged;
        _actionBeingRebinded = null;
        _dataBeingRebinded = null;

        isWaitingForSwapConfirmation = false;
        currentNewBinding = null;

        manager.tmp_description.text = prevDesc;
        manager.tmp_description.color = descColorNormal;
        
        clearSwapQueue();
        
        canRebind = false;
        StartCoroutine(WaitforInitDelay());
    }

    /// <summary>
    /// True only for the two wheel directions; every other binding, including mouse buttons, gives
    /// false.
    /// </summary>
    public bool IsScrollWheel(BindingSource binding)
    {
        if (binding.BindingSourceType == BindingSourceType.MouseBindingSource)
        {
            MouseBindingSource source = (MouseBindingSource) binding;
            if (source.Control == Mouse.NegativeScrollWheel || source.Control == Mouse.PositiveScrollWheel) return true;
        }

        return false;
    }

    #region POPUP

    /// <summary>
    /// Opens the confirmation popup and stores everything FinalizeSwap needs, because the answer
    /// arrives later through popup callbacks. The conflict's display name comes from the row whose
    /// action is conflictAction, the last match if several, and fills the placeholder in the
    /// warningbind3 text.
    /// </summary>
    public void SwapBindPopup(PlayerAction modifiedAction, BindingSource newBinding, PlayerAction conflictAction)
    {
        manager.popup.OnAccept += OnPopUpAccept;
        manager.popup.OnRefuse += OnPopUpRefuse;

        string nameOfConflict = "";
        foreach (SettingMenuOption_Rebind r in rebinds)
            if (GetPlayerActionFromBindData(r.bindData.action) == conflictAction) nameOfConflict = r.bindData.locKeyName;

        manager.popup.Show(string.Format(remapTable.GetField("warningbind3").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID),
            remapTable.GetField(nameOfConflict).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID)));

        swap_ActionQueued = modifiedAction;
        swap_bindingQueued = newBinding;
        swap_conflictActionQueued = conflictAction;

        isWaitingForSwapConfirmation = true;

        // Kept in the swap queue with the other swap values, which clearSwapQueue empties
        // together.
        swap_currentBindData = _dataBeingRebinded;
    }

    /// <summary>
    /// Swaps inputs between the two actions in two phases. First the action's old binding of the
    /// same family is removed from it and the new input is removed from the conflicting action;
    /// FinalizeSwap then gives each binding to the other action. Example: with Interact on Action1
    /// and Crouch on Action2, pressing Action2 for Interact leaves Interact on Action2 and Crouch
    /// on Action1.
    /// </summary>
    public void OnPopUpAccept()
    {
        Debug.Log("DO THE SWAP!!!");

        // Unsubscribed first so the removals and additions of the swap do not run
        // OnBindingsChanged, which would end the rebind mid-swap.
        swap_ActionQueued.OnBindingsChanged -= OnBindingsChanged;

        // These are the bindings of the action being remapped, not of the conflicting one. The
        // last binding of each type wins, unknown-device bindings count as device bindings, and a
        // KeyBindingSource lands in axisBind.
        ReadOnlyCollection<BindingSource> conflictBindingsSources = swap_ActionQueued.Bindings;

        BindingSource axisBind = null;
        BindingSource deviceBind = null;
        BindingSource mouseBind = null;

        foreach (BindingSource b in conflictBindingsSources)
        {
            switch (b.BindingSourceType)
            {
                case BindingSourceType.DeviceBindingSource:
                    deviceBind = b;
                    break;
                case BindingSourceType.KeyBindingSource:
                    axisBind = b;
                    break;
                case BindingSourceType.MouseBindingSource:
                    mouseBind = b;
                    break;
                case BindingSourceType.UnknownDeviceBindingSource:
                    deviceBind = b;
                    break;
                case BindingSourceType.None:
                    break;
            }
        }

        //get old binding + data
        if (currentSubScreen == RebindSubScreen.Controller)
        {
            if (deviceBind != null)
            {
                swap_conflictBindingQueued = deviceBind;
                swap_conflictBindData = promptsController.DataFromAction(swap_conflictActionQueued);

                swap_ActionQueued.RemoveBinding(deviceBind);
                swap_conflictActionQueued.RemoveBinding(swap_bindingQueued);

                StartCoroutine(FinalizeSwap());
            }
            else
            {
                Debug.LogError("Cant find binding we are trying to replace");
                CancelRebind();
            }
        }
        else //keyboard rebind
        {
            // Keyboard swaps need the action to already hold a binding of the new input's kind,
            // key for key or mouse for mouse; otherwise the rebind is cancelled.
            if (swap_bindingQueued.BindingSourceType == BindingSourceType.MouseBindingSource &&
                mouseBind != null)
            {
                swap_conflictBindingQueued = mouseBind;
                swap_conflictBindData = promptsController.DataFromAction(swap_conflictActionQueued);

                swap_ActionQueued.RemoveBinding(mouseBind);
                swap_conflictActionQueued.RemoveBinding(swap_bindingQueued);

                StartCoroutine(FinalizeSwap());
            }
            else if (swap_bindingQueued.BindingSourceType == BindingSourceType.KeyBindingSource && axisBind != null)
            {
                swap_conflictBindingQueued = axisBind;
                swap_conflictBindData = promptsController.DataFromAction(swap_conflictActionQueued);

                swap_ActionQueued.RemoveBinding(axisBind);
                swap_conflictActionQueued.RemoveBinding(swap_bindingQueued);

                StartCoroutine(FinalizeSwap());
            }
            else
            {
                CancelRebind();
            }
        }

        // Popup callbacks are removed in every branch so the shared popup does not call these
        // handlers on later uses.
        manager.popup.OnAccept -= OnPopUpAccept;
        manager.popup.OnRefuse -= OnPopUpRefuse;
    }


    /// <summary>
    /// Waits until the end of the frame after the removals before adding, then logs any AddBinding
    /// that returns false. Both rows' prompts are updated from their own data, prompts are
    /// refreshed and both rows are notified. EndRebind runs last because it empties the swap queue
    /// read above.
    /// </summary>
    private IEnumerator FinalizeSwap()
    {
        yield return new WaitForEndOfFrame();

        if (!swap_ActionQueued.AddBinding(swap_bindingQueued))
            Debug.LogError("Error, couldnt swap bindings!!!");

        if (!swap_conflictActionQueued.AddBinding(swap_conflictBindingQueued))
            Debug.LogError("Error, couldnt swap bindings!!!");


        // In the Controller tab only pad bindings get a prompt update, while the keyboard branch
        // updates both bindings unconditionally.
        if (currentSubScreen == RebindSubScreen.Controller)
        {
            if (swap_bindingQueued is DeviceBindingSource)
                UpdatePromptController((DeviceBindingSource) swap_bindingQueued, swap_currentBindData);
            if (swap_conflictBindingQueued is DeviceBindingSource)
                UpdatePromptController((DeviceBindingSource) swap_conflictBindingQueued, swap_conflictBindData);
        }
        else
        {
            UpdatePromptKeyboard(swap_bindingQueued, swap_currentBindData);
            UpdatePromptKeyboard(swap_conflictBindingQueued, swap_conflictBindData);
        }

        promptsController.RefreshPrompts();

        currentRebindOption.EndRebind(true);
        SettingMenuOption_Rebind other = rebindOptionFromData(swap_conflictBindData);
        if (other != null) other.OnBindChanged();

        bindingChanged = true;
        EndRebind();
    }

    /// <summary>
    /// Nulls all six swap values. EndRebind calls it, so no swap outlives its rebind.
    /// </summary>
    private void clearSwapQueue()
    {
        swap_ActionQueued = null;
        swap_bindingQueued = null; 
        swap_currentBindData= null;
        swap_conflictActionQueued= null;
        swap_conflictBindingQueued = null;
        swap_conflictBindData = null;
    }

    /// <summary>
    /// Refusing cancels the whole rebind and leaves both actions as they were, since nothing is
    /// removed before the answer.
    /// </summary>
    public void OnPopUpRefuse()
    {
        CancelRebind();
        manager.popup.OnAccept -= OnPopUpAccept;
        manager.popup.OnRefuse -= OnPopUpRefuse;
    }

    #endregion POPUP


    #region SAVE_BINDINGS_TO_GAMESETTINGS

    /// <summary>
    /// Applies saved binding strings to the player and menu sets; an empty or null string leaves
    /// that set as it is. The prompts controller is told whether at least one set was loaded.
    /// Example: with only game binds saved, the player set loads and the flag is true.
    /// </summary>
    public void OnBindingRestored()
    {
        bool wasAccountLoaded = false;

        GameSettingsSaver data = PlayerGlobalData.Instance.settingStorer;
        string menuBinds = data.MenuBinds;
        string gameBinds = data.GameBinds;

        if (!String.IsNullOrEmpty(gameBinds))
        {
            wasAccountLoaded = true;
            playerActionSet.Load(gameBinds);
        }


        if (!string.IsNullOrEmpty(menuBinds))
        {
            wasAccountLoaded = true;
            menuActionSet.Load(menuBinds);
        }

        promptsController.OnSaveApplied(wasAccountLoaded);
    }

    /// <summary>
    /// Serializes both sets with InControl's Save, stores the strings on the settings object and
    /// calls RecordData. OnDisable calls this when bindingChanged is set.
    /// </summary>
    public void SaveBindings()
    {
        string gameBinds = playerActionSet.Save();
        string menuBinds = menuActionSet.Save();

        GameSettingsSaver data = PlayerGlobalData.Instance.settingStorer;
        data.MenuBinds = menuBinds;
        data.GameBinds = gameBinds;

        data.RecordData();
    }

    /// <summary>
    /// Only asks for confirmation; the reset itself happens in OnResetBindingAccept.
    /// </summary>
    public void ResetBindingsRequest()
    {
        manager.popup.OnAccept += OnResetBindingAccept;
        manager.popup.OnRefuse += OnResetBindingRefuse;
        manager.popup.Show(remapTable.GetField("warningbind4").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID));
    }

    /// <summary>
    /// Unsubscribed first so later popups do not run the reset handlers.
    /// </summary>
    private void OnResetBindingAccept()
    {
        manager.popup.OnAccept -= OnResetBindingAccept;
        manager.popup.OnRefuse -= OnResetBindingRefuse;

        // Same per-row reset as ForceResetControllerCorrupted, but the prompt rebuild is deferred
        // to ResetPromptsNextFrame, always with controller set to true.
        for (int a = 0; a < rebinds.Count; a++)
        {
            rebinds[a].bindData.ResetPromptsController();
            rebinds[a].bindData.ResetBindsKeyboard();
            GetPlayerActionFromBindData(rebinds[a].bindData.action).ResetBindings();
            if (currentSubScreen == RebindSubScreen.Keyboard)
                rebinds[a].SetControllerBinds(false);
            else
                rebinds[a].SetControllerBinds(true);
        }

        StartCoroutine(ResetPromptsNextFrame(true));
    }


    private void OnResetBindingRefuse()
    {
        manager.popup.OnRefuse -= OnResetBindingRefuse;
        manager.popup.OnAccept -= OnResetBindingAccept;
    }

    /// <summary>
    /// Spreads the prompt reset over several end-of-frame waits. The prompt set chosen by
    /// controller is reset, prompts are force-refreshed a frame later, and four frames after that
    /// every row's stored controller prompts are reset again. It then marks bindings for saving and
    /// resets menu actions to defaults once more.
    /// </summary>
    private IEnumerator ResetPromptsNextFrame(bool controller)
    {
        yield return new WaitForEndOfFrame();
        if (controller)
            promptsController.ResetPromptsController();
        else
            promptsController.ResetPromptsKdb();

        yield return new WaitForEndOfFrame();
        promptsController.ForceRefreshPrompts();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        for (int a = 0; a < rebinds.Count; a++) rebinds[a].bindData.ResetPromptsController();

        bindingChanged = true;

        ForceResetMenuControls();
    }

    /// <summary>
    /// Restores InControl defaults for each row whose context is menu; gameplay actions are left
    /// alone.
    /// </summary>
    public void ForceResetMenuControls()
    {
        for (int a = 0; a < rebinds.Count; a++)
            if (rebinds[a].bindData.context == InputContext.menu)
                GetPlayerActionFromBindData(rebinds[a].bindData.action).ResetBindings();
    }

    #endregion SAVE_BINDINGS_TO_GAMESETTINGS


    /// <summary>
    /// Maps each RebindableActions value to the matching action in the gameplay or menu set. none,
    /// or any value without a case, gives null.
    /// </summary>
    public PlayerAction GetPlayerActionFromBindData(RebindableActions action)
    {
        switch (action)
        {
            case RebindableActions.interact: return playerActionSet.Interact;
            case RebindableActions.crouch: return playerActionSet.Crouch;
            case RebindableActions.shock: return playerActionSet.Shock;
            case RebindableActions.elecmode: return playerActionSet.EletricMode;
            case RebindableActions.speakfollower: return playerActionSet.SpeakFollower;
            case RebindableActions.photo: return playerActionSet.PhotoMode;
            case RebindableActions.recenter: return playerActionSet.RecenterCamera;
            case RebindableActions.map: return playerActionSet.OpenMap;
            case RebindableActions.menu: return playerActionSet.OpenMenu;
            case RebindableActions.squeak: return playerActionSet.Squeak;

            case RebindableActions.submit: return menuActionSet.Submit;
            case RebindableActions.cancel: return menuActionSet.Cancel;
            case RebindableActions.pageleft: return menuActionSet.PageLeft;
            case RebindableActions.pageright: return menuActionSet.PageRight;

            case RebindableActions.left: return playerActionSet.MoveLeft;
            case RebindableActions.right: return playerActionSet.MoveRight;
            case RebindableActions.down: return playerActionSet.MoveDown;
            case RebindableActions.up: return playerActionSet.MoveUp;

            case RebindableActions.leftMenu: return menuActionSet.MoveLeft;
            case RebindableActions.upMenu: return menuActionSet.MoveUp;
            case RebindableActions.downMenu: return menuActionSet.MoveDown;
            case RebindableActions.rightMenu: return menuActionSet.MoveRight;


            case RebindableActions.none: return null;
        }

        return null;
    }

    //INPUTACTION NAME + INPUT NAME CONVERSOR  /////////////////////////////////////////////////////////////

    public string GetButtonName(BindingSource source)
    {
        // Returns an empty string for any source, so the log lines that call it show no input
        // name.
        string keyName = "";

        return keyName;
    }

    // BIND INPUT VISUAL REFLEX  //////////////////////////////////////////////////////////////

    //TO USE CONTROLLER SPRITES IN BUTTONS
    public string GetControllerSpriteName(DeviceBindingSource source)
    {
        // Groups platform variants under shared sprite names. Back, Select, View, Minus and
        // LeftCommand all give "Select", while Start, Options, Pause, Menu, Plus, Command and
        // RightCommand give "Start". Any control without a case, such as a stick direction, stays
        // "unknown".
        string inputName = "unknown";
        switch (source.Control)
        {
            case InputControlType.DPadUp:
                inputName = "DPad-Up";
                break;
            case InputControlType.DPadDown:
                inputName = "DPad-Down";
                break;
            case InputControlType.DPadLeft:
                inputName = "DPad-Left";
                break;
            case InputControlType.DPadRight:
                inputName = "DPad-Right";
                break;

            case InputControlType.LeftTrigger:
                inputName = "Trigger-Left";
                break;
            case InputControlType.RightTrigger:
                inputName = "Trigger-Right";
                break;

            case InputControlType.LeftBumper:
                inputName = "Shoulder-Left";
                break;
            case InputControlType.RightBumper:
                inputName = "Shoulder-Right";
                break;

            case InputControlType.Action1:
                inputName = "Button-South";
                break;
            case InputControlType.Action2:
                inputName = "Button-East";
                break;
            case InputControlType.Action3:
                inputName = "Button-West";
                break;
            case InputControlType.Action4:
                inputName = "Button-North";
                break;

            case InputControlType.Back:
                inputName = "Select";
                break;
            case InputControlType.Start:
                inputName = "Start";
                break;
            case InputControlType.Select:
                inputName = "Select";
                break;
            case InputControlType.Options:
                inputName = "Start";
                break;
            case InputControlType.Pause:
                inputName = "Start";
                break;
            case InputControlType.Menu:
                inputName = "Start";
                break;
            case InputControlType.View:
                inputName = "Select";
                break;
            case InputControlType.Plus:
                inputName = "Start";
                break;
            case InputControlType.Minus:
                inputName = "Select";
                break;
            case InputControlType.TouchPadButton:
                inputName = "touchpad";
                break;
            case InputControlType.Command:
                inputName = "Start";
                break;
            case InputControlType.LeftCommand:
                inputName = "Select";
                break;
            case InputControlType.RightCommand:
                inputName = "Start";
                break;

            case InputControlType.LeftStickButton:
                inputName = "Stick-L-Press";
                break;
            case InputControlType.RightStickButton:
                inputName = "Stick-Press-R";
                break;
        }

        return inputName;
    }

    /// <summary>
    /// Returns "unknown" for every key name.
    /// </summary>
    public string GetKeyboardSpriteName(string keyName)
    {
        return "unknown";
    }

    //INPUT BINDING SET ////////////////////////////////////////////////////////////////////////////////

    public void ClearControllersBindings(PlayerAction action)
    {
        // Removes every binding that is neither a key nor a mouse binding, so device and
        // unknown-device bindings go and keyboard ones stay. ClearKeyboardBinding below is its
        // complement.
        foreach (var b in action.Bindings)
            if (b.BindingSourceType != BindingSourceType.KeyBindingSource &&
                b.BindingSourceType != BindingSourceType.MouseBindingSource)
            {
                action.RemoveBinding(b);
                Debug.Log("Removed:" + b.Name + " from " + action.Name);
            }
    }

    public void ClearKeyboardBinding(PlayerAction action)
    {
        // Removes only key and mouse bindings, leaving pad bindings on the action.
        foreach (var b in action.Bindings)
            if (b.BindingSourceType == BindingSourceType.KeyBindingSource ||
                b.BindingSourceType == BindingSourceType.MouseBindingSource)
            {
                action.RemoveBinding(b);
                Debug.Log("Removed:" + b.Name + " from " + action.Name);
            }
    }

    //Select buttons  are variated bindings in controller depending on the system or new PS5 unified control schemas
    //converting to left command as generic for all of them
    public DeviceBindingSource ConvertToGenericBinding(DeviceBindingSource b)
    {
        // Returns null for other controls so the caller can tell whether a conversion happened.
        // Example: Minus becomes a new LeftCommand binding. Share is also on the forbidden list,
        // which OnBindingFound checks first, so on that path Share is refused before it gets here.
        if (selectButtons.Contains(b.Control))
        {
            Debug.Log(b.Name + " converted to => Left Command");
            return new DeviceBindingSource(InputControlType.LeftCommand);
        }

        return null;
    }

    /// <summary>
    /// Same conversion, but other controls come back unchanged instead of null.
    /// </summary>
    public DeviceBindingSource ConvertToGenericBindingRestore(DeviceBindingSource b)
    {
        if (selectButtons.Contains(b.Control))
        {
            Debug.Log(b.Name + " converted to => Left Command");
            return new DeviceBindingSource(InputControlType.LeftCommand);
        }

        return b;
    }

    /// <summary>
    /// Example: a LeftStickUp device binding matches the forbidden list and gives false, while
    /// Action1 gives true.
    /// </summary>
    public bool isLegalBinding(BindingSource b)
    {
        // Every DeviceBindingSource is checked against the forbidden list. Key, mouse and
        // unknown-device bindings are always legal.
        if (b.BindingSourceType != BindingSourceType.KeyBindingSource &&
            b.BindingSourceType != BindingSourceType.MouseBindingSource)
        {
            DeviceBindingSource test = b as DeviceBindingSource;
            if (test == null) return true;
            foreach (InputControlType c in forbiddenControllersButtons)
                if (test.Control == c)
                    return false;
        }
        else
        {
            return true;
        }

        return true;
    }

    /// <summary>
    /// True for Start, Menu and Plus only; Options, Pause, Command and RightCommand, which share
    /// the Start sprite, give false. The list is rebuilt on each call.
    /// </summary>
    public bool isStart(DeviceBindingSource b)
    {
        List<InputControlType> startButtons = new List<InputControlType>();
        startButtons.Add(InputControlType.Start);
        startButtons.Add(InputControlType.Menu);
        startButtons.Add(InputControlType.Plus);

        if (startButtons.Contains(b.Control))
            return true;
        return false;
    }


    /// <summary>
    /// Finds the row in the controls subview whose bindData is the same object as data. It returns
    /// null when none matches, and FinalizeSwap checks for that before notifying.
    /// </summary>
    public SettingMenuOption_Rebind rebindOptionFromData(GameBindData data)
    {
        foreach (SettingMenuOption opt in controlsSubview.options)
        {
            SettingMenuOption_Rebind rebind = opt as SettingMenuOption_Rebind;
            if (rebind != null && rebind.bindData == data)
            {
                return rebind;
            }
        }

        return null;
    }


    #region swapBindQueue

    /// <summary>
    /// Swap state captured by SwapBindPopup and OnPopUpAccept and used by FinalizeSwap. It holds
    /// the action being remapped, the new input and its row data, then the conflicting action, the
    /// binding that action receives and its row data.
    /// </summary>
    private PlayerAction swap_ActionQueued = null;
    private BindingSource swap_bindingQueued= null;
    private GameBindData swap_currentBindData = null;
    private PlayerAction swap_conflictActionQueued = null;
    private BindingSource swap_conflictBindingQueued = null;
    private GameBindData swap_conflictBindData = null;

    #endregion swapBindQueue

    /// <summary>
    /// Set by any successful rebind, swap or reset. OnDisable saves only when it is true, and
    /// OnEnable clears it.
    /// </summary>
    private bool bindingChanged = false;

    /// <summary>
    /// Raw input from the latest OnBindingFound call; OnBindingsChanged reads it and EndRebind
    /// clears it.
    /// </summary>
    private BindingSource currentNewBinding = null;
}
