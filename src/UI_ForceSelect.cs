/*
 * FastForward stops a running typewriter on its first call and advances the conversation through
 * the dialogue UI only when no typewriter is playing.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class UI_ForceSelect : MonoBehaviour
{
    public AbstractDialogueUI ui;
    public AbstractTypewriterEffect typewriter;
    public PlayerGlobalData _playerGlobalData;

    public void Update()
    {
    }

    void FastForward()
    {
        if (typewriter != null)
        {
            if (typewriter.isPlaying)
            {
                typewriter.Stop();
                return;
            }
        }
        ui.OnContinue();

    }
}
