/*
 * Holds one note journal entry as an asset created from the editor menu: text fields, a picture,
 * an ID defaulting to -1, an expected and a current answer, and a clue variable chosen from a
 * Dialogue System popup.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

[CreateAssetMenu(fileName = "NoteJournalEntry", menuName = "_Electricity/Note Journal Entry", order = 2)]
public class NoteJournalEntryData : ScriptableObject
{
    [SerializeField]
    public string zone;
    [SerializeField]
    public string actor;
    [SerializeField]
    private string description;
    [SerializeField]
    public string key_desc;
    public Sprite picture;
    public int ID = -1;
    public bool hasAnswer;
    public string answer="";
    public string currentAnswer="";
    [VariablePopup(false)]
    public string savedClueVariable;
    public bool active;
}
