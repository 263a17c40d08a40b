/*
 * Runs the title screen. Start hides the menus, resets dialogue and save state, plays the intro
 * cutscene, fades in the music, and enables input after about 1.1 seconds. While the screen is
 * Opening, a press moves through the logo states. Three flags decide the step: canAutoShowLogo,
 * isAutoShowingLogo and logoOnScreen. Each step's coroutine clears canInput for half a second. The
 * last step hides the logo and shows the main menu. From then on, Update ignores input.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using InControl;
using UnityEngine;
using UnityEngine.Playables;
using PixelCrushers.DialogueSystem;
using PixelCrushers;
using Sirenix.OdinInspector;

public class UI_TitleScreenManager : MonoBehaviour
{
    public ScreenState currentScreen;
    [HideInInspector]
    public MenuActionsSet MenuInputs; //== null na start

    [BoxGroup("menu refs")]
    public UI_MainMenu menu_main;
    [BoxGroup("menu refs")]
    public UI_OptionMenu menu_options;
    [BoxGroup("menu refs")]
    public UI_SaveSelection menu_saveSelect;
    [BoxGroup("menu refs")]
    public UI_DebugMenuTitle menu_debugTitle;
    [BoxGroup("menu refs")]
    public UI_SettingViewManager menu_settings;

    [BoxGroup("Title Animation seq")]
    public Animator LogoAnimator;
    [BoxGroup("Title Animation seq")]
    public GameObject LogoRoot;
    [BoxGroup("Title Animation seq")]
    public PlayableDirector introCutscene;
    [BoxGroup("Title Animation seq")]
    public AudioSource titleMusic;

    [BoxGroup("Game Complete Extra")]
    public GameObject FX_Stars;
    [BoxGroup("Game Complete Extra")]
    public LilaNoPowers_CutsceneModel cutsceneShaderControl;
    public enum ScreenState
    {
        Opening,
        MainMenu,
        Options,
        SaveSelect,
        Debug
    }
    public float delayBetweenInputs = 0.05f;
    /// <summary>
    /// False from Awake until Start's one-second wait ends, and again during each logo step's
    /// half-second wait.
    /// </summary>
    bool canInput = true;
    /// <summary>
    /// Cleared as soon as the logo appears on its own or is forced or dismissed. After that,
    /// AutoShowLogo does nothing.
    /// </summary>
    bool canAutoShowLogo = true;
    public void Awake()
    {
        canInput = false;
        currentScreen = ScreenState.Opening;
        // Settings are restored in Awake, before Start's first wait.
        PlayerGlobalData.Instance.RestoreSettings();
    }
    public IEnumerator Start()
    {
        menu_main.Hide();
        menu_options.Hide();
        menu_saveSelect.Hide();
        menu_debugTitle.Hide();

        yield return new WaitForSeconds(0.1f);

        //reset save systems
        DialogueManager.ResetDatabase(DatabaseResetOptions.RevertToDefault);
        SaveSystem.ResetGameState();

        // Held at Pause here. Update keeps it from drifting to any state other than Game while the
        // screen is Opening.
        PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.Pause;
        currentScreen = ScreenState.Opening;
        PlayerGlobalData.Instance.UIMANAGER.gameView.Hide();

        MenuInputs = PlayerGlobalData.Instance.UIMANAGER.MenuInputs;


        // Any completed save among the first three slots turns on the stars and the guardian look
        // on the title model.
        if (CheckGameComplete())
        {
            FX_Stars.gameObject.SetActive(true);
            cutsceneShaderControl.MouseMaterial_SetGuardianMode(true);
        }


        introCutscene.Play();


        titleMusic.volume = 0;
        titleMusic.Play();
        // The music starts silent and fades to 0.4 volume over one second.
        titleMusic.DOFade(0.4f, 1f);

        yield return new WaitForSeconds(1f);
        canInput = true;
        menu_options.settingsView.PauseMenuSettingsToMainMenu();

        PlayerGlobalData.Instance.PLAYER.transform.position = new Vector3(6.1443f, -12.13f, 4.838f);
        PlayerGlobalData.Instance.PLAYER.BLOCKCONTROLS("title");

        PlayerGlobalData.Instance.DisableGlobalSavers();

        PlayerGlobalData.Instance.UIMANAGER.gameView.Hide();

        PlayerGlobalData.Instance.QUALITY.SetTitleScreenQuality(true);

        PlayerGlobalData.Instance.firstLaunch = false;

    }


    /// <summary>
    /// Checks save slots 0, 1 and 2 in order, reading each slot's GameSummary entry. It returns
    /// true at the first slot marked complete, so slots past 2 are never looked at. Empty slots are
    /// skipped.
    /// </summary>
    public bool CheckGameComplete()
    {
        if (SaveSystem.HasSavedGameInSlot(0))
        {
            GameSummarySaver.Data data = SaveSystem.Deserialize<GameSummarySaver.Data>(SaveSystem.storer.RetrieveSavedGameData(0).GetData("GameSummary"));
            if (data.gameComplete) return true;
        }
        if (SaveSystem.HasSavedGameInSlot(1))
        {
            GameSummarySaver.Data data = SaveSystem.Deserialize<GameSummarySaver.Data>(SaveSystem.storer.RetrieveSavedGameData(1).GetData("GameSummary"));
            if (data.gameComplete) return true;
        }
        if (SaveSystem.HasSavedGameInSlot(2))
        {
            GameSummarySaver.Data data = SaveSystem.Deserialize<GameSummarySaver.Data>(SaveSystem.storer.RetrieveSavedGameData(2).GetData("GameSummary"));
            if (data.gameComplete) return true;
        }
        return false;
    }

    public void StopTitleMusic()
    {
        titleMusic.DOFade(0, 1f);
    }
    public void OnAnyButtonPressed()
    {
        // The order matters. A press during the automatic logo animation cuts it short. A press
        // with the logo already shown dismisses it. Otherwise the logo is shown at once. So
        // reaching the menu takes two or three presses.
        if (isAutoShowingLogo)
        {
            StartCoroutine(ForceEndAutoShowAnim());
        }
        else
        if (logoOnScreen)
        {
            StartCoroutine(LogoDisppearSeq());
        }
        else
        {
            StartCoroutine(ForceShowLogoFast());
        }
    }
    public IEnumerator LogoDisppearSeq()
    {
        canAutoShowLogo = false;
        canInput = false;
        LogoAnimator.Play("Disappear");
        MasterAudio.PlaySound("UI Whoosh out", 0.6f);
        yield return new WaitForSeconds(0.5f);

        canInput = true;
        // After the switch to MainMenu, Update no longer reacts, and the menus handle input
        // themselves.
        currentScreen = ScreenState.MainMenu;
        LogoRoot.gameObject.SetActive(false);
        menu_main.Show();
    }
    public IEnumerator ForceShowLogoFast()
    {
        isAutoShowingLogo = false;
        canInput = false;
        canAutoShowLogo = false;
        LogoRoot.gameObject.SetActive(true);
        LogoAnimator.Play("Fast");
        // The logo counts as on screen at once, so the next accepted press dismisses it.
        logoOnScreen = true;
        yield return new WaitForSeconds(0.5f);
        canInput = true;
    }

    bool logoOnScreen = false;
    bool isAutoShowingLogo = false;
    public void AutoShowLogo()
    {
        if (canAutoShowLogo)
        {
            LogoRoot.gameObject.SetActive(true);
            canAutoShowLogo = false;
            isAutoShowingLogo = true;
        }
    }
    public void AutoShowLogoDone()
    {
        logoOnScreen = true;
        isAutoShowingLogo = false;
    }
    public IEnumerator ForceEndAutoShowAnim()
    {
        canInput = false;
        // After the crossfade, AutoShowLogoDone marks the logo as on screen, so the next press
        // dismisses it.
        LogoAnimator.CrossFade("TitleLogo_Loop", 0.1f);
        yield return new WaitForSeconds(0.5f);
        AutoShowLogoDone();
        canInput = true;
    }
    public void Update()
    {
        if (!canInput) return;
        // Presses are ignored while the window is out of focus.
        if (!Application.isFocused) return;
        if (currentScreen == ScreenState.Opening)
        {
            if (MenuInputs != null)
            {
                // anyKeyDown fires only on the frame a key goes down. The action checks are true
                // while held, so a held action button runs each step again once canInput returns.
                if (Input.anyKeyDown || PlayerGlobalData.Instance.PLAYER.PlayerInputs.Shock.IsPressed
                 || PlayerGlobalData.Instance.PLAYER.PlayerInputs.Interact.IsPressed
                 || PlayerGlobalData.Instance.PLAYER.PlayerInputs.Crouch.IsPressed
                 || PlayerGlobalData.Instance.PLAYER.PlayerInputs.SpeakFollower.IsPressed
                 || PlayerGlobalData.Instance.PLAYER.PlayerInputs.PhotoMode.IsPressed
                 || PlayerGlobalData.Instance.PLAYER.PlayerInputs.Squeak.IsPressed
                 || PlayerGlobalData.Instance.PLAYER.PlayerInputs.OpenMenu.IsPressed
                 || PlayerGlobalData.Instance.PLAYER.PlayerInputs.OpenMap.IsPressed
                 || PlayerGlobalData.Instance.PLAYER.PlayerInputs.EletricMode.IsPressed
                 || PlayerGlobalData.Instance.PLAYER.PlayerInputs.RecenterCamera.IsPressed)
                {
                    OnAnyButtonPressed();
                }
            }
            // Runs every frame on the Opening screen, forcing any state other than Game back to
            // Pause.
            if (PlayerGlobalData.Instance.GAMESTATE != PlayerGlobalData.GameState.Game)
            {
                PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.Pause;
            }
        }
    }

    public void ToggeDebugMenu()
    {
        // Anything other than Debug shows the debug menu. Debug returns to the main menu. The
        // settings menu is not touched either way.
        if (currentScreen != ScreenState.Debug)
        {
            menu_main.Hide();
            menu_options.Hide();
            menu_saveSelect.Hide();
            menu_debugTitle.Show();
        }
        else
        {
            menu_main.Show();
            menu_options.Hide();
            menu_saveSelect.Hide();
            menu_debugTitle.Hide();
        }
    }

    public IEnumerator ShowMainMenu()
    {
        yield return null;
    }
    public void OnGameStarted()
    {

    }
}
