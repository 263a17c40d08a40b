/*
 * Tracks journal notes whose state lives in Dialogue System Lua variables: 0 is hidden, 1 shown
 * and 2 answered. Awake indexes the entries by ID, and the setters write the variable, trigger the
 * journal notification and refresh the persistent note icon. That icon shows while any entry is
 * shown or answered.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

public class NotesManager : MonoBehaviour
{
    public PlayerGlobalData _manager;
    public UI_Manager UIMANAGER;
    public TextTable NotesTextTable;
    public enum EntryState
    {
        Hidden,
        Show,
        Answered
    }
    
    [SerializeField] private NoteJournalEntryData[] NotesData;
    public Dictionary<int, NoteJournalEntryData> JournalEntries = new Dictionary<int, NoteJournalEntryData>();
    
    public void Awake()
    {
        for (int i = 0; i < NotesData.Length; i++)
        {
            // Dictionary.Add throws on a repeated key, so IDs in NotesData must be unique.
            JournalEntries.Add(NotesData[i].ID, NotesData[i]);
        }
        RefreshNotePersistentNotif();
    }
    
    public void RefreshNotePersistentNotif()
    {
        // Stops at the first shown or answered entry; the icon hides only if none is.
        foreach (NoteJournalEntryData data in JournalEntries.Values)
        {
            EntryState state = GetNoteState(data);
            if (state == EntryState.Show || state == EntryState.Answered)
            {
                UIMANAGER.gameView.PersistentNoteIconShow();
                return;
            }
        }
        UIMANAGER.gameView.PersistentNoteIconHide();
    }

    /// <summary>
    /// Any variable value other than 0, 1 or 2 is logged and treated as Hidden.
    /// </summary>
    public EntryState GetNoteState(NoteJournalEntryData data)
    {
        int state = DialogueLua.GetVariable(data.savedClueVariable).AsInt;
        if (state == 0)
        {
            return EntryState.Hidden;
        }
        else if (state == 1)
        {
            return EntryState.Show;
        }
        else if (state == 2)
        {
            return EntryState.Answered;
        }
        else
        {
            Debug.LogWarning("ERROR variable not correct for [" + data.key_desc + "]");
            return EntryState.Hidden;
        }
        
    }
    
    /// <summary>
    /// Only a shown note becomes answered; hidden or answered notes and unknown IDs stay unchanged.
    /// </summary>
    public void StoryClueOpened(int ID)
    {
        NoteJournalEntryData data;
        if (JournalEntries.TryGetValue(ID, out data))
        {
            if (GetNoteState(data) == EntryState.Show)
            {
                SetEntryState(ID, EntryState.Answered);
            }
        }
    }

    public EntryState StatefromID(int ID)
    {
        NoteJournalEntryData data;
        if (JournalEntries.TryGetValue(ID, out data))
        {
            return GetNoteState(data);
        }
        else
        {
            // An unknown ID reads the same as a note that was never revealed.
            return EntryState.Hidden;
        }
    }
    
    [Button("Set State")]
    public void SetEntryState(int ID, EntryState state)
    {
        NoteJournalEntryData data;
        if (JournalEntries.TryGetValue(ID, out data))
        {
            
            switch (state)
            {
                case EntryState.Hidden:
                    DialogueLua.SetVariable(data.savedClueVariable, 0);
                    break;
                case EntryState.Show:
                    UIMANAGER.gameView.TriggerNoteJournalNotification();
                    DialogueLua.SetVariable(data.savedClueVariable, 1);
                    break;
                case EntryState.Answered:
                    UIMANAGER.gameView.TriggerNoteJournalNotification();
                    DialogueLua.SetVariable(data.savedClueVariable, 2);
                    break;
                
            }
            UIMANAGER.gameView.TriggerNoteJournalNotification();
        }
        else
        {
            Debug.LogWarning($"No entry with ID[{ID}]");
        }
        // Runs even for an unknown ID.
        RefreshNotePersistentNotif();
    }
    
    /// <summary>
    /// Values outside 0 to 2 fall back to Hidden. Unlike the other overload, there is no extra
    /// notification after the switch, so Hidden triggers none.
    /// </summary>
    public void SetEntryState(int ID, int stateInt)
    {
        EntryState state = EntryState.Hidden;
        if (stateInt == 0) state = EntryState.Hidden;
        if (stateInt == 1) state = EntryState.Show;
        if (stateInt == 2) state = EntryState.Answered;
        NoteJournalEntryData data;
        if (JournalEntries.TryGetValue(ID, out data))
        {
            
            switch (state)
            {
                case EntryState.Hidden:
                    DialogueLua.SetVariable(data.savedClueVariable, 0);
                    break;
                case EntryState.Show:
                    UIMANAGER.gameView.TriggerNoteJournalNotification();
                    DialogueLua.SetVariable(data.savedClueVariable, 1);
                    break;
                case EntryState.Answered:
                    UIMANAGER.gameView.TriggerNoteJournalNotification();
                    DialogueLua.SetVariable(data.savedClueVariable, 2);
                    break;
                
            }
        }
        else
        {
            Debug.LogWarning($"No entry with ID[{ID}]");
        }
        RefreshNotePersistentNotif();
    }
    
   

}
