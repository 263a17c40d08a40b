/*
 * Wins as soon as any collider enters TargetLocation's trigger. The handler is attached in
 * StartMinigame and detached on cancel and on win; the remaining overrides only pass through to
 * Minigame.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class Minigame_Lost : Minigame
{

    public CollisionEventsListener TargetLocation;
    public override void CancelMinigame()
    {
        // Detached before the base cancel, so a trigger during the cancel cannot reach
        // WinMinigame.
        TargetLocation.onTriggerEnter -= TargetLocation_onTriggerEnter;
        base.CancelMinigame();
    }

    public override void CancelMinigameRequest()
    {
        base.CancelMinigameRequest();
    }

    public override void OnMinigameExitZone(CollisionEventsListener sourceCol, Collider other)
    {
        base.OnMinigameExitZone(sourceCol, other);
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
        // Removed first so a restart doesn't stack handlers; both exit paths remove it too.
        TargetLocation.onTriggerEnter -= TargetLocation_onTriggerEnter;
        TargetLocation.onTriggerEnter += TargetLocation_onTriggerEnter;
    }

    private void TargetLocation_onTriggerEnter(CollisionEventsListener arg1, Collider arg2)
    {
        // The entering collider is not checked; any object that triggers TargetLocation wins.
        WinMinigame();
    }

    public override void WinMinigame()
    {
        TargetLocation.onTriggerEnter -= TargetLocation_onTriggerEnter;
        base.WinMinigame();
    }
}
