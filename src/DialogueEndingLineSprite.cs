/*
 * Each time it is enabled during a conversation, shows the continue sprite when the current state
 * has responses and the end-of-conversation sprite otherwise.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;

public class DialogueEndingLineSprite : MonoBehaviour
{
    [SerializeField] Sprite continueSprite;
    [SerializeField] Sprite endConvSprite;
    [SerializeField] Image continueImage;
    void OnEnable()
    {
        if (DialogueManager.isConversationActive)
        {
            continueImage.sprite = DialogueManager.currentConversationState.hasAnyResponses ? continueSprite : endConvSprite;
        }
    }
   
    
}
