/*
 * Shows one quest entry, with the Dialogue System's markup tags parsed out of the text first.
 */
using TMPro;
using UnityEngine;

public class UI_QuestEntryDescription : MonoBehaviour
{
    public TextMeshProUGUI TMP_EntryDescription;
    public Transform Separator;

    public void InitEntry(string desc)
    {
        TMP_EntryDescription.text = PixelCrushers.DialogueSystem.FormattedText.Parse(desc, null).text;
    }
}
