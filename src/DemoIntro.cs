/*
 * Runs the game's title screen. Start resets the logo, start button and container canvas groups
 * and then launches a coroutine. The coroutine fades in the logo and the start prompt, then waits
 * for the menu Submit input. After that it hands control back to the player, starts the East
 * reveal cutscene through East_StoryFlow, fades the container out and destroys its own object.
 */
using Cinemachine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;

public class DemoIntro : MonoBehaviour
{
    MousePlayerController player;
    public GameObject demoIntroObject;
    public GameObject camintro;
    public CanvasGroup Container;
    public CanvasGroup ScreenLogo;
    public CanvasGroup StartButton;
    public UI_WorldToScreen QuestBubble;
    public GameObject SFX_Start;
    public GameObject Blackbars;
    public NeighborhoodManager manager;
    MenuActionsSet MenuInputs;
    private List<UI_ButtonPromptSwap> promptSwaps;

    public East_StoryFlow Eastflow;

    // Start is called before the first frame update
    void Start()
    {
        player = PlayerGlobalData.Instance.PLAYER;
        QuestBubble.ForceHide();
        promptSwaps = new List<UI_ButtonPromptSwap>(GetComponentsInChildren<UI_ButtonPromptSwap>(true));
        MenuInputs = PlayerGlobalData.Instance.UIMANAGER.MenuInputs;

        demoIntroObject.gameObject.SetActive(true);
        ScreenLogo.gameObject.SetActive(true);
        StartButton.gameObject.SetActive(true);
        Blackbars.SetActive(false);
        Container.alpha = 1;
        ScreenLogo.alpha = 0;
        StartButton.alpha = 0;

        // Start assigns player, MenuInputs and the starting alpha values before the coroutine
        // reads them.
        StartCoroutine(DemoIntroFlow());
    }

    public IEnumerator DemoIntroFlow()
    {

        // Hiding the game view waits until after the current frame's other Start calls have run.
        yield return new WaitForEndOfFrame();
        PlayerGlobalData.Instance.UIMANAGER.gameView.Hide();

        ScreenLogo.DOFade(1, 1);

        // Realtime waits ignore Time.timeScale, so the intro timing holds even while game time is
        // paused.
        yield return new WaitForSecondsRealtime(0.5f);

        StartButton.DOFade(1, .5f);

        yield return new WaitForSecondsRealtime(1f);

        yield return new WaitUntil(() => { return MenuInputs.Submit.WasPressed; });

        // Turning the sound object off and on again re-runs its enable behaviour, even when it was
        // already active.
        SFX_Start.SetActive(false);
        SFX_Start.SetActive(true);
        StartButton.alpha = 0;
        Container.DOFade(0, 2.5f).SetUpdate(true);
        player.RETURNCONTROLS();
        Eastflow.StartEastReveal();
        camintro.gameObject.SetActive(false);

        // This 2.5 s wait matches the container fade. Destroythis then removes the object another
        // 0.5 s later, so the whole fade finishes before the object goes.
        yield return new WaitForSecondsRealtime(2.5f);
        Destroythis();

    }

    public void Destroythis()
    {
        Destroy(this.gameObject, .5f);
    }
}
