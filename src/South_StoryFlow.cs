/*
 * Drives a zone's story progression, using Dialogue System Lua variables as its save state. Start
 * waits for three frame ends, then reads the main StoryFlag and the introStoryFlag. From them it
 * rebuilds rain, wet materials, lightbulbs, gates, quest states and music for the step the save
 * reached, and plays the opening timeline only when both flags are zero. After that, public
 * handlers run as each timeline or conversation finishes; many toggle scene objects, write the
 * next flag value (StoryFlag 1 to 7, introStoryFlag 1 to 3), set a checkpoint name and save.
 * Cutscenes are entered through initCutscene or initCutscenePlayable, which block controls and
 * record the director on PlayerGlobalData.Instance, and OnCutsceneEnd undoes both. Wire-anchor
 * subscriptions, one-shot exit flags and isInEnding carry state between handlers within one scene
 * load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using Cinemachine;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using Sirenix.OdinInspector;
using PathCreation.Examples;

public class South_StoryFlow : MonoBehaviour
{
    /// <summary>
    /// Shown while StoryFlag is below 3 and hidden once Start finds the Lumion intro done (3 or
    /// more).
    /// </summary>
    public GameObject IntroRoot;
    public NeighborhoodManager manager;
    [Header("timelines object")]
    public GameObject cutscene_intro;
    public GameObject cutscene_southReveal;
    public GameObject cutscene_southRevealPart2;
    public GameObject cutscene_lightning;
    public GameObject cutscene_grilledMouse;
    public GameObject cutscene_LumionIntro;
    public GameObject cutscene_endEject;

    public GameObject cutscene_westDoor;

    public LightbulbsStatueManager statueManager;
    [Header("intro stuff")]
    public GameObject[] turnOffAfterScarf;
    [Header("misc")]
    public AudioSource RainSound;
    public GameObject fx_rain;
    public Transform playerstartpos;
    public Transform revealStartPos;
    public Transform Lumion;
    public Transform grilledMouse_playerPos;
    public Transform lumionIntro_playerPos;
    public Transform lilaRevived_playerpos;
    public Transform lastShock_playerpos;
    public WireAnchor firstIntroAnchor;
    public LightbulbsStatueManager lightbulbState;
    public GameObject LumionShockTrigger;

    public PlayableDirector EndCutsceneDirector;
    public GameObject Canvas_ShockEnd;
    public GameObject AfterReviveGameplay;

    public GameObject EastGateShockTrigger;
    public InteractableElement EastGatePlank;
    public GameObject EastZoneName;

    [Header("West stuff")]
    public Transform westDoor_closed;
    public Transform westDoor_opened;



    [FoldoutGroup("Materials rain")]
    public MeshRenderer[] rainMats;

    [Header("DialogueRefs")]
    public Transform NarratorActor;

    [ConversationPopup]
    public string LumionDialogue;
    [VariablePopup]
    public string StoryFlag;
    [VariablePopup]
    public string introStoryFlag;
    [VariablePopup]
    public string RevealDone;
    public int EntryGrilledMouse;
    public GameObject IntroVillagers;
    public GameObject PostGrilledMouseFlow;
    /// <summary>
    /// One-shot guards for the exit triggers. hubReached also switches which of the two TryExit
    /// handlers may fire: the grilled-mouse one before the hub, the hub one after.
    /// </summary>
    private bool tryExitGrilledMouse, hubReached;
    public Collider firstExitWireCollider;
    public Transform targetPositionAfterFirstWire;
    private bool tryExitHubTriggered;
    public LilaNoPowers_CutsceneModel endCutsceneModelController;

    [BoxGroup("Ending gameplay")]
    public AudioSource endingGPLoop;
    /// <summary>
    /// True from ReturnControlEndingShockPole until RevertPlayerEndingGameplay, so that OnDestroy
    /// can undo the ending changes to the player.
    /// </summary>
    public bool isInEnding;
    [BoxGroup("intro BG turn on")]
    public GameObject[] introObjectsON;
    [BoxGroup("intro BG turn on")]
    public GameObject[] introObjectsOFF;

    [Header("Debug")]
    public int overrideStoryFlag = -1;

    /// <summary>
    /// Reset on every Start and set by StartLumionMusic, so ConversationStart asks for Lumion music
    /// from the start only the first time after a scene load.
    /// </summary>
    public bool alreadySpokenSinceEntered;
    /// <summary>
    /// Layers hit by the downward ground probe in findCorrectExitPosition.
    /// </summary>
    public LayerMask ExitColliderMask;
    /// <summary>
    /// Coroutine Start. The three end-of-frame waits push the flag reads and singleton calls until
    /// after every object loaded with the scene has run its own Start.
    /// </summary>
    public IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // a is the main story value and b_intro the intro checkpoint value; both read as 0 when
        // unset.
        int a = DialogueLua.GetVariable(StoryFlag).AsInt;
        int b_intro = DialogueLua.GetVariable(introStoryFlag).AsInt;

        alreadySpokenSinceEntered = false;
        //spawn gate intro
        if (a < 3)
        {

            //hide
            Lumion.gameObject.SetActive(false);
            // Below 3 means LumionIntroDone has not run yet, so Lumion and the east gate, plank
            // trigger and zone name stay off.
            EastGateShockTrigger.SetActive(false);
            EastGatePlank.colTrigger.enabled = false;
            EastZoneName.SetActive(false);
            IntroRoot.gameObject.SetActive(true);
            PlayerGlobalData.Instance.PLAYER.VIZ_mouseLight.gameObject.SetActive(false);

            // Any progress in either flag means a mid-intro save, so the opening timeline is
            // skipped and the checkpoint rebuilt. For example a=2, b_intro=3 leads to
            // RestoreIntroSave(3). Only 0 and 0 reaches the fresh-game branch.
            if (a != 0 || b_intro != 0)
            {

                cutscene_intro.gameObject.SetActive(false);
                RestoreIntroSave(b_intro);

            }
            else
            {

                // Fresh game: rainy, wet, statue bulbs lit and zone bulbs off. Zone music is
                // paused with auto-start disabled so the intro cutscene owns the audio until
                // IntroCutsceneDone.
                statueManager.EnableAllLightbulbs();
                manager.TurnOffZoneLightbulbs();
                SetMaterialsWet();
                SetRain(true);
                manager.musicYTreshold = -50;
                manager.AutoStartMusic = false;
                PlayerGlobalData.Instance.MUSIC.PauseZoneMusic();

                StartIntroCutscene();

            }


        }
        else
        {

            // Story 3 or more: the intro is finished, so this applies the same end state
            // LumionIntroDone produces (dry, shock power, east area enabled, music threshold 800).
            SetRain(false);
            PlayerGlobalData.Instance.pwr_ElectrickShock = true;
            EastGatePlank.colTrigger.enabled = true;
            EastZoneName.SetActive(true);
            LumionShockTrigger.SetActive(false);
            IntroRoot.gameObject.SetActive(false);
            manager.musicYTreshold = 800;
            SetMaterialsDry();

            // NorthHappinessDialogueDone writes 6; for example a=5 keeps the closed door and a=7
            // shows the opened one.
            if ( a >= 6)
            {
                westDoor_closed.gameObject.SetActive(false);
                westDoor_opened.gameObject.SetActive(true);
            }
            else
            {
                westDoor_closed.gameObject.SetActive(true);
                westDoor_opened.gameObject.SetActive(false);
            }
            // Repairs the main quest entries so they match the loaded story value.
            RestoreMainQuestSafety(a);

       


        }


        // Delayed by a second, so the override lands after this restore and does not change which
        // branch above ran.
        if (overrideStoryFlag > 0)
        {
            Invoke(nameof(OverrideStoryFlag), 1);
        }


    }

    /// <summary>
    /// Acts only while the quest or its entry 1 is still Active; otherwise it returns at once. The
    /// quest is set to Success and, for story 3 or more, entry 1 to Failure. Story 3 completes an
    /// active entry 2; story 4 with entry 4 active fails 2 and 3 and completes 4; story 5 with
    /// entry 6 active fails 2 to 5 and completes 6. Story 6 and 7 get only the first two changes.
    /// </summary>
    private void RestoreMainQuestSafety(int story)
    {
        QuestState questMain = QuestLog.GetQuestState("001.The Spirit");
        QuestState questMainEntry1 = QuestLog.GetQuestEntryState("001.The Spirit", 1);
        if (questMain != QuestState.Active && questMainEntry1 != QuestState.Active) return;

        QuestLog.SetQuestState("001.The Spirit", QuestState.Success);

        //restore entry 1
        if (story >= 3) QuestLog.SetQuestEntryState("001.The Spirit", 1, QuestState.Failure);


        //restore entry 2
        if (story == 3 && QuestLog.GetQuestEntryState("001.The Spirit", 2) == QuestState.Active)
        {
            QuestLog.SetQuestEntryState("001.The Spirit", 2, QuestState.Success);
        }
        //restore entry 2 and 3
        if (story == 4 && QuestLog.GetQuestEntryState("001.The Spirit", 4) == QuestState.Active)
        {
            QuestLog.SetQuestEntryState("001.The Spirit", 2, QuestState.Failure);
            QuestLog.SetQuestEntryState("001.The Spirit", 3, QuestState.Failure);
            QuestLog.SetQuestEntryState("001.The Spirit", 4, QuestState.Success);

        }


        if (story == 5 && QuestLog.GetQuestEntryState("001.The Spirit", 6) == QuestState.Active)
        {
            QuestLog.SetQuestEntryState("001.The Spirit", 2, QuestState.Failure);
            QuestLog.SetQuestEntryState("001.The Spirit", 3, QuestState.Failure);
            QuestLog.SetQuestEntryState("001.The Spirit", 4, QuestState.Failure);
            QuestLog.SetQuestEntryState("001.The Spirit", 5, QuestState.Failure);
            QuestLog.SetQuestEntryState("001.The Spirit", 6, QuestState.Success);
        }
    }

    /// <summary>
    /// Toggles both the rain audio object and the rain effect together.
    /// </summary>
    private void SetRain(bool b)
    {

        RainSound.gameObject.SetActive(b);
        fx_rain.gameObject.SetActive(b);
    }

    /// <summary>
    /// Rebuilds one of the three intro checkpoints written by IntroCutsceneDone (1),
    /// SouthRevealPart2Done (2) and GrilledMouseDialogueDone (3). Any other value skips straight to
    /// the shared music tail.
    /// </summary>
    public void RestoreIntroSave(int introStory)
    {
        if (introStory == 1)
        {

            // Checkpoint 1: powerless mouse in the rain with the villagers present, as left after
            // the intro timeline.
            PlayerGlobalData.Instance.pwr_ElectrickShock = false;
            PlayerGlobalData.Instance.pwr_ElectrickMode = false;
            PlayerGlobalData.Instance.PLAYER.MouseMaterial_NoPower();

            SetMaterialsWet();
            SetRain(true);
            manager.musicYTreshold = -50;

            statueManager.EnableAllLightbulbs();
            manager.TurnOffZoneLightbulbs();

            IntroVillagers.SetActive(true);

            PlayerGlobalData.Instance.PLAYER.VIZ_mouseLight.gameObject.SetActive(false);

        }
        else if (introStory == 2)
        {
            // Checkpoint 2: still powerless and rainy, but the villagers are gone, the scarf-step
            // objects are off and the intro quest marker is forced.
            PlayerGlobalData.Instance.pwr_ElectrickShock = false;
            PlayerGlobalData.Instance.pwr_ElectrickMode = false;
            PlayerGlobalData.Instance.PLAYER.MouseMaterial_NoPower();

            LumionShockTrigger.SetActive(false);
            SetRain(true);
            SetMaterialsWet();

            statueManager.EnableAllLightbulbs();
            manager.TurnOffZoneLightbulbs();

            IntroVillagers.SetActive(false);

            PlayerGlobalData.Instance.PLAYER.VIZ_mouseLight.gameObject.SetActive(false);


            ForceObjectveMarkerHandkerchief();
            TurnObjectsOffAfterScarf();

        }
        else if (introStory == 3)
        {


            // Checkpoint 3: shock power on, dry and the Lumion shock trigger active, matching the
            // state after the grilled-mouse cutscene.
            PlayerGlobalData.Instance.pwr_ElectrickShock = true;
            PlayerGlobalData.Instance.pwr_ElectrickMode = false;
            PlayerGlobalData.Instance.PLAYER.MouseMaterial_PowerOn();

            // Repeats the subscriptions from GrilledMouseDialogueDone so the hub sequence can
            // resume after a reload; each handler removes itself when it fires.
            firstIntroAnchor.OnAnimExitEnd += HubReached;
            firstIntroAnchor.OnEnter += FirstWireEntered;
            PostGrilledMouseFlow.gameObject.SetActive(true);
            LumionShockTrigger.SetActive(true);
            SetRain(false);
            SetMaterialsDry();



            ForceObjectiveAfterGrilledMouse();
            TurnObjectsOffAfterScarf();
        }


        // Runs for every value, including one with no branch, and resumes zone music while
        // skipping its intro.
        manager.AutoStartMusic = true;
        manager.musicYTreshold = -50;
        PlayerGlobalData.Instance.MUSIC.OnZoneEnterSkipIntro(manager);
        PlayerGlobalData.Instance.MUSIC.ResumeZoneMusic();
    }

    /// <summary>
    /// Called by name through Invoke from Start.
    /// </summary>
    public void OverrideStoryFlag()
    {
        DialogueLua.SetVariable(StoryFlag, overrideStoryFlag);
        Debug.Log("Override storyflag to " + overrideStoryFlag);
    }

    /// <summary>
    /// Puts the player at the start point, hides the energy UI, removes both powers, starts
    /// narrator entry 1, records Checkpoint_intro and enters the intro timeline.
    /// </summary>
    public void StartIntroCutscene()
    {

        if (PlayerGlobalData.Instance == null)
        {

            Invoke("MovePlayerToStart", 1f);
        }
        else
        {

            MovePlayerToStart();
        }

        PlayerGlobalData.Instance.UIMANAGER.gameView.EnergyContainerSetVisibility(false);
        PlayerGlobalData.Instance.PLAYER.CallNarrator(1, NarratorActor);
        PlayerGlobalData.Instance.pwr_ElectrickShock = false;
        PlayerGlobalData.Instance.pwr_ElectrickMode = false;
        PlayerGlobalData.Instance.PLAYER.MouseMaterial_NoPower();
        PlayerGlobalData.Instance.lastCheckpoint = "Checkpoint_intro";
        initCutscene(cutscene_intro);


    }
    /// <summary>
    /// Only the model root is rotated; the transform itself keeps its rotation.
    /// </summary>
    public void MovePlayerToStart()
    {
        PlayerGlobalData.Instance.PLAYER.transform.position = playerstartpos.position;

        PlayerGlobalData.Instance.PLAYER.modelRoot.rotation = playerstartpos.rotation;
    }

    /// <summary>
    /// Writes introStoryFlag 1 and forces a save, so a reload takes RestoreIntroSave(1). Control is
    /// returned only if the intro timeline object is still active.
    /// </summary>
    public void IntroCutsceneDone()
    {
        manager.AutoStartMusic = true;
        PlayerGlobalData.Instance.MUSIC.OnZoneEnterSkipIntro(manager);
        DialogueLua.SetVariable(introStoryFlag, 1);
        PlayerGlobalData.Instance.lastCheckpoint = "Checkpoint_intro";
        PlayerGlobalData.Instance.isNewGame = false;
        PlayerGlobalData.Instance.FORCESave();
        PlayerGlobalData.Instance.PLAYER.MouseMaterial_NoPower();

        if (cutscene_intro.activeInHierarchy)
        {
            DeactivateIntroTimelime();
        }

    }
    /// <summary>
    /// Ends the intro cutscene through OnCutsceneEnd, which also returns controls, and then shows
    /// the villagers.
    /// </summary>
    public void DeactivateIntroTimelime()
    {
        OnCutsceneEnd(cutscene_intro);

        IntroVillagers.SetActive(true);
    }
    [Button("Set Wet")]
    public void SetMaterialsWet()
    {
        int metallic = Shader.PropertyToID("_Metallic");
        foreach (MeshRenderer rend in rainMats)
        {
            foreach (Material m in rend.sharedMaterials)
            {
                m.SetFloat(metallic, 0.6f);

            }
        }
    }
    [Button("Set Dry")]
    public void SetMaterialsDry()
    {
        int metallic = Shader.PropertyToID("_Metallic");
        foreach (MeshRenderer rend in rainMats)
        {
            foreach (Material m in rend.sharedMaterials)
            {
                m.SetFloat(metallic, 0.0f);

            }
        }
    }



    /// <summary>
    /// Each entry must be assigned; a null slot would throw before the loop finishes.
    /// </summary>
    public void TurnObjectsOffAfterScarf()
    {
        for (int i = 0; i < turnOffAfterScarf.Length; i++)
        {

            turnOffAfterScarf[i].gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Ends the running conversation and hands over to narrator entry 15;
    /// SecondVillagerDialogueDone does the same with entry 17.
    /// </summary>
    public void FirstVillagerDialogueDone()
    {
        DialogueManager.StopConversation();
        PlayerGlobalData.Instance.PLAYER.CallNarrator(15, NarratorActor);

    }
    public void SecondVillagerDialogueDone()
    {
        DialogueManager.StopConversation();

        PlayerGlobalData.Instance.PLAYER.CallNarrator(17, NarratorActor);

    }

    /// <summary>
    /// Teleports the player to the reveal start point and sets the model root rotation to match.
    /// </summary>
    public void StartThirdVillager()
    {
        PlayerGlobalData.Instance.PLAYER.transform.position = revealStartPos.position;

        PlayerGlobalData.Instance.PLAYER.modelRoot.rotation = revealStartPos.rotation;
    }
    public void ThirdVillagerDone()
    {
        DialogueManager.StopConversation();

        PlayerGlobalData.Instance.PLAYER.CallNarrator(19, NarratorActor);
    }

    /// <summary>
    /// Uses initCutscenePlayable, which plays the director explicitly instead of activating the
    /// object and does not reset velocity. The player is parked at the zone's default checkpoint.
    /// </summary>
    public void StartSouthReveal()
    {
        PlayerGlobalData.Instance.MUSIC.PauseZoneMusic();
        initCutscenePlayable(cutscene_southReveal);

        PlayerGlobalData.Instance.PLAYER.transform.position = manager.Checkpoint_default.position;
        PlayerGlobalData.Instance.PLAYER.modelRoot.rotation = manager.Checkpoint_default.rotation;
    }
    /// <summary>
    /// Clears the current director without OnCutsceneEnd, so controls stay blocked while part 2
    /// begins and blocks them again.
    /// </summary>
    public void SouthRevealDone()
    {
        PlayerGlobalData.Instance.currentTimelineCutscene = null;
        cutscene_southReveal.SetActive(false);
        StartSouthRevealPart2();
    }

    /// <summary>
    /// Music resumes here, during part 2, with auto-start turned back on.
    /// </summary>
    public void StartSouthRevealPart2()
    {

        initCutscene(cutscene_southRevealPart2);
        manager.AutoStartMusic = true;
        PlayerGlobalData.Instance.MUSIC.ResumeZoneMusic();

        PlayerGlobalData.Instance.PLAYER.transform.position = manager.Checkpoint_default.position;
        PlayerGlobalData.Instance.PLAYER.modelRoot.rotation = manager.Checkpoint_default.rotation;
    }

    /// <summary>
    /// Marks the intro quest and entry 1 as successful, shows the game view and pins that quest's
    /// objective marker.
    /// </summary>
    public void ForceObjectveMarkerHandkerchief()
    {
        QuestLog.SetQuestState("000.intro", QuestState.Success);
        QuestLog.SetQuestEntryState("000.intro", 1, QuestState.Success);
        PlayerGlobalData.Instance.UIMANAGER.gameView.Show();
        PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.ForceObjectiveMarker("000.intro");
        PlayerGlobalData.Instance.UIMANAGER.gameView.mainQuestTracker.ForceShow();
    }

    /// <summary>
    /// Sets RevealDone, ends part 2 and writes introStoryFlag 2 with Checkpoint_afterscarf before
    /// the forced save, so a reload rebuilds checkpoint 2.
    /// </summary>
    public void SouthRevealPart2Done()
    {
        DialogueLua.SetVariable(RevealDone, true);

        OnCutsceneEnd(cutscene_southRevealPart2);
        DialogueLua.SetVariable(introStoryFlag, 2);
        LumionShockTrigger.SetActive(false);
        PlayerGlobalData.Instance.PLAYER.VIZ_mouseLight.gameObject.SetActive(false);
        IntroVillagers.SetActive(false);
        PlayerGlobalData.Instance.lastCheckpoint = "Checkpoint_afterscarf";
        PlayerGlobalData.Instance.FORCESave();
        TurnObjectsOffAfterScarf();
    }

    /// <summary>
    /// Fades the rain audio to 0 over half a second, fails the intro quest, hides its marker and
    /// starts the lightning timeline at the grilled-mouse spot.
    /// </summary>
    public void StartLightningStrike()
    {
        DOTweenModuleAudio.DOFade(RainSound, 0, .5f);

        QuestLog.SetQuestState("000.intro", QuestState.Failure);
        QuestLog.SetQuestEntryState("000.intro", 1, QuestState.Failure);
        PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.ObjectiveMarker.ForceHide();

        PlayerGlobalData.Instance.MUSIC.PauseZoneMusic();
        initCutscene(cutscene_lightning);
        PlayerGlobalData.Instance.PLAYER.transform.position = grilledMouse_playerPos.position;
        PlayerGlobalData.Instance.PLAYER.modelRoot.rotation = grilledMouse_playerPos.rotation;
    }

    /// <summary>
    /// Moves straight into the grilled-mouse cutscene, then dries the materials and stops the rain.
    /// </summary>
    public void LightningStrikeDone()
    {
        StartGrilledMouse();
        SetMaterialsDry();
        SetRain(false);
    }

    public void DeactivateLightingStrikeCutscene()
    {
        cutscene_lightning.SetActive(false);
    }
    public void GrilledMouseResumeMusic()
    {
        manager.AutoStartMusic = true;
        PlayerGlobalData.Instance.MUSIC.OnZoneEnterSkipIntro(manager);
    }
    public void SpiritCallFX(bool b)
    {

        PlayerGlobalData.Instance.PLAYER.VIZ_LumionCallFx.gameObject.SetActive(b);
    }

    /// <summary>
    /// Writes StoryFlag 1, grants shock power and raises the Lumion camera priority to 950. The
    /// help coroutine is started on this component, so it stops if this object is disabled or
    /// destroyed.
    /// </summary>
    public void StartGrilledMouse()
    {
        SetRain(false);
        DialogueLua.SetVariable(StoryFlag, 1);
        initCutscene(cutscene_grilledMouse);
        PlayerGlobalData.Instance.PLAYER.transform.position = grilledMouse_playerPos.position;
        PlayerGlobalData.Instance.PLAYER.modelRoot.rotation = grilledMouse_playerPos.rotation;
        PlayerGlobalData.Instance.PLAYER.ForwardHelper.ForceRotation(grilledMouse_playerPos.rotation);
        PlayerGlobalData.Instance.pwr_ElectrickShock = true;


        PlayerGlobalData.Instance.PLAYER.MouseMaterial_PowerOn();
        PlayerGlobalData.Instance.PLAYER.LumionCam.Priority = 950;

        PlayerGlobalData.Instance.PLAYER.DisableSelector();
        PlayerGlobalData.Instance.PLAYER.CallLumionVfx();
        StartCoroutine(PlayerGlobalData.Instance.PLAYER.CallLumionHelpAnimated(171));



    }

    /// <summary>
    /// Places the player again before ending the cutscene. It then swaps the statue bulbs off for
    /// the zone bulbs and pins the main quest objective.
    /// </summary>
    public void GrilledMouseDone()
    {
        PlayerGlobalData.Instance.PLAYER.transform.position = grilledMouse_playerPos.position;
        PlayerGlobalData.Instance.PLAYER.modelRoot.rotation = grilledMouse_playerPos.rotation;

        LumionShockTrigger.SetActive(true);
        OnCutsceneEnd(cutscene_grilledMouse);
        statueManager.DisableAllLightbulbs();
        manager.RestoreZoneLightbulbsOn();
        ForceObjectiveAfterGrilledMouse();

    }

    /// <summary>
    /// Subscribes the first-wire and hub-arrival handlers, then writes StoryFlag 2 and
    /// introStoryFlag 3 with Checkpoint_grilled and saves. RestoreIntroSave(3) later mirrors this
    /// state.
    /// </summary>
    public void GrilledMouseDialogueDone()
    {
        firstIntroAnchor.OnAnimExitEnd += HubReached;
        firstIntroAnchor.OnEnter += FirstWireEntered;
        QuestLog.SetQuestState("001.The Spirit", QuestState.Success);
        QuestLog.SetQuestEntryState("001.The Spirit", 1, QuestState.Success);
        DialogueLua.SetVariable(StoryFlag, 2);
        DialogueLua.SetVariable(introStoryFlag, 3);
        PostGrilledMouseFlow.gameObject.SetActive(true);
        PlayerGlobalData.Instance.lastCheckpoint = "Checkpoint_grilled";
        PlayerGlobalData.Instance.FORCESave();

        PlayerGlobalData.Instance.ACHIEVEMENTS.UnlockUniqueAchievement(PlayerGlobalData.Instance.ACHIEVEMENTS.ach_grilledMouse);



    }

    /// <summary>
    /// Completes main quest entry 1 and pins its marker, both live and on reload.
    /// </summary>
    public void ForceObjectiveAfterGrilledMouse()
    {

        QuestLog.SetQuestState("001.The Spirit", QuestState.Success);
        QuestLog.SetQuestEntryState("001.The Spirit", 1, QuestState.Success);
        PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.ForceObjectiveMarker("001.The Spirit");
        PlayerGlobalData.Instance.UIMANAGER.gameView.mainQuestTracker.ForceShow();

    }

    /// <summary>
    /// Fires once, and only before the hub is reached. It disables the trigger that called it and
    /// plays Lumion call 180.
    /// </summary>
    public void TryExit_GrilledMouse(Transform trigger)
    {

        if (tryExitGrilledMouse || hubReached) return;
        tryExitGrilledMouse = true;
        trigger.gameObject.SetActive(false);

        PlayerGlobalData.Instance.PLAYER.ActivateLumionCall(180);

    }


    /// <summary>
    /// One-shot: it unsubscribes itself, and hides the post-grilled-mouse guidance when the first
    /// wire is entered.
    /// </summary>
    private void FirstWireEntered()
    {
        firstIntroAnchor.OnEnter -= FirstWireEntered;
        PostGrilledMouseFlow.gameObject.SetActive(false);
    }

    /// <summary>
    /// One-shot handler run when the wire exit animation finishes. It locks the wire, disables the
    /// exit collider and sets hubReached, then waits for the next landing in GroundTouchedWire.
    /// </summary>
    public void HubReached()
    {
        firstIntroAnchor.OnAnimExitEnd -= HubReached;
        firstIntroAnchor.LockWire();
        firstExitWireCollider.enabled = false;
        PlayerGlobalData.Instance.PLAYER.ClearSelector();
        PostGrilledMouseFlow.gameObject.SetActive(false);
        PlayerGlobalData.Instance.PLAYER.OnLand += GroundTouchedWire;
        hubReached = true;
    }

    /// <summary>
    /// Removes itself from OnLand so it runs for one landing only. It clears the falling state,
    /// faces the player toward the target, rewrites StoryFlag 2, starts Lumion help 183 and clears
    /// the target anchor.
    /// </summary>
    public void GroundTouchedWire(Vector3 pos)
    {
        PlayerGlobalData.Instance.PLAYER.animControllerTEMP.animator.SetBool("IsFalling", false);
        PlayerGlobalData.Instance.PLAYER.OnLand -= GroundTouchedWire;
        PlayerGlobalData.Instance.PLAYER.modelRoot.rotation = targetPositionAfterFirstWire.rotation;
        PlayerGlobalData.Instance.PLAYER.ForwardHelper.ForceRotation(targetPositionAfterFirstWire.rotation);

        DialogueLua.SetVariable(StoryFlag, 2);
        PlayerGlobalData.Instance.PLAYER.LumionCam.Priority = 950;

        PlayerGlobalData.Instance.PLAYER.DisableSelector();
        PlayerGlobalData.Instance.PLAYER.CallLumionVfx();
        StartCoroutine(PlayerGlobalData.Instance.PLAYER.CallLumionHelpAnimated(183));
        PlayerGlobalData.Instance.PLAYER.TargetWireAnchor = null;
    }


    /// <summary>
    /// Mirror of TryExit_GrilledMouse: it fires once, only after HubReached, and plays Lumion call
    /// 186.
    /// </summary>
    public void TryExit_HubReached(Transform trigger)
    {
        if (tryExitHubTriggered || !hubReached) return;
        tryExitHubTriggered = true;
        trigger.gameObject.SetActive(false);

        PlayerGlobalData.Instance.PLAYER.ActivateLumionCall(186);

    }

    [Button("Start lumion reveal")]
    public void StartLumionIntro()
    {
        firstExitWireCollider.enabled = true;
        Lumion.gameObject.SetActive(true); ;
        initCutscene(cutscene_LumionIntro);
        Lumion.gameObject.SetActive(true);
        LumionShockTrigger.SetActive(false);

        DialogueManager.StartConversation(LumionDialogue, Lumion, Lumion, 19);
        PlayerGlobalData.Instance.PLAYER.transform.position = lumionIntro_playerPos.position;
        PlayerGlobalData.Instance.PLAYER.modelRoot.rotation = lumionIntro_playerPos.rotation;
        PlayerGlobalData.Instance.PLAYER.DisableSelector();
        firstIntroAnchor.UnlockWire();
        firstIntroAnchor.LinkedAnchor.UnlockWire();
        PlayerGlobalData.Instance.MUSIC.PauseZoneMusic();

        SetMaterialsDry();
    }

    /// <summary>
    /// Also marks Lumion as spoken to, so later conversations ask for its music without restarting
    /// it.
    /// </summary>
    public void LumionRevealDone()
    {
        PlayerGlobalData.Instance.currentTimelineCutscene = null;
        StartLumionMusic(true);
    }


    /// <summary>
    /// Writes StoryFlag 3, the value Start uses to skip the intro, and enables the east gate with
    /// the music threshold Start also applies. It records lilaLumionPos and saves.
    /// </summary>
    public void LumionIntroDone()
    {
        DialogueLua.SetVariable(StoryFlag, 3);
        PlayerGlobalData.Instance.UIMANAGER.gameView.Show();
        PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.ForceObjectiveMarker("001.The Spirit");
        PlayerGlobalData.Instance.UIMANAGER.gameView.mainQuestTracker.Resume();
        PlayerGlobalData.Instance.UIMANAGER.gameView.TriggerQuestNotification();
        EastGateShockTrigger.SetActive(true);

        EastGatePlank.colTrigger.enabled = true;
        EastZoneName.SetActive(true);

        firstExitWireCollider.enabled = true;

        manager.musicYTreshold = 800;
        PlayerGlobalData.Instance.MUSIC.RestartZoneMusic();

        PlayerGlobalData.Instance.TUTORIALS.Show(tutos.quest);

        PlayerGlobalData.Instance.lastCheckpoint = "lilaLumionPos";
        PlayerGlobalData.Instance.FORCESave();

    }

    public void ActivateFountainKibblin()
    {
        lightbulbState.Reveal();
    }

    /// <summary>
    /// Writes StoryFlag 4 and saves at lilaLumionPos; RestoreMainQuestSafety repairs entries 2 to 4
    /// for this value.
    /// </summary>
    public void FirstHappinessDialogueDone()
    {
        DialogueLua.SetVariable(StoryFlag, 4);
        PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.ForceObjectiveMarker("001.The Spirit");
        PlayerGlobalData.Instance.UIMANAGER.gameView.TriggerQuestNotification();

        PlayerGlobalData.Instance.lastCheckpoint = "lilaLumionPos";
        PlayerGlobalData.Instance.FORCESave();
    }

    /// <summary>
    /// Grants electric mode and writes StoryFlag 5, saving through SaveData rather than FORCESave.
    /// </summary>
    public void LastEastHappinessDialogueDone()
    {
        PlayerGlobalData.Instance.pwr_ElectrickMode = true;
        DialogueLua.SetVariable(StoryFlag, 5);

        PlayerGlobalData.Instance.lastCheckpoint = "lilaLumionPos";
        PlayerGlobalData.Instance.SaveData();
    }


    public void ShowElecModeTutorial()
    {

        PlayerGlobalData.Instance.TUTORIALS.Show(tutos.elec);
    }
    /// <summary>
    /// Writes 6, which makes Start show the opened west door, and ends the west-door timeline begun
    /// by UnlockWestDoor.
    /// </summary>
    public void NorthHappinessDialogueDone()
    {
        DialogueLua.SetVariable(StoryFlag, 6);

        OnCutsceneEnd(cutscene_westDoor);
    }
    public void UnlockWestDoor()

    {
        initCutscene(cutscene_westDoor);
    }
    /// <summary>
    /// Final story value written here (7), saved at lilaLumionPos.
    /// </summary>
    public void WestHappinessReturnedDialogueDone()
    {
        DialogueLua.SetVariable(StoryFlag, 7);
        PlayerGlobalData.Instance.lastCheckpoint = "lilaLumionPos";
        PlayerGlobalData.Instance.SaveData();
    }

    /// <summary>
    /// Hides Lumion and switches the mouse material to guardian mode.
    /// </summary>
    public void StartEndingCutscene_lumion()
    {
        Lumion.gameObject.SetActive(false);
        PlayerGlobalData.Instance.PLAYER.MouseMaterial_SetGuardianMode(true);



    }

    /// <summary>
    /// Removes the worn hat and the cutscene model's hat, then chains into the maker part.
    /// </summary>
    public void EndingCutscene_Lumion_Done()
    {

        PlayerGlobalData.Instance.HATS.HideHat();
        PlayerGlobalData.Instance.HATS.DestroyHat();

        endCutsceneModelController.HatRoot.gameObject.SetActive(false);
        StartEndingCutscene_Maker();



    }
    /// <summary>
    /// The next comment refers to the conversation being stopped here before narrator entry 28
    /// starts.
    /// </summary>
    public void StartEndingCutscene_Maker()
    {
        //amnis dialogue stops
        DialogueManager.StopConversation();
        // start maker dialogue

        PlayerGlobalData.Instance.PLAYER.CallNarrator(28, NarratorActor);


        // move player

        PlayerGlobalData.Instance.PLAYER.transform.position = lilaRevived_playerpos.position;

        PlayerGlobalData.Instance.PLAYER.modelRoot.rotation = lilaRevived_playerpos.rotation;

    }
    /// <summary>
    /// Re-applies the revived position in case the player moved, then plays the stand-up animation.
    /// </summary>
    public void MouseResurectedDialogue()
    {
        PlayerGlobalData.Instance.PLAYER.transform.position = lilaRevived_playerpos.position;

        PlayerGlobalData.Instance.PLAYER.modelRoot.rotation = lilaRevived_playerpos.rotation;
        PlayerGlobalData.Instance.PLAYER.animControllerTEMP.AnimStandUp();
    }

    /// <summary>
    /// Starts the ending loop from silence and fades it to 0.085 over 2.5 seconds; nothing happens
    /// if no source is assigned.
    /// </summary>
    public void StartEndGPMusic()
    {
        if (endingGPLoop != null)
        {
            endingGPLoop.volume = 0;
            endingGPLoop.Play();
            endingGPLoop.DOFade(.085f, 2.5f);
        }
    }

    public void DeactivateEndCutsceneTL()
    {
        EndCutsceneDirector.gameObject.SetActive(false);
    }


    public void PrepareEnding()
    {
        PlayerGlobalData.Instance.MUSIC.PauseZoneMusic();
        PlayerGlobalData.Instance.MUSIC.PauseCutsceneMusic();

    }

    /// <summary>
    /// Hands control back for the pole section with menus blocked and the quest text hidden, and
    /// sets isInEnding so OnDestroy can undo it.
    /// </summary>
    public void ReturnControlEndingShockPole()
    {
        PlayerGlobalData.Instance.UIMANAGER.forceHideQuestTrackingText = true;
        PlayerGlobalData.Instance.UIMANAGER.blockAllMenus = true;
        AfterReviveGameplay.gameObject.SetActive(true);

        PlayerGlobalData.Instance.UIMANAGER.gameView.Show();
        PlayerGlobalData.Instance.UIMANAGER.gameView.HideBlacksBars();
        PlayerGlobalData.Instance.UIMANAGER.gameView.HideMainQuestTracker();

        PlayerGlobalData.Instance.currentTimelineCutscene = null;


        PlayerGlobalData.Instance.PLAYER.RETURNCONTROLS();
        isInEnding = true;
    }

    /// <summary>
    /// Repeats initCutscene's lock-down by hand and starts the ending director from 178.1 seconds.
    /// It removes both powers, fades the ending loop out over 5 seconds before stopping it, and
    /// detaches the player from the wire after 3.5 seconds.
    /// </summary>
    public void OnPoleSocketShocked()
    {
        PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.cutscene;
        PlayerGlobalData.Instance.UIMANAGER.gameView.Hide();
        PlayerGlobalData.Instance.UIMANAGER.gameView.ShowBlackBars();
        PlayerGlobalData.Instance.PLAYER.BLOCKCONTROLS("cutscene");
        PlayerGlobalData.Instance.PLAYER.ResetVelocity();

        //start animation shock pole
        EndCutsceneDirector.initialTime = 178.1;
        EndCutsceneDirector.time = 178.1;
        EndCutsceneDirector.gameObject.SetActive(true);


        PlayerGlobalData.Instance.PLAYER.CallNarrator(56, NarratorActor);

        PlayerGlobalData.Instance.PLAYER.transform.position = lastShock_playerpos.position; PlayerGlobalData.Instance.PLAYER.modelRoot.rotation = lastShock_playerpos.rotation;
        PlayerGlobalData.Instance.PLAYER.HidePlayerVisual();



        PlayerGlobalData.Instance.pwr_ElectrickShock = false;
        PlayerGlobalData.Instance.pwr_ElectrickMode = false;
        if (endingGPLoop != null)
        {
            endingGPLoop.DOFade(0, 5).OnComplete(() =>
            {
                endingGPLoop.Stop();

            });
        }

        MasterAudio.FireCustomEvent("Fadeout Wire", transform, true);

        IntroBackgroundBuildingsTurnOn();
        StartCoroutine(ForceStopWire());
    }
    /// <summary>
    /// The OFF list is processed first, so an object placed in both lists ends up active.
    /// </summary>
    public void IntroBackgroundBuildingsTurnOn()
    {
        for (int i = 0; i < introObjectsOFF.Length; i++)
        {
            introObjectsOFF[i].SetActive(false);
        }
        for (int i = 0; i < introObjectsON.Length; i++)
        {
            introObjectsON[i].SetActive(true);
        }
    }
    /// <summary>
    /// Caches the player before waiting, then after 3.5 seconds drops the wire anchor and freezes
    /// the spline follower in place.
    /// </summary>
    public IEnumerator ForceStopWire()
    {
        MousePlayerController player = PlayerGlobalData.Instance.PLAYER;
        yield return new WaitForSeconds(3.5f);

        player.currentWireAnchor = null;
        player.currentPlayerState = MousePlayerController.PlayerState.inConversation;
        player.EletrikSplineFollower.follow = false;
        player.EletrikSplineFollower.followSpeed = 0;
        player.EletrikSplineFollower.motion.applyPosition = false;

    }


    /// <summary>
    /// Undoes the pole-section UI locks and wire state; called from OnDestroy while isInEnding is
    /// set.
    /// </summary>
    public void RevertPlayerEndingGameplay()
    {
        Debug.Log("Revert player ending gameplay");
        isInEnding = false;

        PlayerGlobalData.Instance.UIMANAGER.forceHideQuestTrackingText = false;
        PlayerGlobalData.Instance.UIMANAGER.blockAllMenus = false;

        //reset player gameplay
        PlayerGlobalData.Instance.PLAYER.EletrikSplineFollower.follow = true;
        PlayerGlobalData.Instance.PLAYER.isInWire = false;
        PlayerGlobalData.Instance.PLAYER.VIZ_EnterWireFx.gameObject.SetActive(false);
        PlayerGlobalData.Instance.PLAYER.VIZ_Electrik.SetActive(false);
    }


    public void Maker_PoleReachedWait()
    {
        StartCoroutine(WaitForLastShock());
    }


    /// <summary>
    /// Shows the shock prompt and polls every frame until the shock input is held or was pressed
    /// this frame, with no timeout, then ejects.
    /// </summary>
    public IEnumerator WaitForLastShock()
    {

        PlayerGlobalData.Instance.PLAYER.currentPlayerState = MousePlayerController.PlayerState.inConversation;
        CharacterActionsSet PlayerInputs = PlayerGlobalData.Instance.PLAYER.PlayerInputs;
        Canvas_ShockEnd.gameObject.SetActive(true);



        bool haspressed = false;
        while (!haspressed)
        {
            if (PlayerInputs.Shock.IsPressed || PlayerInputs.Shock.WasPressed)
            {

                haspressed = true;

            }
            yield return null;
        }

        MakerPoleEjectDone();
    }

    /// <summary>
    /// Reverts the ending changes to the shared player if this object is destroyed mid-ending, for
    /// example on a scene change.
    /// </summary>
    public void OnDestroy()
    {
        if (isInEnding)
        {
            RevertPlayerEndingGameplay();
        }
    }
    /// <summary>
    /// Hides the prompt and activates the eject timeline.
    /// </summary>
    public void MakerPoleEjectDone()
    {
        Canvas_ShockEnd.gameObject.SetActive(false);
        cutscene_endEject.gameObject.SetActive(true);
    }

    public void TriggerEndCreditsSeq()
    {
        PlayerGlobalData.Instance.LoadCreditScenes();
    }


    public void StartLightbulbsIntro()
    {
    }
    public void LightbulbIntroDone()
    {
    }
    public void StartLightbulbsComplete()
    {
    }
    public void LightbulbsCompleteDone()
    {
    }

    /// <summary>
    /// Plays Lumion music only from story 3 onward. It restarts the track only for the first
    /// conversation since this scene load.
    /// </summary>
    public void ConversationStart()
    {
        if (PixelCrushers.DialogueSystem.DialogueLua.GetVariable(StoryFlag).AsInt >= 3)
        {
            StartLumionMusic(!alreadySpokenSinceEntered);
        }
    }
    public void ConversationEnd()
    {
        PlayerGlobalData.Instance.MUSIC.StopCutsceneMusic();
    }

    /// <summary>
    /// Also sets alreadySpokenSinceEntered, so later calls through ConversationStart pass false.
    /// </summary>
    public void StartLumionMusic(bool fromStart)
    {
        PlayerGlobalData.Instance.MUSIC.StartLumionMusic(fromStart);
        alreadySpokenSinceEntered = true;
    }
    /// <summary>
    /// Passes the player's velocity as the facing direction to findCorrectExitPosition and
    /// teleports the player to the position it returns.
    /// </summary>
    private void TryExit(Transform collider)
    {

        //find a stance
        PlayerGlobalData.Instance.PLAYER.transform.position = findCorrectExitPosition(PlayerGlobalData.Instance.PLAYER.transform.position,
               PlayerGlobalData.Instance.PLAYER.GetVelocity(), collider.forward);
    }
    /// <summary>
    /// Defaults to 0.2 units along the collider's forward, then probes straight down 2 units from
    /// 0.1 above the player. Moving along the collider (dot &gt; 0) shifts the probe 0.3 ahead;
    /// otherwise it shifts 0.1 against the movement. Zero velocity gives a dot of 0 and no shift.
    /// Example: player at origin, collider forward (0,0,1), velocity (0,0,2) gives probe
    /// (0,0.1,0.3), and ground at y=0 returns (0,0,0.3).
    /// </summary>
    public Vector3 findCorrectExitPosition(Vector3 playerPos, Vector3 playerForward, Vector3 colliderForward)
    {

        playerForward.y = 0;
        playerForward.Normalize();
        Vector3 result = playerPos + colliderForward * .2f;

        RaycastHit hit;
        Vector3 stanceRef = playerPos + Vector3.up * .1f;

        float dot = Vector3.Dot(colliderForward.normalized, playerForward.normalized);
        if (dot > 0)
        {

            stanceRef += colliderForward * .3f;

        }
        else
        {
            stanceRef += -playerForward * .1f;


        }
        if (Physics.Raycast(stanceRef, Vector3.down, out hit, 2, ExitColliderMask.value, QueryTriggerInteraction.Ignore))
        {

            result = hit.point;
            Debug.DrawLine(stanceRef, hit.point, Color.yellow, .5f);
        }




        // The model is turned to face back against the flattened movement direction.
        PlayerGlobalData.Instance.PLAYER.modelRoot.rotation = Quaternion.LookRotation(-playerForward);


        return result;
    }
    /// <summary>
    /// Enters cutscene state, hides the HUD behind black bars, blocks and stops the player,
    /// activates the timeline object and records its director. OnCutsceneEnd is the matching exit.
    /// </summary>
    public void initCutscene(GameObject tar)
    {
        PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.cutscene;

        PlayerGlobalData.Instance.UIMANAGER.gameView.Hide();
        PlayerGlobalData.Instance.UIMANAGER.gameView.ShowBlackBars();
        PlayerGlobalData.Instance.PLAYER.BLOCKCONTROLS("cutscene");

        PlayerGlobalData.Instance.PLAYER.ResetVelocity();
        tar.SetActive(true);
        PlayerGlobalData.Instance.currentTimelineCutscene = tar.GetComponent<PlayableDirector>();
    }

    /// <summary>
    /// Same lock-down as initCutscene, but it leaves velocity alone and calls Play on the director
    /// without activating the object.
    /// </summary>
    public void initCutscenePlayable(GameObject tar)
    {
        PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.cutscene;

        PlayerGlobalData.Instance.UIMANAGER.gameView.Hide();
        PlayerGlobalData.Instance.UIMANAGER.gameView.ShowBlackBars();
        PlayerGlobalData.Instance.PLAYER.BLOCKCONTROLS("cutscene");
        PlayerGlobalData.Instance.currentTimelineCutscene = tar.GetComponent<PlayableDirector>();
        PlayerGlobalData.Instance.currentTimelineCutscene.Play();
    }

    /// <summary>
    /// Restores the HUD, clears the recorded director, deactivates the timeline object and returns
    /// controls; it does not reset GAMESTATE.
    /// </summary>
    public void OnCutsceneEnd(GameObject tar)
    {
        PlayerGlobalData.Instance.UIMANAGER.gameView.Show();
        PlayerGlobalData.Instance.UIMANAGER.gameView.HideBlacksBars();
        PlayerGlobalData.Instance.currentTimelineCutscene = null;

        tar.SetActive(false);
        PlayerGlobalData.Instance.PLAYER.RETURNCONTROLS();


    }
}
