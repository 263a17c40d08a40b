/*
 * Shows and hides a minigame's objective panel, and for music zones its music, as the player's
 * zone collider enters, stays in or leaves this trigger. Entering shows it only when no minigame
 * is current and the spirit is Started. Staying also shows it for any later state once the spirit
 * has talked once. When an interruptible minigame is current, a zone with higher priority takes
 * over by clearing the other zone's isShowing. Leaving hides the panel and saves its progress text
 * for the next Show.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class MinigameObjectiveZone : MonoBehaviour
{
    public Minigame TargetMinigame;
    public int priority;
    public bool isShowing;
    /// <summary>
    /// Holds the progress text saved from the UI on Hide and written back on Show. It stays null
    /// until the first Hide, so the UI text is left as it is.
    /// </summary>
    string progressText;
    public bool isMusicZone;
    /// <summary>
    /// Waits one realtime second, unaffected by timeScale, before registering on the minigame.
    /// Until then the minigame's zone is null, so priority checks in other zones return early.
    /// </summary>
    IEnumerator Start()
    {
        yield return new WaitForSecondsRealtime(1f);
        TargetMinigame._MinigameObjectiveZone = this;
    }
    public void OnTriggerEnter(Collider other)
    {
        // Enter, stay and exit all do nothing while returning to title or teleporting, so no show
        // or hide happens mid-transition.
        if (PlayerGlobalData.Instance.goingBackToTitle || PlayerGlobalData.Instance.PLAYER.isInTeleportSequence)
            return;

        if (other.CompareTag("PlayerZoneCollider"))
        {
            TryShow();
        }
    }
    public void OnTriggerStay(Collider other)
    {
        if (PlayerGlobalData.Instance.goingBackToTitle || PlayerGlobalData.Instance.PLAYER.isInTeleportSequence)
            return;

        if (other.CompareTag("PlayerZoneCollider") && !isShowing)
        {
            if (PlayerGlobalData.Instance.currentMinigame == null)
            {                
                if (TargetMinigame == null)
                    return;
                if (TargetMinigame._SpiritFragment == null)
                    return;
                if (TargetMinigame._SpiritFragment._spiritState == SpiritFragment.SpiritState.Hidden)
                    return;

                // Unlike TryShow, which needs the Started state, Stay accepts any state after
                // Hidden but only after the first conversation.
                if (!TargetMinigame._SpiritFragment.alreadyTalkedOnce)
                    return;

                Show();
            }
            else
            {
                Minigame currentMiniGame = PlayerGlobalData.Instance.currentMinigame;

                if (!currentMiniGame.CanBeInterupted)
                    return;

                if (currentMiniGame._MinigameObjectiveZone == null)
                    return;

                // Only a strictly higher priority takes over. With equal priorities, such as 2 and
                // 2, the zone already showing keeps its objective.
                if(currentMiniGame._MinigameObjectiveZone.priority < priority)
                {
                    currentMiniGame._MinigameObjectiveZone.isShowing = false;
                    Show();
                }
            }
        }
    }
    public void OnTriggerExit(Collider other)
    {
        if (PlayerGlobalData.Instance.goingBackToTitle || PlayerGlobalData.Instance.PLAYER.isInTeleportSequence)
            return;

        if (other.CompareTag("PlayerZoneCollider"))
        {
            if(PlayerGlobalData.Instance.currentMinigame!=null)
            {
                Minigame currentMiniGame = PlayerGlobalData.Instance.currentMinigame;
                if (!currentMiniGame.CanBeInterupted)
                    return;

                // Leaving this zone while another activity's zone is showing, or while that activity
                // has no zone yet, only clears the flag; hiding here would remove its objective and music.
                if (currentMiniGame!=TargetMinigame && (currentMiniGame._MinigameObjectiveZone == null || currentMiniGame._MinigameObjectiveZone.isShowing))
                {
                    isShowing = false;
                    return;
                }
            }
            TryHide();
        }
    }
    void TryShow()
    {
        if (PlayerGlobalData.Instance == null)
            return;
        if (PlayerGlobalData.Instance.currentMinigame == null)
        {
            if (TargetMinigame == null)
                return;
            if (TargetMinigame._SpiritFragment == null)
                return;
            if (TargetMinigame._SpiritFragment._spiritState == SpiritFragment.SpiritState.Started)
            {
                Show();
            }
        }
        else
        {
            Minigame currentMiniGame = PlayerGlobalData.Instance.currentMinigame;

            if (!currentMiniGame.CanBeInterupted)
                return;

            if (currentMiniGame._MinigameObjectiveZone == null)
                return;

            if (currentMiniGame._MinigameObjectiveZone.priority < priority)
            {
                // As in OnTriggerStay, the replaced zone is marked as not showing, so its Stay shows
                // its objective again once the player leaves this zone.
                currentMiniGame._MinigameObjectiveZone.isShowing = false;
                Show();
            }
        }
    }
    public void TryHide()
    {
        if (isShowing)
        {
            Hide();
        }
    }
    void Show()
    {
        // During a break nothing changes and isShowing stays false, so OnTriggerStay tries again
        // on each physics step until the break ends.
        if (TargetMinigame._SpiritFragment.isInBreak) return;
        isShowing = true;
        PlayerGlobalData.Instance.UIMANAGER.gameView.isShowingZoneObjective = true;
        if (!string.IsNullOrEmpty(progressText))
            PlayerGlobalData.Instance.UIMANAGER.gameView.minigameObjective.TMP_Progress.text = progressText;
        TargetMinigame.ShowMinigameObjective();
        if(isMusicZone)
        {
            // Even in a music zone, music starts only when this zone's minigame is the current
            // one.
            if(PlayerGlobalData.Instance.currentMinigame == TargetMinigame)
            {
                TargetMinigame.StartMusic();
            }
        }
    }
    void Hide()
    {
        isShowing = false;
        // Read before HideMinigameObjective runs, so the saved text is what the panel last showed.
        progressText = PlayerGlobalData.Instance.UIMANAGER.gameView.minigameObjective.TMP_Progress.text;
        if (isMusicZone)
        {
            if (PlayerGlobalData.Instance.currentMinigame == TargetMinigame)
            {
                TargetMinigame.StopMusicResume();
            }
        }
        TargetMinigame.HideMinigameObjective();
        PlayerGlobalData.Instance.UIMANAGER.gameView.isShowingZoneObjective = false;
        // With the zone objective gone, a tracked quest's tracker is resumed.
        if (PlayerGlobalData.Instance.UIMANAGER.isTrackingQuest)
        {
            PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.QuestTracker.Resume();
        }
    }
}
