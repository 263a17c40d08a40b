/*
 * Coordinates the HUD, pause menu, map and photo mode around the shared
 * PlayerGlobalData.GAMESTATE. Update polls input each frame and starts coroutine sequences that
 * switch the state, freeze or restore Time.timeScale, move between audio mixer snapshots and show
 * or hide the matching views. _inPauseTransition is set while a pause, map or photo sequence runs.
 * ShowPause, HidePause, the photo-mode methods and HideMap refuse to start while it is set, so two
 * transitions cannot interleave. Conversation and quest callbacks adjust HUD pieces and the quest
 * tracker. Cursor visibility is recomputed every frame from the game state and the input device in
 * use.
 */
using Cinemachine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using InControl;
using Map;
using Map.Pins;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.SequencerCommands;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class UI_Manager : MonoBehaviour
{
    public PlayerGlobalData _playerGlobalData;
    [HideInInspector] public bool canInteractWithUI=true;
    [HideInInspector]
    public bool isInPopup;

    public UI_PauseViewManager pauseView;
    public UI_GameViewManager gameView;
    public MapController mapController;
    public PhotoModeController photoModeManager;
    public PinData _playerPinData;
    public GameObject dialogueView;
    /// <summary>
    /// Invoked by the pause, map and photo-mode entry sequences once timeScale is already 0, so
    /// photo mode and the map also count as a pause for listeners.
    /// </summary>
    public Action OnPause;
    /// <summary>
    /// Invoked as the last step of each exit sequence, after GAMESTATE is back to Game and the
    /// selector is re-enabled.
    /// </summary>
    public Action OnResume; 
    /// <summary>
    /// Invoked at the start of each exit sequence, before the 0.2 s wait, while GAMESTATE still
    /// holds the menu state.
    /// </summary>
    public Action OnResumeStart;
    public GameObject CanvasAutoSave;
    public bool hideObjectiveMarker;
    public bool hideClueAnswers;

    /// <summary>
    /// When set, ShowPause returns at once and Update neither opens nor closes the map; HidePause
    /// and the photo-mode toggle are not affected.
    /// </summary>
    public bool blockAllMenus;

    public bool forceHideQuestTrackingText;

    [SerializeField] public CanvasGroup FadeCanvas;
    /// <summary>
    /// Built in Awake and also read from other components through
    /// PlayerGlobalData.Instance.UIMANAGER, for example by the number response menu.
    /// </summary>
    [HideInInspector] public MenuActionsSet MenuInputs;
    [HideInInspector] CharacterActionsSet _playerActionsSet;
    /// <summary>
    /// While set, onQuestActivated leaves the currently tracked quest alone instead of tracking the
    /// new one.
    /// </summary>
    [HideInInspector] public bool isTrackingQuest;

    [Title("Audio")]
    [SerializeField] private AudioMixerSnapshot Snap_PauseMenu;
    [SerializeField] AudioMixerSnapshot Snap_Dialogue;
    [SerializeField] AudioMixerSnapshot Snap_Game;
    [SerializeField] AudioMixerSnapshot Snap_Telepathy;

    [SerializeField] public GameObject WaterMark;
    /// <summary>
    /// Only consulted in Game or cutscene state while the player is in a conversation; everywhere
    /// else the cursor rule ignores it.
    /// </summary>
    [HideInInspector] public bool allowCursor;


    [SerializeField] MousePlayerController _player;

    public Action OnPhotoEnter;
    public Action OnPhotoExit;

    [HideInInspector] public bool _inPauseTransition;
    /// <summary>
    /// Set between StartTelepathyConversation and EndTelepathyConversation; StartConversation skips
    /// the dialogue snapshot while it is true so the telepathy mix is kept.
    /// </summary>
    bool inTelepathy;

    [ConversationPopup(false)] public string enddemodialogue;

    /// <summary>
    /// MenuInputs is created here, in Awake, so components that read it from their own Start or
    /// later find it already built.
    /// </summary>
    public void Awake()
    {
        mapController.Initialize();
        HideCursor();
        MenuInputs = new MenuActionsSet();
        MenuInputs.CreateActions();
    }

    public void Start()
    {
        gameView.Show();
        pauseView.Hide();

        dialogueView.gameObject.SetActive(true);


        pauseView.manager = this;
    }

    /// <summary>
    /// DOComplete first jumps any running fade to its end value, so that tween cannot overwrite the
    /// alpha reset. The 1 s WaitForSeconds matches the fade length and runs on scaled time.
    /// </summary>
    public IEnumerator FadeToBlack()
    {
        FadeCanvas.DOComplete();
        FadeCanvas.alpha = 0;
        FadeCanvas.gameObject.SetActive(true);
        FadeCanvas.DOFade(1, 1);

        yield return new WaitForSeconds(1f);
    }

    /// <summary>
    /// The canvas stays active for the whole 1 s fade-out and is switched off afterwards so it
    /// stops covering the screen.
    /// </summary>
    public IEnumerator EndFade()
    {
        FadeCanvas.DOComplete();

        FadeCanvas.alpha = 1;
        FadeCanvas.DOFade(0, 1);
        FadeCanvas.gameObject.SetActive(true);
        yield return new WaitForSeconds(1f);

        FadeCanvas.gameObject.SetActive(false);

    }

    public void Update()
    {
        // Skipping unfocused frames means no menu toggles or cursor changes happen while the
        // window is in the background.
        if (!Application.isFocused) return;


        //check GAMESTATE to decide hiding the whole HUD
        if (PlayerGlobalData.Instance.isInLoading && gameView.isshowing == true)
        {
            gameView.Hide();
        }
        else
        if (PlayerGlobalData.Instance.isInLoading == false && gameView.isshowing == false && PlayerGlobalData.Instance.GAMESTATE == PlayerGlobalData.GameState.Game && PlayerGlobalData.Instance.PLAYER.currentPlayerState != MousePlayerController.PlayerState.inConversation )
        {
            gameView.Show();
        } 

        // Hides the HUD in every non-Game state, for example Pause, map or photo, independent of
        // loading.
        if (PlayerGlobalData.Instance.GAMESTATE != PlayerGlobalData.GameState.Game && gameView.isshowing == true)
        {
           gameView.Hide();
        }
      
       
        // Menus stay closed while blockAllMenus is set, the player is in a wire, a replacing
        // sequence is running, or a scene is loading.
        if (!blockAllMenus && _player.isInWire == false && _player.isInReplacingSequence == false && PlayerGlobalData.Instance.isInLoading == false)
        {
            if (_playerGlobalData.GAMESTATE == PlayerGlobalData.GameState.Game && _playerGlobalData.PLAYER.IsGrounded() == true && _playerGlobalData.PLAYER.currentPlayerState != MousePlayerController.PlayerState.inConversation && _playerGlobalData.PLAYER.isInTeleportSequence == false)
            {
                // WasPressed, as for closing, so a key still held from closing the map does not open
                // it again.
                if (_playerGlobalData.PLAYER.PlayerInputs.OpenMap.WasPressed == true)
                {
                    ShowMap();
                }
            }
            else if (_playerGlobalData.GAMESTATE == PlayerGlobalData.GameState.map)
            {
                // Closing accepts OpenMap or Cancel on the press frame, but OpenMenu on any frame
                // it is held.
                if (_playerGlobalData.PLAYER.PlayerInputs.OpenMap.WasPressed || MenuInputs.Cancel.WasPressed || _playerGlobalData.PLAYER.PlayerInputs.OpenMenu.IsPressed)
                {
                    HideMap();
                }
            }
        }

        //TOGGLE PHOTO MODE
        if (_playerGlobalData.PLAYER.PlayerInputs.PhotoMode.WasPressed && _playerGlobalData.upg_photo.purchased == true)
        {
            if (_playerGlobalData.GAMESTATE == PlayerGlobalData.GameState.Game && _playerGlobalData.PLAYER.currentPlayerState != MousePlayerController.PlayerState.inConversation && _playerGlobalData.PLAYER.isInTeleportSequence == false)
            {
                EnterPhotoMode();
            }
            else if (_playerGlobalData.GAMESTATE == PlayerGlobalData.GameState.photo)
            {
                ExitPhotoMode();
            }
        }


        //if state is GAME -> hide mouse cursor
        if (_playerGlobalData.GAMESTATE == PlayerGlobalData.GameState.Game || _playerGlobalData.GAMESTATE == PlayerGlobalData.GameState.cutscene)
        {
            if (_player.currentPlayerState == MousePlayerController.PlayerState.inConversation && allowCursor == true)
            {
                ShowCursor();
            }
            else
            {
                HideCursor();
            }
        }
        //else if state is MAP or MENU -> show mouse cursor
        else if (_playerGlobalData.GAMESTATE == PlayerGlobalData.GameState.map || _playerGlobalData.GAMESTATE == 0 || _playerGlobalData.inShop == true)
        {
            if (PlayerGlobalData.Instance.ControllerInputs == false && PlayerGlobalData.Instance.UsingKeyboard == false)
            {
                ShowCursor();
            }
            else
            {
                HideCursor();
            }
        }


        // These keys run after the state rule, so their effect lasts only until a later frame's
        // state rule sets the cursor again.
        if (Input.GetKeyDown(KeyCode.RightControl))
        {
            ShowCursor();
        }
        if (Input.GetKeyDown(KeyCode.LeftControl))
        {
            HideCursor();
        }


    }

    //SHOW PAUSE
    public void ShowPause()
    {
        if (blockAllMenus) return;

        if (!_inPauseTransition)
        {
            StartCoroutine(ShowPauseSeq());
        }
    }

    /// <summary>
    /// GAMESTATE is set before timeScale is zeroed. The wait uses WaitForSecondsRealtime because a
    /// scaled wait would never finish while timeScale is 0. Menu quality is switched on only after
    /// the 0.2 s transition.
    /// </summary>
    private IEnumerator ShowPauseSeq()
    {
        _inPauseTransition = true;

        //SOUND->Snap to pausemenu
        Snap_PauseMenu.TransitionTo(1);
        _player.StopCameraMovement();
        _playerGlobalData.GAMESTATE = PlayerGlobalData.GameState.Pause;
        _player.selector.enabled = false;
        // set the game paused and show the UI player
        Time.timeScale = 0;
        pauseView.Show();
        gameView.Hide();
        OnPause?.Invoke();

        yield return new WaitForSecondsRealtime(0.2f);
        _inPauseTransition = false;

        PlayerGlobalData.Instance.QUALITY.SetMenuQuality(true);
    }


    //HIDE PAUSE
    public void HidePause()
    {
        if (!_inPauseTransition)
        {
            StartCoroutine(HidePauseSeq());
        }
    }

    /// <summary>
    /// Time resumes immediately, but GAMESTATE stays Pause until after the 0.2 s realtime wait.
    /// Update therefore cannot open the map or photo mode while the menu is still closing.
    /// </summary>
    private IEnumerator HidePauseSeq()
    {
        _inPauseTransition = true;
        pauseView.questView.UpdateTracker();

        OnResumeStart?.Invoke();

        //SOUND->Snap to gamesnapshot
        Time.timeScale = 1;

        Snap_Game.TransitionTo(1);

        pauseView.Hide();
        gameView.Show();

        HideCursor();

        yield return new WaitForSecondsRealtime(0.2f);
        // switch back to game mode
        _playerGlobalData.GAMESTATE = PlayerGlobalData.GameState.Game;
        _player.selector.enabled = true;

        _inPauseTransition = false;

        PlayerGlobalData.Instance.QUALITY.SetMenuQuality(false);

        OnResume?.Invoke();
    }

    public void EnterPhotoMode()
    {
        if (!_inPauseTransition)
        {
            StartCoroutine(EnterPhotoModeSeq());
        }
    }

    /// <summary>
    /// Follows the pause sequence but shows the photo-mode view. It does not stop camera movement
    /// and does not touch menu quality.
    /// </summary>
    public IEnumerator EnterPhotoModeSeq()
    {
        _inPauseTransition = true;

        //SOUND->Snap to pausemenu
        Snap_PauseMenu.TransitionTo(1);

        _playerGlobalData.GAMESTATE = PlayerGlobalData.GameState.photo;
        _player.selector.enabled = false;
        // set the game paused and show the UI player
        Time.timeScale = 0;
        OnPhotoEnter?.Invoke();
        photoModeManager.Show();
        gameView.Hide();
        OnPause?.Invoke();

        yield return new WaitForSecondsRealtime(0.2f);
        _inPauseTransition = false;
    }

    public void ExitPhotoMode()
    {
        if (!_inPauseTransition)
        {
            StartCoroutine(ExitPhotoModeSeq());
        }
    }

    /// <summary>
    /// Mirrors HidePauseSeq. GAMESTATE stays photo during the 0.2 s wait, so the photo toggle
    /// cannot re-enter until the sequence finishes.
    /// </summary>
    public IEnumerator ExitPhotoModeSeq()
    {
        _inPauseTransition = true;
        OnResumeStart?.Invoke();

        //SOUND->Snap to gamesnapshot
        Time.timeScale = 1;

        Snap_Game.TransitionTo(1);

        photoModeManager.Hide();
        OnPhotoExit?.Invoke();
        gameView.Show();

        yield return new WaitForSecondsRealtime(0.2f);
        // switch back to game mode
        _playerGlobalData.GAMESTATE = PlayerGlobalData.GameState.Game;
        _player.selector.enabled = true;

        _inPauseTransition = false;

        OnResume?.Invoke();
    }

    //MAP
    public void ShowMap()
    {
        StartCoroutine(OpenMapSeq());
    }

    public void HideMap()
    {
        if (_inPauseTransition)
        {
            return;
        }

        if (!_inPauseTransition)
        {
            StartCoroutine(HideMapSeq());
        }
    }

    /// <summary>
    /// The fade-in tween uses SetUpdate(true) so it runs on unscaled time after timeScale is set to
    /// 0. Without it, the alpha would stay at 0.
    /// </summary>
    private IEnumerator OpenMapSeq()
    {
        _inPauseTransition = true;

        //SOUND->Snap to pausemenu
        Snap_PauseMenu.TransitionTo(1);

        _player.StopCameraMovement();
        _playerGlobalData.GAMESTATE = PlayerGlobalData.GameState.map;
        _player.selector.enabled = false;
        // set the game paused and show the UI player
        Time.timeScale = 0;
        mapController.Show(_playerPinData);
        gameView.Hide();
        OnPause?.Invoke();

        mapController.CanvasGrp.DOComplete();
        mapController.CanvasGrp.alpha = 0;
        mapController.CanvasGrp.DOFade(1, 0.2f).SetUpdate(true);
        yield return new WaitForSecondsRealtime(0.2f);

        PlayerGlobalData.Instance.QUALITY.SetMenuQuality(true);
        _inPauseTransition = false;
    }

    /// <summary>
    /// Menu quality is dropped before the fade-out starts. mapController.Hide waits until the 0.2 s
    /// fade has finished so the fade stays visible.
    /// </summary>
    private IEnumerator HideMapSeq()
    {
        PlayerGlobalData.Instance.QUALITY.SetMenuQuality(false);
        _inPauseTransition = true;

        //SOUND-> snap to gamesnapshot
        Snap_Game.TransitionTo(1);

        OnResumeStart?.Invoke();
        Time.timeScale = 1;
        gameView.Show();
        HideCursor();

        mapController.CanvasGrp.DOComplete();
        mapController.CanvasGrp.alpha = 1;
        mapController.CanvasGrp.DOFade(0, 0.2f).SetUpdate(true);
        yield return new WaitForSecondsRealtime(0.2f);
        mapController.Hide();
        // switch back to game mode
        _playerGlobalData.GAMESTATE = PlayerGlobalData.GameState.Game;
        _player.selector.enabled = true;

        _inPauseTransition = false;

        OnResume?.Invoke();
    }

    /// <summary>
    /// Uses a slower 1.5 s snapshot blend than the 1 s menu transitions.
    /// </summary>
    public void StartTelepathyConversation()
    {
        inTelepathy = true;
        //SOUND-> SNAP TELEPATHY
        Snap_Telepathy.TransitionTo(1.5f);
    }

    public void EndTelepathyConversation()
    {
        //SOUND-> BACK TO GAME
        Snap_Game.TransitionTo(1.5f);
        inTelepathy = false;
    }

    /// <summary>
    /// Hides the HUD elements not wanted during dialogue and shows the black bars. Tutorials are
    /// hidden instantly rather than faded.
    /// </summary>
    public void StartConversation()
    {
        gameView.ShowBlackBars();
        gameView.EnergyContainerSetVisibility(false);
        gameView.ShowRadarEquipped(false);
        gameView.HideMainQuestTracker();
        gameView.PersistentNoteIconHide();
        pauseView.questView.ObjectiveMarker.OnGamePaused();

        if (inTelepathy == false)
        {
            //SOUND->snap to dialogue
            Snap_Dialogue.TransitionTo(1);
        }
        _playerGlobalData.TUTORIALS.HideInstant();

    }

    public void EndConversation()
    {
        // While in a shop, the HUD keeps its conversation layout and the audio snapshot is left
        // unchanged.
        if (_playerGlobalData.inShop == false)
        {
            gameView.HideBlacksBars();
            gameView.EnergyContainerSetVisibility(true);
            // The radar widget reappears only if the radar upgrade is currently equipped.
            gameView.ShowRadarEquipped(PlayerGlobalData.Instance.upg_radar.equipped);
            gameView.ResumeMainQuestTracker();
            _playerGlobalData.NOTES.RefreshNotePersistentNotif();
            pauseView.questView.ObjectiveMarker.OnGameResumed();

            //SOUND->Snap back to game
            Snap_Game.TransitionTo(1);
        }
    }



    /// <summary>
    /// Refreshes the tracker before saving so the saved state follows the notification.
    /// </summary>
    public void showQuestNotification()
    {
        gameView.TriggerQuestNotification();
        pauseView.questView.UpdateTracker();
        _playerGlobalData.SaveData();
    }
    public void onQuestActivated(string quest)
    {
        string questName = QuestLog.GetQuestTitle(quest);
        gameView.questStartEndNotification.ShowQuestStart(questName);
        // If a quest is already being tracked, a newly activated quest only shows its start banner
        // and does not take over tracking.
        if (isTrackingQuest == false) pauseView.questView.TrackQuest(quest);//make sure we don't change the current tracked quest at start
        _playerGlobalData.SaveData();
    }

    /// <summary>
    /// Tracking is dropped only when the completed quest is the tracked one. In that case the
    /// Dialogue System variable named by savedTrackedQuest is emptied as well.
    /// </summary>
    public void onQuestCompleted(string quest)
    {
        string questName = QuestLog.GetQuestTitle(quest);
        gameView.questStartEndNotification.ShowQuestEnd(questName);


        if (pauseView.questView._currentTrackedQuest != null && pauseView.questView._currentTrackedQuest == quest)
        {
            pauseView.questView.OnUntrack();
            DialogueLua.SetVariable(pauseView.questView.savedTrackedQuest, string.Empty);

        }

        pauseView.questView.UpdateTracker();
    }





    /// <summary>
    /// CancelInvoke before Invoke restarts the 2 s timer, so several saves in a row keep the
    /// indicator up until 2 s after the last one. Invoke runs on scaled time, so while timeScale is
    /// 0 the hide waits until time resumes.
    /// </summary>
    public void ShowAutoSaveProgress()
    {
        CanvasAutoSave.gameObject.SetActive(true);
        CancelInvoke("HideAutoSaveProgress");
        Invoke("HideAutoSaveProgress", 2f);
    }

    public void HideAutoSaveProgress()
    {
        CanvasAutoSave.gameObject.SetActive(false);
    }

    public void ShowCursor()
    {
        // Returns early when already visible. With controller input flagged it does nothing, so
        // the cursor stays hidden for controller players.
        if (UnityEngine.Cursor.visible == true) return;

        if (_playerGlobalData.ControllerInputs == false )
        {
            UnityEngine.Cursor.visible = true;
            UnityEngine.Cursor.lockState = CursorLockMode.None;
        }
    }

    /// <summary>
    /// Locked mode pins the cursor to the window centre while hidden, so mouse movement drives the
    /// game rather than a pointer.
    /// </summary>
    public void HideCursor()
    {

        if (UnityEngine.Cursor.visible == false) return;
        UnityEngine.Cursor.visible = false;
        UnityEngine.Cursor.lockState = CursorLockMode.Locked;

    }
}
