/*
 * Shows a clue panel that pauses the game and blocks player controls until a menu cancel, close or
 * submit input closes it. ShowObject sets up the pause and arms the isBlocked flag that Update
 * polls. HideObject undoes that setup and raises OnClosed. It then may mark the clue as opened in
 * the notes manager and overwrite the state of other notes.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using UnityEngine.Events;

public class ClueDisplay : MonoBehaviour
{
    public int clueID = -1;
    public GameObject panelCanvas;
    public bool isBlocked;
    public GameObject UsableRoot;
    /// <summary>
    /// Time since ShowObject. Update ignores input until this exceeds 0.4 seconds, so the press
    /// that opened the panel does not close it at once.
    /// </summary>
    float currentDelay;

    [Header("CLUE note")]
    public bool updateClue;


    [Header("CLUE note")]
    public bool overrideClueList;
    public int[] cluesIDs;
    /// <summary>
    /// Paired by index with cluesIDs and must be at least as long. For example, cluesIDs {3, 7}
    /// with EntriesState {1, 2} sets note 3 to state 1 and note 7 to state 2.
    /// </summary>
    public int[] EntriesState;
    public bool skipIfSuperiorNoteNotHidden;
    public int[] superiorsNotes; // if they are not hidden

    public UnityEvent OnClosed;
    void Update()
    {


        if ((currentDelay) <= 0.4f)
        {
            currentDelay += Time.deltaTime;
            return;
        }

        if (isBlocked)
        {


            if (PlayerGlobalData.Instance.UIMANAGER.MenuInputs.Cancel.IsPressed || PlayerGlobalData.Instance.UIMANAGER.MenuInputs.Close.IsPressed || PlayerGlobalData.Instance.UIMANAGER.MenuInputs.Submit.IsPressed)
            {
                HideObject();


            }
        }
    }

    public void ShowObject()
    {
        currentDelay = 0f;
        PlayerGlobalData.Instance.PLAYER.BLOCKCONTROLS("clue display");
        PlayerGlobalData.Instance.PLAYER.StopCameraMovement();
        PlayerGlobalData.Instance.UIMANAGER.gameView.ShowBlackBars();
        PlayerGlobalData.Instance.UIMANAGER.gameView.HideUsableControls();
        PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.Pause;
        PlayerGlobalData.Instance.UIMANAGER.gameView.EnergyContainerSetVisibility(false);
        panelCanvas.SetActive(true);

        isBlocked = true;

    }
    private void HideObject()
    {
        PlayerGlobalData.Instance.PLAYER.EndConversation();
        PlayerGlobalData.Instance.UIMANAGER.gameView.HideBlacksBars();
        PlayerGlobalData.Instance.UIMANAGER.gameView.ShowUsableControls();
        panelCanvas.SetActive(false);
        isBlocked = false;
        PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.Game;
        PlayerGlobalData.Instance.UIMANAGER.gameView.EnergyContainerSetVisibility(true);
        // Turning the root off and on again fires its OnDisable and OnEnable callbacks.
        UsableRoot.SetActive(false);
        UsableRoot.SetActive(true);

        OnClosed?.Invoke();
        // -1 means no clue is linked, so the notes manager is told only when a real ID is set and
        // updateClue is on.
        if (clueID != -1 && updateClue)
        {

            UpdateClue();
        }

        if (overrideClueList)
        {
            OverrideClues();
        }
    }

    public void UpdateClue()
    {
        PlayerGlobalData.Instance.NOTES.StoryClueOpened(clueID);
    }

    public void OverrideClues()
    {
        // If any superior note is anything other than Hidden, the whole override is skipped.
        if (skipIfSuperiorNoteNotHidden)
        {
            for (int i = 0; i < superiorsNotes.Length; i++)
            {
                if (PlayerGlobalData.Instance.NOTES.StatefromID(superiorsNotes[i]) != NotesManager.EntryState.Hidden)
                {
                    return;
                }
            }
        }

        for (int i = 0; i < cluesIDs.Length; i++)
        {
            PlayerGlobalData.Instance.NOTES.SetEntryState(cluesIDs[i], EntriesState[i]);
        }
    }

}
