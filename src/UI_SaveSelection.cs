/*
 * Runs the save-file selection screen. Show resets the dialogue database, labels and slots, and
 * ShowSequence then fades the slots in and unlocks input. A Submit, from the input map or from a
 * slot button click, either starts a new game for an empty slot or enters confirmation mode. In
 * confirmation mode, Submit loads the save, Cancel returns to the list and PageLeft opens the
 * delete popup. Update and the handlers share flags that decide which inputs count. Both launch
 * paths fade the screen out, collect garbage and switch off title-screen quality before loading a
 * "scene@spawnpoint" through the save system.
 */
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using DG.Tweening;
using InControl;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_SaveSelection : MonoBehaviour
{
    public AudioSource soundLaunch;
    /// <summary>
    /// MasterAudio sound group played on each slot change.
    /// </summary>
    [FoldoutGroup("sounds")] [SoundGroup] public string soundSelect;
    public UI_TitleScreenManager manager;
    public UI_SaveSlot SelectedSaveSlot;
    public int currentIndex;
    public float YAnchorCenter;
    public CanvasGroup StartConfirmGroupPopup;
    public UI_SaveSlot[] saveSlots;
    public UI_Popup deletePopUp;
    public CanvasGroup group;
    public bool isInEraseMode;
    public bool introSeq;
    /// <summary>
    /// False during the intro fade, the confirmation transitions and after Hide; Update and Submit
    /// ignore input while it is false.
    /// </summary>
    bool canInteract = true;
    /// <summary>
    /// True from the start of the confirmation sequence until its cancel sequence ends; it switches
    /// Update to the confirm, cancel and erase bindings.
    /// </summary>
    public bool isInStartConfirmation;
    public GameObject txt_confirm;
    public GameObject txt_fileselec;
    public GameObject label_validate;
    public GameObject label_back;
    public GameObject label_erase;
    /// <summary>
    /// Set as soon as a launch coroutine starts; it blocks Update, Submit, slot selection and any
    /// further confirm or cancel.
    /// </summary>
    public bool isLoading;
    /// <summary>
    /// One-shot guard for StartNewFile; nothing here sets it back to false.
    /// </summary>
    public bool isLaunchingNewFile;
    public void Show()
    {
        canInteract = false;
        introSeq = true;
        // Reverts Dialogue System variables to their defaults before any slot is loaded.
        DialogueManager.ResetDatabase(DatabaseResetOptions.RevertToDefault);
        txt_confirm.SetActive(false);
        txt_fileselec.SetActive(true);
        label_validate.SetActive(true);
        label_back.SetActive(true);
        label_erase.SetActive(false);
        // Update counts this only after input unlocks, so the first input is read 0.2 s plus
        // delayBetweenInputs after the intro ends.
        currentDelay = -0.2f;
        gameObject.SetActive(true);
        for (int i = 0; i < saveSlots.Length; i++)
        {
            saveSlots[i].Initialize();
        }

        manager.currentScreen = UI_TitleScreenManager.ScreenState.SaveSelect;
        isInEraseMode = false;
        EventSystem.current.SetSelectedGameObject(saveSlots[0].button.gameObject);
        currentIndex = 0;

        PlayerGlobalData.Instance.currentSaveSlot = 0;
        SelectedSaveSlot = saveSlots[0];
        isLoading = false;

        StartCoroutine(ShowSequence());
    }

    /// <summary>
    /// Slots are made unclickable and transparent, then each one starts a 0.25 s fade one frame
    /// after the previous one. With three slots the loop takes three frames and does not wait for
    /// the fades to end. Selection is set to slot 0 again once the slots are clickable, and
    /// canInteract follows 0.1 s later.
    /// </summary>
    public IEnumerator ShowSequence()
    {
        for (int i = 0; i < saveSlots.Length; i++)
        {
            saveSlots[i].group.blocksRaycasts = false;
            saveSlots[i].button.interactable = false;
        }

        for (int i = 0; i < saveSlots.Length; i++)
        {
            saveSlots[i].group.alpha = 0;
        }

        for (int i = 0; i < saveSlots.Length; i++)
        {
            saveSlots[i].group.DOFade(1, 0.25f);
            yield return new WaitForEndOfFrame();
        }

        introSeq = false;
        for (int i = 0; i < saveSlots.Length; i++)
        {
            saveSlots[i].group.blocksRaycasts = true;
            saveSlots[i].button.interactable = true;
        }

        EventSystem.current.SetSelectedGameObject(saveSlots[0].button.gameObject);
        currentIndex = 0;

        PlayerGlobalData.Instance.currentSaveSlot = 0;
        SelectedSaveSlot = saveSlots[0];

        yield return new WaitForSeconds(0.1f);
        canInteract = true;
    }

    void Start()
    {
        // Button clicks go through Submit, so mouse and controller launches pass the same guards.
        for (int i = 0; i < saveSlots.Length; i++)
        {
            saveSlots[i].button.onClick.AddListener(Submit);
        }
    }

    void OnDestroy()
    {
        for (int i = 0; i < saveSlots.Length; i++)
        {
            // Removes the listeners added in Start; DOKill below stops any tween still running on
            // the group.
            saveSlots[i].button.onClick.RemoveAllListeners();
        }

        group.DOKill();
    }

    public void Hide()
    {
        // Selection is reset before deactivating. Deactivating also stops any coroutine running on
        // this object, such as ShowSequence.
        EventSystem.current.SetSelectedGameObject(saveSlots[0].button.gameObject);
        currentIndex = 0;

        PlayerGlobalData.Instance.currentSaveSlot = 0;
        SelectedSaveSlot = saveSlots[0];

        gameObject.SetActive(false);
        canInteract = false;
    }

    public void SelectUp()
    {
        currentIndex--;
        if (currentIndex < 0) currentIndex = 0;
        SelectSlot(currentIndex);
    }

    public void SelectDown()
    {
        currentIndex++;
        if (currentIndex >= saveSlots.Length) currentIndex = saveSlots.Length - 1;
        SelectSlot(currentIndex);
    }

    public void Submit()
    {
        // Null after DeselectSlots.
        if (SelectedSaveSlot == null)
        {
            return;
        }

        if (isInEraseMode || isInStartConfirmation || !canInteract || isLoading)
            return;

        PlayerGlobalData.Instance.currentSaveSlot = SelectedSaveSlot.slotNum;
        // Empty slots start a new game at once; occupied slots ask for confirmation first.
        StartCoroutine(SubmitActionSlot(SelectedSaveSlot.emptySave));
    }

    private float currentDelay = 0;


    private void Update()
    {
        if (!Application.isFocused) return;
        if (!canInteract)
            return;
        if (introSeq)
            return;
        if (isLoading)
            return;

        // This counter advances only while the screen accepts input, because the returns above
        // skip it.
        if (currentDelay < manager.delayBetweenInputs)
        {
            currentDelay += Time.unscaledDeltaTime;
            return;
        }

        manager.MenuInputs.MoveLeft.StateThreshold = 0.7f;
        manager.MenuInputs.MoveUp.StateThreshold = 0.7f;
        manager.MenuInputs.MoveDown.StateThreshold = 0.7f;
        manager.MenuInputs.MoveRight.StateThreshold = 0.7f;


        // List mode handles one of up, down, submit or cancel per frame, in that priority. Each
        // one resets the delay, so a held input repeats every delayBetweenInputs.
        if (!isInEraseMode && !isInStartConfirmation)
        {
            //VERTICAL
            if (manager.MenuInputs.MoveUp.IsPressed)
            {
                SelectUp();
                currentDelay = 0;
                return;
            }

            if (manager.MenuInputs.MoveDown.IsPressed)
            {
                SelectDown();
                currentDelay = 0;
                return;
            }

            if (manager.MenuInputs.Submit.IsPressed)
            {
                Submit();
                currentDelay = 0;
                return;
            }


            if (manager.MenuInputs.Cancel.IsPressed)
            {
                ToMainMenu();
                currentDelay = 0;
                return;
            }
        }
        else
        {
            // In erase mode no branch runs, and the delete popup handles its own input.
            if (isInStartConfirmation && !isInEraseMode)
            {
                if (manager.MenuInputs.Submit.IsPressed)
                {
                    ConfirmLaunchGame();
                    currentDelay = 0;
                    return;
                }

                if (manager.MenuInputs.Cancel.IsPressed)
                {
                    CancelLaunchGame();
                    currentDelay = 0;
                    return;
                }

                if (manager.MenuInputs.PageLeft.IsPressed)
                {
                    // Only saved slots can be erased; for an empty slot the press is ignored and
                    // the delay is not reset.
                    if (!SelectedSaveSlot.emptySave)
                    {
                        EraseRequest();
                        currentDelay = 0;
                    }
                }
            }
        }
    }

    public void SelectSlot(int i)
    {
        if (isLoading)
            return;

        // Skips reselection when nothing changes: holding up on slot 0 clamps the index back to 0,
        // so no sound replays.
        if (currentIndex == i && SelectedSaveSlot == saveSlots[i] && PlayerGlobalData.Instance.currentSaveSlot == i)
            return;
        currentIndex = i;
        PlayerGlobalData.Instance.currentSaveSlot = i;
        SelectedSaveSlot = saveSlots[i];
        // Moves the EventSystem selection to the slot's button.
        SelectedSaveSlot.button.Select();
        MasterAudio.PlaySoundAndForget(soundSelect, 0.5f);
    }

    public void DeselectSlots()
    {
        // The selection is kept while erasing or loading, since both act on SelectedSaveSlot.
        if (isLoading || isInEraseMode)
            return;
        SelectedSaveSlot = null;
        currentIndex = 0;
    }


    /// <summary>
    /// Like SelectSlot, but it never moves the EventSystem selection or plays a sound, and it
    /// writes the fields even when they are unchanged.
    /// </summary>
    public void SelectSlotMouse(int i)
    {
        if (!Application.isFocused) return;
        // Mouse selection is ignored while loading and while interaction is locked.
        if (isLoading || !canInteract)
            return;
        currentIndex = i;
        PlayerGlobalData.Instance.currentSaveSlot = i;
        SelectedSaveSlot = saveSlots[i];
    }


    /// <summary>
    /// Update calls this only outside erase mode, so the popup handlers are subscribed once per
    /// request; both the accept path and the refuse path unsubscribe them.
    /// </summary>
    public void EraseRequest()
    {
        Debug.Log("erase requested");
        isInEraseMode = true;
        deletePopUp.Show(PlayerGlobalData.Instance.SETTINGS.tableSettings.GetField("menu.deletefile").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID));
        deletePopUp.OnAccept += PopUpAccept;
        deletePopUp.OnRefuse += PopUpRefuse;
    }

    private void PopUpAccept()
    {
        StartCoroutine(EraseRequestAccepted());
    }

    private void PopUpRefuse()
    {
        // Erase mode stays on for 0.2 s after a refusal, so Update keeps ignoring confirmation
        // input during that time.
        Invoke("ClosePopupRefuse", 0.2f);
    }

    void ClosePopupRefuse()
    {
        deletePopUp.OnAccept -= PopUpAccept;
        deletePopUp.OnRefuse -= PopUpRefuse;
        isInEraseMode = false;
    }

    private bool isErasing;

    /// <summary>
    /// Gives the slot's erase 1.1 s before erase mode ends, then closes the confirmation and
    /// returns to the list.
    /// </summary>
    public IEnumerator EraseRequestAccepted()
    {
        Debug.Log("erase accepted");
        deletePopUp.OnAccept -= PopUpAccept;
        deletePopUp.OnRefuse -= PopUpRefuse;
        isErasing = true;
        SelectedSaveSlot.EraseRequestAccepted();
        yield return new WaitForSeconds(1.1f);
        isInEraseMode = false;
        isErasing = false;
        CancelLaunchGame();
    }

    public void EraseRequestCanceled()
    {
        Debug.Log("erase request canceled");
        isInEraseMode = false;
    }

    /// <summary>
    /// In the new-game path, isLoading is set before the first yield, so input stops at once. The
    /// fade, garbage collection and quality switch take 1 s, then another second passes before
    /// StartNewFile. The else path starts the confirmation coroutine without waiting for it.
    /// </summary>
    public IEnumerator SubmitActionSlot(bool newGame)
    {
        if (newGame)
        {
            manager.StopTitleMusic();
            isLoading = true;
            for (int i = 0; i < saveSlots.Length; i++)
            {
                saveSlots[i].group.blocksRaycasts = false;
            }

            group.DOFade(0, 1).SetUpdate(true);
            soundLaunch.Play();
            yield return new WaitForSeconds(1);
            GC.Collect();
            PlayerGlobalData.Instance.QUALITY.SetTitleScreenQuality(false);
            yield return new WaitForSeconds(1);
            StartNewFile();
            Debug.Log($"LAUNCHING NEW GAME IN SLOT [{SelectedSaveSlot.slotNum}]");
        }
        else
        {
            Debug.Log($"ASK LAUNCH SLOT [{SelectedSaveSlot.slotNum}]");
            StartCoroutine(StartConfirmationSequence());
        }
    }

    private IEnumerator StartConfirmationSequence()
    {
        // Set before any yield, so Submit and the list bindings stop immediately.
        isInStartConfirmation = true;
        canInteract = false;
        for (int i = 0; i < saveSlots.Length; i++)
        {
            saveSlots[i].group.blocksRaycasts = false;
            saveSlots[i].button.interactable = false;
        }

        // The chosen slot is shown as selected and every other slot is hidden.
        for (int i = 0; i < saveSlots.Length; i++)
        {
            if (saveSlots[i] == SelectedSaveSlot)
                saveSlots[i].ConfirmStartSelected();
            else
                saveSlots[i].ConfirmStartHide();
        }

        MasterAudio.PlaySound("UI Whoosh out", 0.7f);
        StartConfirmGroupPopup.DOComplete();
        StartConfirmGroupPopup.DOFade(1, 0.25f).SetUpdate(true);
        // Labels switch and input unlocks only after 0.5 s, by which time the 0.25 s popup fade is
        // over.
        yield return new WaitForSeconds(0.5f);
        txt_confirm.SetActive(true);
        txt_fileselec.SetActive(false);
        label_validate.SetActive(false);
        label_back.SetActive(false);
        label_erase.SetActive(true);


        StartConfirmGroupPopup.gameObject.SetActive(true);
        canInteract = true;
        // Slot buttons stay unclickable for the whole confirmation, so clicks cannot call Submit
        // again.
        for (int i = 0; i < saveSlots.Length; i++)
        {
            saveSlots[i].group.blocksRaycasts = false;
            saveSlots[i].button.interactable = false;
        }
    }

    private IEnumerator CancelConfirmationSequence()
    {
        canInteract = false;
        for (int i = 0; i < saveSlots.Length; i++)
        {
            saveSlots[i].CancelStartUnHide();
        }

        StartConfirmGroupPopup.DOComplete();
        StartConfirmGroupPopup.DOFade(0, 0.15f).SetUpdate(true);


        // Waits 0.25 s so the 0.15 s fade-out finishes before the popup is deactivated.
        yield return new WaitForSeconds(0.25f);
        isInStartConfirmation = false;
        StartConfirmGroupPopup.gameObject.SetActive(false);
        txt_confirm.SetActive(false);
        txt_fileselec.SetActive(true);
        label_validate.SetActive(true);
        label_back.SetActive(true);
        label_erase.SetActive(false);
        for (int i = 0; i < saveSlots.Length; i++)
        {
            saveSlots[i].group.blocksRaycasts = true;
        }
        canInteract = true;
    }

    public void StartNewFile()
    {
        if (isLaunchingNewFile)
            return;
        // Clears save-system state and marks the run as new before loading the south town's scene
        // at its introSpawn point.
        SaveSystem.ResetGameState();
        isLaunchingNewFile = true;
        Debug.Log("new game started");
        PlayerGlobalData.Instance.isNewGame = true;
        PlayerGlobalData.Instance.hasCompletedGame = false;
        PlayerGlobalData.Instance.NewGameResetValues();
        SaveSystem.LoadScene($"{PlayerGlobalData.Instance.GetSceneFromTown(TownZone.South)}@introSpawn");
    }


    /// <summary>
    /// Follows the same 2 s fade as a new game, then stores the slot number and, when present, the
    /// slot's summary data; otherwise the previous summary stays. LoadData runs before the scene
    /// name is built one frame later. For a town scene "X" with an empty checkpoint the name is
    /// "X@defaultSpawn", and "defaultSpawn" also becomes lastCheckpoint.
    /// </summary>
    public IEnumerator LoadSelectedSaveConfirmed()
    {
        manager.StopTitleMusic();
        SaveSystem.ResetGameState();
        isLoading = true;
        for (int i = 0; i < saveSlots.Length; i++)
        {
            saveSlots[i].group.blocksRaycasts = false;
        }

        group.DOFade(0, 1).SetUpdate(true);
        soundLaunch.Play();
        yield return new WaitForSeconds(1);
        GC.Collect();
        PlayerGlobalData.Instance.QUALITY.SetTitleScreenQuality(false);
        yield return new WaitForSeconds(1);
        PlayerGlobalData.Instance.currentSaveSlot = SelectedSaveSlot.slotNum;
        if (SelectedSaveSlot.summaryData != null)
        {
            PlayerGlobalData.Instance.summaryData = SelectedSaveSlot.summaryData;
        }

        PlayerGlobalData.Instance.LoadData();

        yield return new WaitForEndOfFrame();
        string cp = SelectedSaveSlot.checkpointName;
        if (String.IsNullOrEmpty(cp))
        {
            cp = "defaultSpawn";
        }

        var sceneName = PlayerGlobalData.Instance.GetSceneFromTown(SelectedSaveSlot.targetTown) + "@" + cp;
        PlayerGlobalData.Instance.lastCheckpoint = cp;
        PlayerGlobalData.Instance.CurrentZone = SelectedSaveSlot.targetTown;
        Debug.Log(sceneName);
        SaveSystem.LoadScene(sceneName);
        // Play time is counted from here, right after the load is requested.
        PlayerGlobalData.Instance.startPlayTime = DateTime.Now;
    }

    public void ConfirmLaunchGame()
    {
        // isLoading is set before the coroutine's first yield, so a second confirm in the same
        // frame is rejected.
        if (isLoading)
            return;
        StartCoroutine(LoadSelectedSaveConfirmed());
    }

    public void CancelLaunchGame()
    {
        // Also reached from EraseRequestAccepted to leave confirmation mode after an erase.
        if (isLoading)
            return;
        StartCoroutine(CancelConfirmationSequence());
    }

    public void ToMainMenu()
    {
        // Hide resets the selection to slot 0 before the main menu is shown.
        Hide();
        manager.menu_main.Show();
    }
}
