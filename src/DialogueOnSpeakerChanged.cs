/*
 * Recolors the dialogue title border and background from the speaking actor's Lua Color field when
 * the speaker changes. The remembered name is cleared at each conversation start.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI.ProceduralImage;

public class DialogueOnSpeakerChanged : MonoBehaviour
{
    string lastSpeakerName;
    [SerializeField] ProceduralImage TitleBg;
    [SerializeField] ProceduralImage TitleBorder;
    void OnConversationStart(Transform actor)
    {
        lastSpeakerName = string.Empty;
        
    }
    void OnConversationLine(Subtitle subtitle)
    {
        if (subtitle.speakerInfo.Name != lastSpeakerName)
        {
            lastSpeakerName = subtitle.speakerInfo.nameInDatabase;

            Color c;
            if (ColorUtility.TryParseHtmlString(
                PixelCrushers.DialogueSystem.DialogueLua.GetActorField(DialogueManager.masterDatabase.GetActor(subtitle.speakerInfo.id).Name, "Color").asString,
                out c))
            {
                TitleBorder.color = c;
                // Multiplying also halves alpha, so alpha is reset: (1, 0.6, 0.2, 1) gives a
                // background of (0.5, 0.3, 0.1, 1).
                Color kk = c * 0.5f;
                kk.a = 1;
                TitleBg.color = kk;
            }

        }


    }
   
    
}
