/*
 * Drives a statue that displays the player's collected lightbulbs and also serves as the entry
 * point to a lightbulb shop. Start waits a few frames, then reads the Lua variables for the bulb
 * count and story stage. It relights that many bulbs, turns on the map pin, and switches to a
 * rainbow garland once the statue holds every bulb in the game. Opening the shop, normally or as a
 * tutorial, shows the shop UI, puts the player in conversation state and fades in the statue's own
 * music. Shop events jump into fixed entries of one conversation. PlaceLightbulbsOnStatue stores
 * the new count first, then plays a lighting sequence that speeds up and rises in pitch before
 * messaging the Sequencer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dreamteck.Splines;
using PixelCrushers.DialogueSystem;
using DG.Tweening;
using Sirenix.OdinInspector;
using Map.Pins;

public class LightbulbsStatueManager : MonoBehaviour
{
    /// <summary>
    /// Bulbs are indexed in placement order: Start and StatueSeq light entries 0 up to the Lua
    /// count, so the array needs at least as many entries as bulbs can be placed.
    /// </summary>
    public StatueLightbulb[] lightbulbs;
    public Transform LightbulbsRoots_A;
    public Transform LightbulbsRoots_B;
    public Transform LightbulbsRoots_C;

    public ObjectController splineControllerA;
    public ObjectController splineControllerB;
    public ObjectController splineControllerC;

    public UI_ShopViewManager shopManager;

    [ConversationPopup]
    public string convers;
    [VariablePopup]
    public string BoughtSomething;
    [VariablePopup]
    public string LightbulbsOnStatue;
    [VariablePopup]
    public string Lightbulbs;
    [VariablePopup]
    public string StoryFlag;
    [VariablePopup]
    public string GoldenVar;

    public PinRef pin;

    public GameObject RainbowVFX;
    public GameObject LightbulbPrefab;

    /// <summary>
    /// Stays false only while the tutorial purchase is pending; during that time
    /// OnShopAskConfirmation skips the confirmation dialogue and buys at once.
    /// </summary>
    [HideInInspector]
    public bool tutorialBoughtDone = true;
    [HideInInspector]
    public bool isInTutorialSequence; 
    /// <summary>
    /// Set by PhotoBought, cleared every time the shop opens, and read by DialogueOver to decide
    /// whether to show the photo tutorial.
    /// </summary>
    private bool showPhotoTutorialAfterClose;
    public GameObject tutorialShadow;
    public AudioSource music;
    public bool isInShopDialogue;
    public AudioSource[] audioSources;

    public float musicVolume = 0.7f;

    /// <summary>
    /// Pitch moves from startPitch to maxPitch as index/speedPitch goes from 0 to 1; minTime is the
    /// shortest gap allowed between two bulb sounds.
    /// </summary>
    public float startPitch;
    public float maxPitch;
    public float speedPitch = 5f;
    public float minTime = 0.1f;

    /// <summary>
    /// Counts every PlayNextLb call, including throttled ones, so the pitch follows the number of
    /// bulbs placed rather than the number of sounds heard.
    /// </summary>
    private int index;
    private int cursource = 0;
    private float lastTimeplayed;

    public Gradient RainbowGrad;

    // Start is called before the first frame update
    public IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        PlayerGlobalData.Instance.LIGHTBULBS.TotalLightbulbsFound();

        int statueLightbulbs = DialogueLua.GetVariable(LightbulbsOnStatue).AsInt;
        int story = DialogueLua.GetVariable(StoryFlag).AsInt;

        // Below story stage 4 the statue is hidden, at the end of Start: deactivating the object
        // stops this coroutine, so the later steps must run first.
        if (story < 4)
        {
            pin.SetOff();
        }

        yield return new WaitForSeconds(.5f);

        shopManager.manager = PlayerGlobalData.Instance.UIMANAGER;

        if (story >= 3)
        {
            for (int i = 0; i < statueLightbulbs; i++)
            {
                lightbulbs[i].RestoreOn();
            }
        }

        

        if(story >= 4)
        {
            pin.SetOn();
            pin.SetSelectable(true);
        }

        // Example: with 50 bulbs in the game and 50 on the statue, the garland turns rainbow and
        // GoldenVar becomes true; OpenLightbulbShop later reads that flag.
        if (statueLightbulbs >= PlayerGlobalData.Instance.LIGHTBULBS.TotalGameLightbulbs())
        {
            SetRainbowGarland();
            DialogueLua.SetVariable(GoldenVar, true);
        }

        if (story < 4)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Start has already run by this point and Unity does not call it again when the object is
    /// reactivated, so the pin state is set here. The pin is visible and selectable but not
    /// interactable.
    /// </summary>
    public void Reveal()
    {
        gameObject.SetActive(true);
        pin.SetOn();
        pin.SetInteractable(false);
        pin.SetSelectable(true);
    }

    public void EnableAllLightbulbs()
    {
        for (int i = 0; i < lightbulbs.Length; i++)
        {
            lightbulbs[i].RestoreOn();
        }
    }

    public void DisableAllLightbulbs()
    {
        for (int i = 0; i < lightbulbs.Length; i++)
        {
            lightbulbs[i].ToggleOff();
        }
    }

    public void OpenLightbulbShop()
    {
        int statueLightbulbs = DialogueLua.GetVariable(LightbulbsOnStatue).AsInt;

        // GoldenVar controls whether the golden upgrade is shown; when it is set, the clue upgrade
        // is hidden in its place.
        if (DialogueLua.GetVariable(GoldenVar).AsBool == true)
        {
            PlayerGlobalData.Instance.upg_golden.hidden = false;
            PlayerGlobalData.Instance.upg_golden.isRevealed = true;
            PlayerGlobalData.Instance.upg_clue.hidden = true;
        }
        else
        {
            PlayerGlobalData.Instance.upg_golden.hidden = true;
        }
            

        print($"Statue lightbubs = {statueLightbulbs} / total game = {PlayerGlobalData.Instance.LIGHTBULBS.TotalGameLightbulbs()}");

        
        // Clears any tutorial state left over from an earlier opening, so a normal visit never
        // takes the forced-purchase path.
        showPhotoTutorialAfterClose = false;
        isInTutorialSequence = false;
        tutorialBoughtDone = true;
        tutorialShadow.SetActive(false);
        shopManager.Show();
        PlayerGlobalData.Instance.UIMANAGER.gameView.HideBlacksBars();
        PlayerGlobalData.Instance.PLAYER.StopCameraMovement();
        PlayerGlobalData.Instance.inShop = true;
        PlayerGlobalData.Instance.PLAYER.currentPlayerState = MousePlayerController.PlayerState.inConversation;

        StartMusic();
    }

    /// <summary>
    /// Makes the south map upgrade free and unowned, locks navigation, and leaves
    /// tutorialBoughtDone false. The first confirmation therefore buys it directly through
    /// OnForcedFlowBought.
    /// </summary>
    public void OpenLightbulbShopTutorial()
    {

        isInTutorialSequence = true;

        PlayerGlobalData.Instance.upg_clue.hidden = false;
        PlayerGlobalData.Instance.upg_golden.hidden = true;

        PlayerGlobalData.Instance.upg_mapSouth.purchased = false;
        PlayerGlobalData.Instance.upg_mapSouth.equipped = false;
        PlayerGlobalData.Instance.upg_mapSouth.PriceEnergy = 0;
        PlayerGlobalData.Instance.upg_mapSouth.PriceLightbulb = 0;

        tutorialBoughtDone = false;
        shopManager.canNavigate = false;

        showPhotoTutorialAfterClose = false;
        tutorialShadow.SetActive(true);
        shopManager.Show();
        PlayerGlobalData.Instance.UIMANAGER.gameView.HideBlacksBars();
        PlayerGlobalData.Instance.PLAYER.StopCameraMovement();
        PlayerGlobalData.Instance.inShop = true;
        PlayerGlobalData.Instance.PLAYER.currentPlayerState = MousePlayerController.PlayerState.inConversation;

        // Invoke looks the method up by its string name, so renaming
        // LightbulbShopTutorialOpenSeqDone breaks this silently; the dialogue overlay appears one
        // second after the shop opens.
        Invoke("LightbulbShopTutorialOpenSeqDone", 1f);

        StartMusic();
    }

    public void LightbulbShopTutorialOpenSeqDone()
    {
        ShopDialogueStarted();
    }

    /// <summary>
    /// Writes the purchase flag to Lua before sending CloseShop, so dialogue that reacts to the
    /// message sees the new value. Data is saved only when something was bought.
    /// </summary>
    public void OnShopClosed(bool boughtSomething)
    {
        PlayerGlobalData.Instance.UIMANAGER.gameView.ShowBlackBars();
        DialogueLua.SetVariable(BoughtSomething, boughtSomething);
        Sequencer.Message("CloseShop");

        if (boughtSomething)
        {
            PlayerGlobalData.Instance.SaveData();
        }

        StopMusic();

    }

    [Button("TestConfrimation")]
    public void OnShopAskConfirmation()
    {
        if (!tutorialBoughtDone)
        {
            OnForcedFlowBought();
            return;
        }


        PlayerGlobalData.Instance.inShop = true;
        ShopDialogueStarted();
        DialogueManager.StopConversation();
        // The final argument is the starting dialogue entry ID within convers. StopConversation
        // runs first so the new entry replaces any conversation already running.
        DialogueManager.StartConversation(convers, this.transform, this.transform, 48);
        PlayerGlobalData.Instance.UIMANAGER.gameView.HideBlacksBars();
        PlayerGlobalData.Instance.UIMANAGER.gameView.Hide();
    }

    /// <summary>
    /// Completes the pending tutorial purchase: it clears the shadow, confirms the buy through the
    /// shop, then opens entry 59 of the same conversation.
    /// </summary>
    public void OnForcedFlowBought()
    {
        tutorialBoughtDone = true;
        tutorialShadow.SetActive(false);
        OnConfirmBuy();
        ShopDialogueStarted();
        DialogueManager.StopConversation();
        DialogueManager.StartConversation(convers, this.transform, this.transform, 59);
        PlayerGlobalData.Instance.UIMANAGER.gameView.HideBlacksBars();
        PlayerGlobalData.Instance.UIMANAGER.gameView.Hide();
    }

    public void OnConfirmBuy()
    {
        shopManager.ConfirmBuy();
    }

    public void PhotoBought()
    {
        showPhotoTutorialAfterClose = true;
    }

    [Button("Test No money")]
    public void OnShopNotEnoughMoney()
    {
        ShopDialogueStarted();
        DialogueManager.StopConversation();
        DialogueManager.StartConversation(convers, this.transform, this.transform, 53);
        PlayerGlobalData.Instance.UIMANAGER.gameView.HideBlacksBars();
        PlayerGlobalData.Instance.UIMANAGER.gameView.Hide();
    }


    /// <summary>
    /// DOComplete ends any running overlay fade before alpha is reset to 0, so an old tween cannot
    /// overwrite the new start value. SetUpdate(true) runs the fade on unscaled time.
    /// </summary>
    public void ShopDialogueStarted()
    {
        shopManager.canNavigate = false;
        shopManager.OverlayDialogue.DOComplete();
        shopManager.OverlayDialogue.alpha = 0f;
        shopManager.OverlayDialogue.DOFade(1f, 0.25f).SetUpdate(true);

        PlayerGlobalData.Instance.UIMANAGER.gameView.HideBlacksBars();
        PlayerGlobalData.Instance.UIMANAGER.gameView.Hide();
        isInShopDialogue = true;
    }

    /// <summary>
    /// DOKill stops a fade-in that is still running so the fade-out takes over. The navigation
    /// coroutine runs on this component, so deactivating the statue also stops it.
    /// </summary>
    public void ShopDialogueEnded()
    {
        StartCoroutine(shopManager.ReactivateNavigation(0.5f));

        shopManager.OverlayDialogue.DOKill();
        shopManager.OverlayDialogue.DOFade(0f, 0.25f).SetUpdate(true);


        PlayerGlobalData.Instance.inShop = true;
        PlayerGlobalData.Instance.UIMANAGER.gameView.Hide();
        PlayerGlobalData.Instance.PLAYER.currentPlayerState = MousePlayerController.PlayerState.inConversation;
        isInShopDialogue = false;
    }

    public void DialogueOver()
    {
        PlayerGlobalData.Instance.UIMANAGER.gameView.Show();
        PlayerGlobalData.Instance.UIMANAGER.gameView.HideBlacksBars();
        PlayerGlobalData.Instance.PLAYER.currentPlayerState = MousePlayerController.PlayerState.Normal;

        if (showPhotoTutorialAfterClose)
        {
            PlayerGlobalData.Instance.TUTORIALS.Show(tutos.photo);
        }
    }

    /// <summary>
    /// Example: 12 bulbs found and 9 on the statue gives 3 to place. Lua is set to 12 straight
    /// away, and the sequence lights indices 9, 10 and 11. A count of zero or below lights nothing
    /// but still sends StatueSeqDone.
    /// </summary>
    public void PlaceLightbulbsOnStatue()
    {
        //Compte how many lightbulbs found by the player
        int lightbulbsFoundByPlayer = PlayerGlobalData.Instance.LIGHTBULBS.TotalLightbulbsFound();

        int lightbulbsOnStatue = DialogueLua.GetVariable(LightbulbsOnStatue).AsInt;

        int lightbulbsToPlace = lightbulbsFoundByPlayer - lightbulbsOnStatue;

        print(lightbulbsToPlace + " To place");

        DialogueLua.SetVariable(LightbulbsOnStatue, lightbulbsFoundByPlayer);

        

        StartCoroutine(StatueSeq(lightbulbsToPlace, lightbulbsOnStatue));
    }

    public void initAudio()
    {
        // Only source 0 has its pitch reset here; the other sources get their pitch set just
        // before each play.
        index = 0;
        cursource = 0;
        audioSources[0].pitch = 1f;
        lastTimeplayed = 0f;
    }

    /// <summary>
    /// Rotates through audioSources so a new sound does not cut off the previous one. Example: with
    /// startPitch 1, maxPitch 2 and speedPitch 5, the third bulb plays at 1.6; Lerp clamps from the
    /// fifth bulb on.
    /// </summary>
    public void PlayNextLb()
    {
        index++;
        
        // index has already been incremented, so a throttled call still raises the pitch of the
        // next sound that plays.
        if (Time.time - lastTimeplayed <= minTime)
        {
            return;
        }
        cursource++;

        if (cursource >= audioSources.Length)
        {
            cursource = 0;
        }

        audioSources[cursource].Stop();
        audioSources[cursource].pitch = Mathf.Lerp(startPitch, maxPitch, (float)index / speedPitch);
        audioSources[cursource].Play();
        lastTimeplayed = Time.time;
    }

    public IEnumerator StatueSeq(int count, int alreadyPlaced)
    {
        initAudio();

        yield return new WaitForSeconds(.5f);

        // The wait shrinks by 0.03 per bulb: 0.3, 0.27, 0.24 and so on, down to a floor of 0.01.
        // Once it nears minTime, PlayNextLb begins skipping sounds.
        float step = 0.3f;

        for (int i = 0; i < count; i++)
        {
            Debug.Log($"Placing lightbulb [{i}]");

            lightbulbs[alreadyPlaced + i].ToggleOn();
            PlayNextLb();

            yield return new WaitForSeconds(step);

            step = Mathf.Clamp(step - 0.03f, 0.01f, 0.5f);
        }

        yield return new WaitForSeconds(2.5f);

        // Sent after a 2.5 s pause so the dialogue resumes only once the last bulb has settled.
        Sequencer.Message("StatueSeqDone");
    }

    /// <summary>
    /// Returns the game, the player and the HUD to their normal state and clears inShop.
    /// </summary>
    public void OnConversationEnd()
    {
        PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.Game;
        PlayerGlobalData.Instance.PLAYER.currentPlayerState = MousePlayerController.PlayerState.Normal;
        PlayerGlobalData.Instance.UIMANAGER.gameView.Show();
        PlayerGlobalData.Instance.inShop = false;
    }

    public void OnExitShop()
    {
        PlayerGlobalData.Instance.inShop = false;
    }

    /// <summary>
    /// Relights every bulb and gives each particle system a random colour from RainbowGrad; the
    /// MainModule struct writes through to its particle system.
    /// </summary>
    [Button("rainbow")]
    public void SetRainbowGarland()
    {
        for (int i = 0; i < lightbulbs.Length; i++)
        {
            lightbulbs[i].RestoreOn();

            if(lightbulbs[i].ps != null)
            {
                ParticleSystem.MainModule main = lightbulbs[i].ps.main;
                main.startColor = RainbowGrad.Evaluate(Random.value);
            }
        }

        RainbowVFX.gameObject.SetActive(true);

        PlayerGlobalData.Instance.ACHIEVEMENTS.UnlockUniqueAchievement(PlayerGlobalData.Instance.ACHIEVEMENTS.ach_quest099);

    }


    /// <summary>
    /// Volume is zeroed before the fade so the music always rises from silence. UnPause resumes
    /// from the point where StopMusic's fade paused it.
    /// </summary>
    public void StartMusic()
    {
        music.volume = 0f;
        //Mute default music
        PlayerGlobalData.Instance.MUSIC.PauseZoneMusic();

        if (!music.isPlaying)
        {
            music.Play();
        }
        else
        {
            music.UnPause();
        }

        music.DOFade(musicVolume, 1f);
    }

    /// <summary>
    /// The pause happens only after the one-second fade ends, which keeps the playback position for
    /// the next StartMusic.
    /// </summary>
    public void StopMusic()
    {
        PlayerGlobalData.Instance.MUSIC.ResumeZoneMusic();

        music.DOFade(0f, 1f).OnComplete(() => {
            music.Pause();
        });



    }
}
