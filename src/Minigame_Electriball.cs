/*
 * Runs a timed ball-passing game: a ball travels in a loop through the other actors, the player
 * and the spirit fragment, and the player must trigger a shock explosion as it arrives.
 * ElectriBallUpdate, started by name from StartMinigame, sets up the scene, counts down and
 * animates every pass. It opens an input window near the end of the pass to the player and closes
 * it when the player's own pass begins. Player_OnShockExplosion scores a press inside that window
 * through SucceedPass, a missed window resets the score through FailPass, and reaching targetScore
 * runs WinSequence. isPaused, set by the cancel and restart requests and cleared by Resume, holds
 * the pass loop.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// ELETRIKBALL 
/// player tem que clicar no botão certo na hora certa
/// </summary>
public class Minigame_Electriball : Minigame
{
    [TitleAttribute("eletrikball")]
    public MinigameActor[] OtherPlayers;
    public Transform SpiritGamePosition;
    public Transform Ball;
    public Transform BallFinalPosition;
    /// <summary>
    /// Seconds for one pass between neighbours in the loop.
    /// </summary>
    public float BallPassTime;
    public float BallWaitTime;
    public int targetScore = 3;
    /// <summary>
    /// Peak height added on top of ballInitY, scaled by BallCurve over each pass.
    /// </summary>
    public float BallY;
    public AnimationCurve BallCurve;

    /// <summary>
    /// Seconds before the end of the pass toward the player at which presses start to count.
    /// </summary>
    private float InputTimingWindows = 1;

    public float ballInitScale = 0.04f;
    public float ballFinalScale = 0.2f;
    public bool playerCanShoot;
    public int currentScore;
    /// <summary>
    /// Set by the first press in a window; later presses in the same window are ignored.
    /// </summary>
    bool playerPressRegistered;
    public bool gameStarted;
    private float ballInitY;
    public GameObject VIZ_BallExplosionVFX;
    public GameObject UI_Electriball;
    public TextMeshProUGUI TMP_Count;
    public bool isPaused;
    public override void Start()
    {
        base.Start();
    }
    void OnDisable()
    {
        
    }

    /// <summary>
    /// Started by string so the StopCoroutine calls by name can end it.
    /// </summary>
    public IEnumerator ElectriBallUpdate()
    {
        _player.OnShockExplosion += Player_OnShockExplosion;
        _SpiritFragment.CM_ConversationCam.SetActive(true);
        currentScore = 0;
        
        yield return new WaitForSeconds(0.5f);

        Ball.transform.position = _SpiritFragment.transform.position;
        Ball.gameObject.SetActive(true);

        Ball.transform.localScale = Vector3.zero;
        Ball.DOScale(ballInitScale, 0.2f).SetEase(Ease.OutBounce);

        // Baseline height for every later arc, taken once the ball sits at the spirit fragment.
        ballInitY = Ball.transform.position.y;

        yield return new WaitForSeconds(0.3f);

        ShowOtherPlayers();
        CamFocusBall();
        _SpiritFragment.CM_ConversationCam.SetActive(false);
        Ball.DOMove(OtherPlayers[0].transform.position, 0.5f, false);

        _SpiritFragment.transform.position = SpiritGamePosition.position;
        _SpiritFragment.transform.rotation = SpiritGamePosition.rotation;

        _player.ResetVelocity();
        Vector3 targetPos = Ball.position;
        // Keeping the player's own height makes the turn toward the ball horizontal.
        targetPos.y = _player.transform.position.y;

        _player.transform.LookAt(targetPos, Vector3.up);

        gameStarted = true;

        //setup the order of passes

        Transform[] gamePlayers = new Transform[OtherPlayers.Length + 2]; //+mouse+sprit
        for (int i = 0; i < OtherPlayers.Length; i++)
        {
            gamePlayers[i] = OtherPlayers[i].transform;
        }

        gamePlayers[gamePlayers.Length - 2] = _player.transform;
        gamePlayers[gamePlayers.Length - 1] = _SpiritFragment.transform;

        // Order is the other actors, then the player, then the spirit fragment: with three other
        // actors, indices 0-2 are theirs, playerTurn is 3 and prevPlayerTurn is 2, whose pass
        // sends the ball to the player.
        int playerTurn = gamePlayers.Length - 2;
        int prevPlayerTurn = gamePlayers.Length - 3;

        DialogueManager.ShowAlert("3", 1f);
        yield return new WaitForSeconds(1);
        DialogueManager.ShowAlert("2", 1f);
        yield return new WaitForSeconds(1);
        DialogueManager.ShowAlert("1", 1f);
        yield return new WaitForSeconds(1);
        DialogueManager.ShowAlert("START !", 0.75f);
        UI_Electriball.SetActive(true);

        while (gameStarted)
        {
            //Loop through gamePlayers
            while (isPaused)
            {
                yield return null;
            }

            for (int i = 0; i < gamePlayers.Length; i++)
            {
                Vector3 startPos = gamePlayers[i].position;

                // The last entry passes back to index 0, closing the loop.
                int destinationPosIndex = i == gamePlayers.Length - 1 ? 0 : i + 1;

                //play player anim
                if (i != playerTurn)
                {
                    //other players
                    gamePlayers[i].transform.DOPunchScale(Vector3.one, 0.3f, 10);
                }

                Vector3 destinationPos = gamePlayers[destinationPosIndex].position;

                //move ball to parent with anim
                for (float duration = BallPassTime, t = 0; t < duration; t += Time.deltaTime)
                {
                    Vector3 pos = Vector3.Lerp(startPos, destinationPos, t/duration);

                    // Horizontal position is a straight lerp while height follows BallCurve, so a
                    // curve value of 1 lifts the ball BallY above ballInitY.
                    pos.y = ballInitY + (BallCurve.Evaluate(t / duration) * BallY);

                    Ball.transform.position = pos;


                    if (i == prevPlayerTurn)
                    {
                        // With BallPassTime 2 the window opens once t reaches 1;
                        // PlayerEnterInputWindow runs once, since playerCanShoot then stays true.
                        if ((duration - t) <= InputTimingWindows)
                        {
                            if (!playerCanShoot)
                            {
                                PlayerEnterInputWindow();
                            }
                        }
                    }

                    // The window closes on the first frame of the player's own pass, scoring a
                    // miss if no press landed.
                    if (i == playerTurn)
                    {
                        if (playerCanShoot)
                        {
                            PlayerExitInputWindow();
                        }
                    }

                    // The player keeps turning toward the ball on every pass except the incoming
                    // one.
                    if (i != prevPlayerTurn)
                    {
                        _player.ResetVelocity();
                        targetPos = Ball.position;
                        targetPos.y = _player.transform.position.y;

                        _player.transform.LookAt(targetPos, Vector3.up);

                    }

                    // Waiting here before t advances keeps the ball frozen mid-pass while paused.
                    while (isPaused)
                    {
                        yield return null;
                    }

                    yield return null;
                }

                // A press already registered skips the wait so the ball leaves the player at once;
                // otherwise the window stays open through BallWaitTime.
                if (i == prevPlayerTurn)
                {
                    if (!playerPressRegistered)
                    {
                        yield return new WaitForSeconds(BallWaitTime);

                    }

                } else
                {
                    yield return new WaitForSeconds(BallWaitTime);

                }

                yield return null;
            }
            yield return null;
        }
    }

    public IEnumerator WinSequence()
    {
        // Ends the pass loop so no further window opens or closes during the finale.
        StopCoroutine("ElectriBallUpdate");

        PlayerGlobalData.Instance.UIMANAGER.gameView.HideInteractButton();
        UI_Electriball.SetActive(false);

        yield return new WaitForSeconds(0.25f);

        //Win Anim
        Ball.DOMove(BallFinalPosition.position, 2f).SetEase(Ease.OutQuart);

        yield return new WaitForSeconds(2);

        Ball.DOScale(0, 1.5f).SetEase(Ease.InBounce);

        // The ball is hidden at 1.4 s, just before the 1.5 s shrink ends, and the explosion effect
        // takes its place.
        yield return new WaitForSeconds(1.4f);

        Ball.gameObject.SetActive(false);

        VIZ_BallExplosionVFX.SetActive(true);

        yield return new WaitForSeconds(1.2f);

        for (int i = 0; i < OtherPlayers.Length; i++)
        {
            OtherPlayers[i].Hide();
        }

        _SpiritFragment.CM_ConversationCam.SetActive(true);

        WinMinigame();

        _player.OnShockExplosion -= Player_OnShockExplosion;
    }

    void PlayerEnterInputWindow()
    {
        playerCanShoot = true;
        playerPressRegistered = false;
    }
    /// <summary>
    /// A window that closes without a press counts as a failed pass.
    /// </summary>
    void PlayerExitInputWindow()
    {
        if (!playerPressRegistered)
        {
            FailPass();
        }

        playerCanShoot = false;
        PlayerGlobalData.Instance.UIMANAGER.gameView.HideInteractButton();
    }

    /// <summary>
    /// Only the first press while the window is open counts.
    /// </summary>
    private void Player_OnShockExplosion()
    {
        if (playerCanShoot)
        {
            if (!playerPressRegistered)
            {
                playerPressRegistered = true;

                SucceedPass();
            }
        }
    }

    void SucceedPass()
    {
        currentScore++;

        // Ball size tracks progress: with targetScore 3 and the default scales, a score of 1 grows
        // it to about 0.093.
        Ball.DOScale(Mathf.Lerp(ballInitScale, ballFinalScale, (float)currentScore / (float)targetScore), 0.33f).SetEase(Ease.OutBounce);

        TMP_Count.text = currentScore.ToString();

        TMP_Count.transform.DOPunchScale(Vector3.one, 1.0f, 5, 0.75f);

        // WinSequence runs as its own coroutine and stops the pass loop itself.
        if (currentScore >= targetScore)
        {
            StartCoroutine(WinSequence());
        }
    }
    void FailPass()
    {
        currentScore = 0;

        TMP_Count.text = currentScore.ToString();

        TMP_Count.transform.DOPunchScale(Vector3.one, 0.4f, 2, 0);


        // Kills the ball's running tweens, such as a growth from SucceedPass, before shrinking it
        // back.
        Ball.DOKill();

        Ball.DOScale(ballInitScale, 0.2f).SetEase(Ease.OutBounce);

    }


    void CamFocusBall()
    {
        OptionalCamera.m_LookAt = Ball.transform;
    }

    void CamFocusSpirit()
    {
        OptionalCamera.m_LookAt = _SpiritFragment.transform;
    }

    void ShowOtherPlayers()
    {
        for (int i = 0; i < OtherPlayers.Length; i++)
        {
            OtherPlayers[i].Reveal();
        }
    }

    void HideOtherPlayers()
    {
        for (int i = 0; i < OtherPlayers.Length; i++)
        {
            OtherPlayers[i].Hide();
        }
    }

    /// <summary>
    /// Tears down the game: clearing gameStarted ends the outer loop, and the coroutine is stopped
    /// by the same name StartMinigame used.
    /// </summary>
    public void StopEletrikball()
    {
        gameStarted = false;
        Ball.gameObject.SetActive(false);
        UI_Electriball.SetActive(false);
        HideOtherPlayers();
        StopCoroutine("ElectriBallUpdate");
        _player.OnShockExplosion -= Player_OnShockExplosion;
    }

    public override void CancelMinigame()
    {
        base.CancelMinigame();

        StopEletrikball();
    }
    public override void CancelMinigameRequest()
    {
        base.CancelMinigameRequest();
        // Cancel and restart requests look at the spirit fragment and hold the pass loop until
        // Resume refocuses on the ball and unpauses.
        CamFocusSpirit();
        PauseMinigame();
    }
    public override void RestartMinigame()
    {
        base.RestartMinigame();

        // Stops the pass loop and hides its objects; StartMinigame starts a fresh run.
        StopCoroutine("ElectriBallUpdate");

        UI_Electriball.gameObject.SetActive(false);
        Ball.gameObject.SetActive(false);
    }

    public void PauseMinigame ()
    {
        isPaused = true;
    }

    public override void Resume()
    {
        base.Resume();
        CamFocusBall();
        isPaused = false;

    }
    public override void RestartMinigameRequest()
    {
        base.RestartMinigameRequest();
        CamFocusSpirit();
        PauseMinigame();
    }

    public override void StartMinigame()
    {
        base.StartMinigame();
        // Cleared here so a pause left over from a request does not hold the new run.
        isPaused = false;
        StartCoroutine("ElectriBallUpdate");

        _player.MINIGAMEOVERRIDECONTROL(PlayerSpeedMultiplier);
    }
    public override void WinMinigame()
    {
        // The camera switches to the spirit fragment before the base win logic runs.
        this.CamFocusSpirit();
        base.WinMinigame();
    }
}
