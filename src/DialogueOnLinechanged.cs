/*
 * Raises OnLineChanged for each conversation line whose text differs from the last non-empty one.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DialogueOnLinechanged : MonoBehaviour
{
    public UnityEvent OnLineChanged;
    string lastDialogue;
    void OnConversationLine(Subtitle subtitle)
    {
        // Empty lines are skipped without updating lastDialogue, so in "A", "", "A" the second "A"
        // raises nothing.
        if (string.IsNullOrEmpty(subtitle.dialogueEntry.DialogueText))
        {
            return;
        }

        if (lastDialogue != subtitle.dialogueEntry.DialogueText)
        {
            lastDialogue = subtitle.dialogueEntry.DialogueText;

            OnLineChanged?.Invoke();
        }
       


    }
   
    
}
