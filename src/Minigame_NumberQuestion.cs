/*
 * Minigame type that holds a questionsNumbers setting. Every lifecycle override here only calls
 * its Minigame base method, so starting, cancelling, restarting, resuming, winning and objective
 * updates behave exactly as in the base class.
 */
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using UnityEngine;

public class Minigame_NumberQuestion : Minigame
{
    /// <summary>
    /// Public so it can be set in the inspector; nothing in this class reads it.
    /// </summary>
    public int questionsNumbers;

    public override void CancelMinigame()
    {
        base.CancelMinigame();
    }

    public override void CancelMinigameRequest()
    {
        base.CancelMinigameRequest();
    }

    public override void UpdateMinigameObjective(string textToAppend)
    {
        base.UpdateMinigameObjective(textToAppend);
    }

    public override void RestartMinigame()
    {
        base.RestartMinigame();
    }

    public override void RestartMinigameRequest()
    {
        base.RestartMinigameRequest();
    }

    public override void Resume()
    {
        base.Resume();
    }

    public override void Start()
    {
        base.Start();
    }

    public override void StartMinigame()
    {
        base.StartMinigame();
    }

    public override void WinMinigame()
    {
        base.WinMinigame();
    }
}
