/*
 * Runs a grid selection screen over kibblinSlots. OnFocus enables it and selects slot 0. Update
 * then reads menu inputs after a short delay and moves index around a cols by rows grid.
 * Select(int) tweens a selector to the slot, refreshes the UI screen and writes the actor name to
 * a Lua variable. Submit starts a conversation in BoxDialogue chosen by the slot's state, and
 * methods such as ValidateTrack and RemoveTracking act on the neighborhood manager's single
 * tracked slot. Two coroutines stagger the bulb activation and hold player controls until the
 * found cutscene reports it is done.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Playables;

public class KibblinTrackingView : MonoBehaviour
{
    /// <summary>
    /// Update does nothing while this is false. Interactable toggles it without changing enabled.
    /// </summary>
    public bool isFocused;
    public KibblinSlot[] kibblinSlots;
    public GameObject cam;
    public GameObject UI_Selector;
    [ReadOnly]
    public KibblinSlot selectedSlot;

    /// <summary>
    /// Slots are laid out row by row, with index = row * cols + column. For example, with cols 4
    /// and rows 2, index 6 is row 1, column 2.
    /// </summary>
    public int cols;
    public int rows;
    /// <summary>
    /// The minimum time in unscaled seconds between handled inputs. Counting unscaled time keeps
    /// navigation working while the game is paused.
    /// </summary>
    private float delay = 0.1f;

    /// <summary>
    /// OnFocus sets this to -0.5, so the first input is accepted about 0.6 s after opening; each
    /// handled press resets it to 0.
    /// </summary>
    private float currentDelay = 0;
    [ReadOnly]
    public int index = 0;

    private UI_GameViewManager gameViewManager;
    public SpiritBox parentBox;


    public Light bulbLight;

    [BoxGroup("conversations")]
    [ConversationPopup(false)]
    public string BoxDialogue;
    [BoxGroup("conversations")]
    public int conv_askTrack;
    [BoxGroup("conversations")]
    public int conv_askCancelTrack;
    [BoxGroup("conversations")]
    public int conv_found;

    [BoxGroup("conversations")]
    public int conv_exit;


    [SerializeField]
    public PlayableDirector KibblinFoundCutscene;

    private MenuActionsSet _menuInputs;

    [HideInInspector]
    public bool isCutsceneDone = false;


    private void Start()
    {
        // Select fetches this again if it is still null, so Select can run before Start.
        gameViewManager = PlayerGlobalData.Instance.UIMANAGER.gameView;
    }



    /// <summary>
    /// Disabling parentBox.usable stops the box from being used again while the screen is open.
    /// OnExit turns it back on.
    /// </summary>
    [Button("open")]
    public void OnFocus()
    {
        enabled = true;
        currentDelay = -0.5f;
        _menuInputs = PlayerGlobalData.Instance.UIMANAGER.MenuInputs;
        PlayerGlobalData.Instance.isInTrackingView = true;
        index = 0;
        Select(0);
        gameViewManager.ShowKibblinTrackScreen();
        isFocused = true;
        parentBox.usable.enabled = false;
    }

    /// <summary>
    /// Needs selectedSlot to be set, which the Select(0) in OnFocus does.
    /// </summary>
    [Button("close")]
    public void OnExit()
    {
        enabled = false;
        selectedSlot.Deselect();
        gameViewManager.HideKibblinTrackScreen();
        isFocused = false;
        parentBox.usable.enabled = true;

        PlayerGlobalData.Instance.isInTrackingView = false;
    }

    public void CancelRequest()
    {
        gameViewManager.HideKibblinTrackScreen();
        DialogueManager.StartConversation(BoxDialogue, parentBox.transform, parentBox.transform,conv_exit);

    }

    [Button("try buy")]
    public void TryBuy()
    {
        gameViewManager.HideKibblinTrackScreen();
        switch (selectedSlot.currentState)
        {
            case KibblinSlotState.Off:
                DialogueManager.StartConversation(BoxDialogue, parentBox.transform, parentBox.transform, conv_askTrack);
                break;
            case KibblinSlotState.On:
                DialogueManager.StartConversation(BoxDialogue, parentBox.transform, parentBox.transform, conv_found);
                break;
            case KibblinSlotState.Lost:
                DialogueManager.StartConversation(BoxDialogue, parentBox.transform, parentBox.transform, conv_askTrack);
                break;
            case KibblinSlotState.Tracked:
                //if already tracked, this is cancellation?
                if(PlayerGlobalData.Instance._neighborhoodManager.TrackedSlot==selectedSlot)
                {
                    DialogueManager.StartConversation(BoxDialogue, parentBox.transform, parentBox.transform, conv_askCancelTrack);
                }
                else
                {
                    DialogueManager.StartConversation(BoxDialogue, parentBox.transform, parentBox.transform, conv_askTrack);
                }
                break;
        }
    }

    public void ValidateTrack()
    {
        if (PlayerGlobalData.Instance._neighborhoodManager.TrackedSlot != null)
        {
            PlayerGlobalData.Instance._neighborhoodManager.TrackedSlot.Untrack();
        }
        selectedSlot.Track();
    }

    public void ConversationEndAfterTracking()
    {
        PlayerGlobalData.Instance.TUTORIALS.Show(tutos.mapTrack);
    }

    public void RemoveTracking()
    {
        // The neighborhood untracks its slot and hides the tracking line.
        PlayerGlobalData.Instance._neighborhoodManager.Untrack();
    }


    public void Select(int index)
    {
        if (selectedSlot != null)
        {
            selectedSlot.Deselect();
        }


        index = Mathf.Clamp(index, 0, kibblinSlots.Length - 1);

        selectedSlot = kibblinSlots[index];

        if (gameViewManager == null)
        {
            gameViewManager = PlayerGlobalData.Instance.UIMANAGER.gameView;
        }

        gameViewManager.UpdateKibblinTrackScreen(selectedSlot._actorName, selectedSlot.currentState);
        selectedSlot.Select();
        UI_Selector.gameObject.SetActive(true);
        UI_Selector.transform.DOKill();
        UI_Selector.transform.DOMove(selectedSlot.transform.position, 0.5f).SetEase(Ease.OutQuint);
        DialogueLua.SetVariable("SpiritBox.SelectedKibblin", selectedSlot._actorName);
        MasterAudio.PlaySoundAndForget(SFX_Select);

    }

    public void Select(KibblinSlot slot)
    {
        if (selectedSlot != null)
        {
            selectedSlot.Deselect();
        }


        selectedSlot = slot;
        selectedSlot.Select();
        MasterAudio.PlaySoundAndForget(SFX_SelectValidate);
    }

    public void Update()
    {
        if (!isFocused)
        {
            return;
        }
        if (_menuInputs == null)
        {
            return;
        }
        // Until the delay has passed, the frame only adds time and ignores input.
        if (currentDelay < delay)
        {
            currentDelay += Time.unscaledDeltaTime;
            return;
        }



        // All four directions get the 0.7 stick threshold again each frame before the presses are
        // read.
        _menuInputs.MoveLeft.StateThreshold = 0.7f;
        _menuInputs.MoveUp.StateThreshold = 0.7f;
        _menuInputs.MoveDown.StateThreshold = 0.7f;
        _menuInputs.MoveRight.StateThreshold = 0.7f;


        // Each direction is checked on its own, so several presses in one frame can each move the
        // index. The delay resets even when a move is blocked at an edge. For example, with cols
        // 4, up from index 5 goes to 1, and up from 2 is blocked.
        if (_menuInputs.MoveUp.WasPressed)
        {
            if (index >= cols)
            {
                index = index - cols;
                Select(index);
            }
            currentDelay = 0f;
        }
        if (_menuInputs.MoveDown.WasPressed)
        {
            // cols * rows - cols is the first index of the last row (4 for a 4 by 2 grid), so down
            // works only from rows above it.
            if (index < cols * rows - cols)
            {
                index = index + cols;
                Select(index);
            }
            currentDelay = 0f;
        }
        if (_menuInputs.MoveRight.WasPressed)
        {
            // The only bound is the last cell, so moving right from the end of a row goes to the
            // start of the next row. With cols 4, index 3 goes to 4. Moving left wraps the same
            // way in reverse.
            if (index < cols * rows - 1)
            {
                index = index + 1;
                Select(index);
            }
            currentDelay = 0f;
        }
        if (_menuInputs.MoveLeft.WasPressed)
        {
            if (index > 0)
            {
                index = index - 1;
                Select(index);
            }
            currentDelay = 0f;
        }


        if (_menuInputs.Submit.WasPressed)
        {
            TryBuy();
            currentDelay = 0f;
        }
        if (_menuInputs.Cancel.WasPressed)
        {
            CancelRequest();
            currentDelay = 0f;

        }
    }

    public void Interactable(bool i)
    {
        isFocused = i;
    }

    public void ActivateTrackingBulbs()
    {
        StartCoroutine(CR_activateBulbs());
    }
    [SerializeField]
    private GameObject SFX_KTSactivated;
    [BoxGroup("sounds")]
    [SoundGroup]
    [SerializeField]
    private string SFX_Select;
    [BoxGroup("sounds")]
    [SoundGroup]
    [SerializeField]
    private string SFX_SelectValidate;
    IEnumerator CR_activateBulbs()
    {
        for (int i = 0; i < kibblinSlots.Length; i++)
        {
            kibblinSlots[i].OnActivated?.Invoke();
            kibblinSlots[i].currentState = KibblinSlotState.Lost;
            if(SFX_KTSactivated.activeSelf)
            {
                SFX_KTSactivated.SetActive(false);   
            }
            SFX_KTSactivated.SetActive(true);
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void DeactivateBulbs()
    {
        for (int i = 0; i < kibblinSlots.Length; i++)
        {
            kibblinSlots[i].OnActivated?.Invoke();
        }
    }

    public IEnumerator Cr_WaitForCutsceneDone()
    {
        KibblinFoundCutscene.gameObject.SetActive(true);
        KibblinFoundCutscene.Play();
        while (!isCutsceneDone)
        {
            if (!PlayerGlobalData.Instance.PLAYER.OVERRIDEMOVEMENT)
            {
                PlayerGlobalData.Instance.PLAYER.BLOCKCONTROLS("Kibblin Found cutscene");
                PlayerGlobalData.Instance.PLAYER.currentPlayerState = MousePlayerController.PlayerState.inConversation;
            }            
            yield return null;
        }
    }

    public void KibblinFoundCutsceneDone()
    {
        isCutsceneDone = true;
        Invoke("ReturnControlsAfterKibblinFound", 1.5f);
        MasterAudio.PlaySoundAndForget("kibulb_active");
        
    }


    public void ReturnControlsAfterKibblinFound()
    {
        PlayerGlobalData.Instance.PLAYER.RETURNCONTROLS();
        PlayerGlobalData.Instance.PLAYER.currentPlayerState = MousePlayerController.PlayerState.Normal;
    }
}
