/*
 * Runs a staged story sequence for one scene, keyed on the integer dialogue variable named by
 * WestStoryFlag, which the code moves through 0 to 9, and on the bool named by RevealDone. Start
 * waits three frames, hides the barriers and statues, plays or skips the reveal cutscene, and then
 * rebuilds the scene for the saved stage in KibblinSpawningLogic. Outside callers then drive each
 * minigame in pairs: a Start method stops the conversation, moves the player and characters to
 * fixed transforms, shows the barrier and minigame root, and opens a conversation entry, and the
 * matching Done method advances the flag, hides those objects, resets everyone and saves.
 * initCutscene and OnCutsceneEnd toggle the shared game state, player controls, HUD and current
 * timeline held by PlayerGlobalData.Instance.
 */
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Playables;

public class West_StoryFlow : MonoBehaviour
{
  /// <summary>
  /// Read again from the global singleton on every access, so it always refers to whatever player
  /// that singleton holds at the time.
  /// </summary>
  private MousePlayerController _player => PlayerGlobalData.Instance.PLAYER;
  
  public NeighborhoodManager manager;
  
  [Header("timelines object")]
  public GameObject cutscene_WestReveal;
  public GameObject cutscene_WestStarFall_ConnectionLostStars;
  public GameObject cutscene_KibblinExit;

  [Header("DialogueRefs")]
  [VariablePopup] public string RevealDone;
  /// <summary>
  /// Names the integer stage variable that every stage method writes and that KibblinSpawningLogic,
  /// Start and MinigameCanceled read back.
  /// </summary>
  [VariablePopup] public string WestStoryFlag;
  
  /// <summary>
  /// The conversation and actor transform are only used by StartFinalAntennaCutscene, where the
  /// transform is passed as both actor and conversant.
  /// </summary>
  [ConversationPopup] public string starsVillager;
  public Transform starsVillageActor;
  
  [QuestPopup]
  public string Stars;

  public SpiritFragment Kiread;
  public SpiritFragment Kidive;
  public SpiritFragment Kiglean;
  public SpiritFragment Kisprint;
  /// <summary>
  /// Kicoach, Kifix, Kicache and Kitrouve are MinigameActor rather than SpiritFragment, so their
  /// animation controller is reached through kibblinAnimationController instead of
  /// _kibblinAnimationController.
  /// </summary>
  public MinigameActor Kicoach;
  public SpiritFragment Kirun;
  public SpiritFragment Kicable;
  public SpiritFragment Kiboss;
  public MinigameActor Kifix;
  public SpiritFragment Kiplanque;
  public MinigameActor Kicache;
  public MinigameActor Kitrouve;

  /// <summary>
  /// Its playOnAwake is set to true by StartPowerLostCutscene and to false when a load lands on
  /// stage 9.
  /// </summary>
  public PlayableDirector HappinessRootDirector;

  [Header("Antenna steps")]
  public GameObject kidive_bags;
  public GameObject antenna_model;
  public MInigame_AntennaCalibration calibMinigame;

  /// <summary>
  /// Each root is shown by one Start minigame method and hidden by the matching Done method or by
  /// MinigameCanceled.
  /// </summary>
  [FoldoutGroup("MingameRoots")] public GameObject AntennaMaterials_root;
  [FoldoutGroup("MingameRoots")] public GameObject AntennaConstruct_root;
  [FoldoutGroup("MingameRoots")] public GameObject AntennaPower_root;
  [FoldoutGroup("MingameRoots")] public GameObject AntennaCalibration_root;
  
  /// <summary>
  /// Group 0 positions are used by StartKigleanMinigame, and pos_player_0 is also where every Done
  /// method and MinigameCanceled put the player back.
  /// </summary>
  [FoldoutGroup("BarriereRefs_kiglean")] public GameObject Barrieres_Kiglean;
  [FoldoutGroup("BarriereRefs_kiglean")] public Transform pos_player_0;
  [FoldoutGroup("BarriereRefs_kiglean")] public Transform pos_player_kiglean;
  [FoldoutGroup("BarriereRefs_kiglean")] public Transform pos_kiboss_0;
  [FoldoutGroup("BarriereRefs_kiglean")] public Transform pos_kifix_0;
  [FoldoutGroup("BarriereRefs_kiglean")] public Transform pos_kiplanque_0;
  [FoldoutGroup("BarriereRefs_kiglean")] public Transform pos_kitrouve_0;
  [FoldoutGroup("BarriereRefs_kiglean")] public Transform pos_kicache_0;
  [FoldoutGroup("BarriereRefs_kiglean")] public Transform pos_kicable_0;
  [FoldoutGroup("BarriereRefs_kiglean")] public Transform pos_kicoach_0;
  [FoldoutGroup("BarriereRefs_kiglean")] public Transform pos_kisprint_0;
  [FoldoutGroup("BarriereRefs_kiglean")] public Transform pos_kiread_0;
  [FoldoutGroup("BarriereRefs_kiglean")] public Transform pos_kidive_0;
  
  /// <summary>
  /// Group 1 has no positions for Kiplanque, Kitrouve or Kicache, so StartKidiveMinigame leaves
  /// those three where they are.
  /// </summary>
  [FoldoutGroup("BarriereRefs_kidive")] public GameObject Barrieres_Kidive;
  [FoldoutGroup("BarriereRefs_kidive")] public Transform pos_player_kidive;
  [FoldoutGroup("BarriereRefs_kidive")] public Transform pos_kiboss_1;
  [FoldoutGroup("BarriereRefs_kidive")] public Transform pos_kifix_1;
  [FoldoutGroup("BarriereRefs_kidive")] public Transform pos_kicable_1;
  [FoldoutGroup("BarriereRefs_kidive")] public Transform pos_kicoach_1;
  [FoldoutGroup("BarriereRefs_kidive")] public Transform pos_kisprint_1;
  [FoldoutGroup("BarriereRefs_kidive")] public Transform pos_kiread_1;
  [FoldoutGroup("BarriereRefs_kidive")] public Transform pos_kidive_1;
  [FoldoutGroup("BarriereRefs_kidive")] public Transform pos_kiglean_1;
  
  [FoldoutGroup("BarriereRefs_kisprint")] public GameObject Barrieres_Kisprint;
  [FoldoutGroup("BarriereRefs_kisprint")] public Transform pos_player_kisprint;
  [FoldoutGroup("BarriereRefs_kisprint")] public Transform pos_kiboss_2;
  [FoldoutGroup("BarriereRefs_kisprint")] public Transform pos_kifix_2;
  [FoldoutGroup("BarriereRefs_kisprint")] public Transform pos_kiplanque_2;
  [FoldoutGroup("BarriereRefs_kisprint")] public Transform pos_kitrouve_2;
  [FoldoutGroup("BarriereRefs_kisprint")] public Transform pos_kicache_2;
  [FoldoutGroup("BarriereRefs_kisprint")] public Transform pos_kicable_2;
  [FoldoutGroup("BarriereRefs_kisprint")] public Transform pos_kicoach_2;
  [FoldoutGroup("BarriereRefs_kisprint")] public Transform pos_kisprint_2;
  [FoldoutGroup("BarriereRefs_kisprint")] public Transform pos_kiread_2;
  [FoldoutGroup("BarriereRefs_kisprint")] public Transform pos_kidive_2;
  [FoldoutGroup("BarriereRefs_kisprint")] public Transform pos_kiglean_2;
  
  /// <summary>
  /// Group 3 is used by StartKicableMinigame and covers the player and all eleven characters.
  /// </summary>
  [FoldoutGroup("BarriereRefs_kicable")] public GameObject Barrieres_Kicable;
  [FoldoutGroup("BarriereRefs_kicable")] public Transform pos_player_kicable;
  [FoldoutGroup("BarriereRefs_kicable")] public Transform pos_kiboss_3;
  [FoldoutGroup("BarriereRefs_kicable")] public Transform pos_kifix_3;
  [FoldoutGroup("BarriereRefs_kicable")] public Transform pos_kiplanque_3;
  [FoldoutGroup("BarriereRefs_kicable")] public Transform pos_kitrouve_3;
  [FoldoutGroup("BarriereRefs_kicable")] public Transform pos_kicache_3;
  [FoldoutGroup("BarriereRefs_kicable")] public Transform pos_kicable_3;
  [FoldoutGroup("BarriereRefs_kicable")] public Transform pos_kicoach_3;
  [FoldoutGroup("BarriereRefs_kicable")] public Transform pos_kisprint_3;
  [FoldoutGroup("BarriereRefs_kicable")] public Transform pos_kiread_3;
  [FoldoutGroup("BarriereRefs_kicable")] public Transform pos_kidive_3;
  [FoldoutGroup("BarriereRefs_kicable")] public Transform pos_kiglean_3;

  /// <summary>
  /// The five statues and GADXStatue are hidden in Start whatever the stage, while
  /// KidiveStatuesRoot is only hidden from stage 3 onward.
  /// </summary>
  [FoldoutGroup("kidive_table")] public Transform Statue1;
  [FoldoutGroup("kidive_table")] public Transform Statue2;
  [FoldoutGroup("kidive_table")] public Transform Statue3;
  [FoldoutGroup("kidive_table")] public Transform Statue4;
  [FoldoutGroup("kidive_table")] public Transform Statue5;
  [FoldoutGroup("kidive_table")] public Transform GADXStatue;
  [FoldoutGroup("kidive_table")] public Transform KidiveTable;
  [FoldoutGroup("kidive_table")] public Transform KidiveStatuesRoot;

  [Header("Debug")] public bool Skip_Intro;

  /// <summary>
  /// Used only by HideAllKibblins; every element is dereferenced, so the array must hold no null
  /// entries.
  /// </summary>
  public SpiritFragment[] kibblins;
  
  /// <summary>
  /// Runs as a coroutine because Unity accepts an IEnumerator Start, which lets the setup below
  /// wait across frames.
  /// </summary>
  public System.Collections.IEnumerator Start() {
    antenna_model.SetActive(false);
    // Three end-of-frame waits let every other object's Awake and Start finish before this method
    // reads dialogue variables and changes scene objects.
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();
    
    Barrieres_Kiglean.gameObject.SetActive(false);
    Barrieres_Kidive.gameObject.SetActive(false);
    Barrieres_Kisprint.gameObject.SetActive(false);
    Barrieres_Kicable.gameObject.SetActive(false);
    
    Statue1.gameObject.SetActive(false);
    Statue2.gameObject.SetActive(false);
    Statue3.gameObject.SetActive(false);
    Statue4.gameObject.SetActive(false);
    Statue5.gameObject.SetActive(false);
    GADXStatue.gameObject.SetActive(false);

    // Either the reveal has already been seen, so its timeline object is simply turned off, or it
    // is played now with the player placed at the default checkpoint.
    if (DialogueLua.GetVariable(RevealDone).AsBool) {
      cutscene_WestReveal.gameObject.SetActive(false);
    }
    else {
      StartWestReveal();
    }
    
    // Runs on every load, so the scene is rebuilt from the saved stage even while the reveal
    // cutscene is starting.
    KibblinSpawningLogic();
    
    // Resumes a save made after quest entry 5 succeeded but before the gathering scene ran: with
    // the flag at 2, KibblinSpawningLogic has just applied stage 2, and
    // OnZoneEnteredAndTeamGathered then moves the flag to 3, so the next load no longer meets this
    // condition.
    if (QuestLog.GetQuestEntryState(Stars, 5) == QuestState.Success && DialogueLua.GetVariable(WestStoryFlag).AsInt == 2) {
      OnZoneEnteredAndTeamGathered();
    }
   
  }

  /// <summary>
  /// Opens the reveal timeline through initCutscene, which blocks controls, and then places the
  /// player and the model rotation at the manager's default checkpoint.
  /// </summary>
  public void StartWestReveal() {
    antenna_model.SetActive(false);
    initCutscene(cutscene_WestReveal);
    PlayerGlobalData.Instance.PLAYER.gameObject.transform.position = manager.Checkpoint_default.position;
    PlayerGlobalData.Instance.PLAYER.modelRoot.rotation = manager.Checkpoint_default.rotation;
  }
  
  /// <summary>
  /// Persists RevealDone so that later loads skip the reveal; the constant 216 is passed as is to
  /// the player's coroutine.
  /// </summary>
  public void WestRevealDone() {
    DialogueLua.SetVariable(RevealDone, true);
    antenna_model.SetActive(false);
    StartCoroutine(PlayerGlobalData.Instance.PLAYER.CallLumionHelpAnimated(216));
    PlayerGlobalData.Instance.PLAYER.neighbIntroDone = true;
  }

  /// <summary>
  /// Ends the reveal cutscene through OnCutsceneEnd, which switches back to game state, shows the
  /// HUD and returns player controls.
  /// </summary>
  public void LumionWestDialogueOver()
  {
    antenna_model.SetActive(false);
    OnCutsceneEnd(cutscene_WestReveal);
  }

  /// <summary>
  /// Rebuilds the scene for the saved stage. It first hides the bags, the antenna and the
  /// calibration root, so each case only has to turn on what its stage needs; a value outside 0 to
  /// 9 leaves just that reset. For example, a flag of 7 or 8 shows the antenna and the calibration
  /// root and opens the calibration passage at once, while 9 leaves the antenna hidden.
  /// </summary>
  public void KibblinSpawningLogic()
  {
    int WestFlag = DialogueLua.GetVariable(WestStoryFlag).AsInt;
    kidive_bags.SetActive(false);
    antenna_model.SetActive(false);
    AntennaCalibration_root.SetActive(false);

    switch (WestFlag) {
      // At stage 0, Kiread is revealed only if the Stars quest as a whole has succeeded.
      case 0:
        if (QuestLog.GetQuestState(Stars) == QuestState.Success) {
          Kiread.RevealSpirit();
        }
        antenna_model.SetActive(false);
        break;
      case 1:
        Kiread.RevealSpirit();
        antenna_model.SetActive(false);
        break;
      case 2:
        antenna_model.SetActive(false);
        // Stage 2 sets Kidive's animator straight to the IdleHelmet state, without going through
        // the controller's own methods.
        Kidive._kibblinAnimationController.animator.Play("IdleHelmet");
        break;
      case 3:
        antenna_model.SetActive(false);
        // These statues were already hidden in Start, so at stage 3 the new step is hiding
        // KidiveStatuesRoot.
        Statue1.gameObject.SetActive(false);
        Statue2.gameObject.SetActive(false);
        Statue3.gameObject.SetActive(false);
        Statue4.gameObject.SetActive(false);
        Statue5.gameObject.SetActive(false);
        GADXStatue.gameObject.SetActive(false);
        KidiveStatuesRoot.gameObject.SetActive(false);
        break;
      case 4:
        kidive_bags.SetActive(true);
        antenna_model.SetActive(false);
        KidiveStatuesRoot.gameObject.SetActive(false);
        break;
      case 5:
        kidive_bags.SetActive(false);
        antenna_model.SetActive(true);
        KidiveStatuesRoot.gameObject.SetActive(false);
        break;
      // Stage 6 applies the same objects as stage 5; the two differ only in what the story does
      // next.
      case 6:
        kidive_bags.SetActive(false);
        antenna_model.SetActive(true);
        KidiveStatuesRoot.gameObject.SetActive(false);
        break;
      case 7:
        kidive_bags.SetActive(false);
        antenna_model.SetActive(true);
        AntennaCalibration_root.SetActive(true);
        calibMinigame.OpenPassageInstant();
        KidiveStatuesRoot.gameObject.SetActive(false);
        break;
      case 8:
        kidive_bags.SetActive(false);
        antenna_model.SetActive(true);
        AntennaCalibration_root.SetActive(true);
        calibMinigame.OpenPassageInstant();
        KidiveStatuesRoot.gameObject.SetActive(false);
        break;
      case 9:
        // Cleared here so that, at stage 9, the happiness timeline does not start by itself when
        // its director wakes up.
        HappinessRootDirector.playOnAwake = false;
        KidiveStatuesRoot.gameObject.SetActive(false);
        break;
    }
  }

  /// <summary>
  /// Sets the flag to 0, which may move it backward if it had been set higher.
  /// </summary>
  public void StartKireadArrival() {
    DialogueLua.SetVariable(WestStoryFlag, 0);
    Kiread.RevealSpirit();
  }
  
  /// <summary>
  /// Moves the flag to 1 and sets Kiread's own team variable before saving, so both land in the
  /// same save.
  /// </summary>
  public void KireadFirstDialogueDone() {
    DialogueLua.SetVariable(WestStoryFlag, 1);
    DialogueLua.SetVariable(Kiread.WestTeamVar, true);
    PlayerGlobalData.Instance.MUSIC.RefreshWestMusic(1);
    PlayerGlobalData.Instance.SaveData();
  }
  
  /// <summary>
  /// Moves the flag to 2, which is the value Start needs, along with quest entry 5, to trigger the
  /// gathering scene on a later load.
  /// </summary>
  public void KidiveFirstDialogueDone() {
    DialogueLua.SetVariable(WestStoryFlag, 2);
    PlayerGlobalData.Instance.MUSIC.RefreshWestMusic(2);
    PlayerGlobalData.Instance.SaveData();
  }
  
  /// <summary>
  /// Blocks controls and enters cutscene state before opening Kidive's conversation at entry 263.
  /// The flag is set to 3 before SaveData so the saved stage already reflects this scene.
  /// </summary>
  public void OnZoneEnteredAndTeamGathered() {
    PlayerGlobalData.Instance.PLAYER.BLOCKCONTROLS("west intro");
    PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.cutscene;
    DialogueLua.SetVariable(WestStoryFlag, 3);
    Kidive.StartConversationAtEntry(263);
    PlayerGlobalData.Instance.MUSIC.RefreshWestMusic(3);
    PlayerGlobalData.Instance.SaveData();
    KidiveStatuesRoot.gameObject.SetActive(false);
  }
  
  /// <summary>
  /// Opens the first minigame. The current conversation is stopped first, then the player,
  /// barriers, materials root and the eleven characters are placed using group 0, and then
  /// Kiglean's conversation entry is opened.
  /// </summary>
  public void StartKigleanMinigame() {
    DialogueManager.StopConversation();
    _player.transform.position = pos_player_kiglean.position;
    _player.modelRoot.rotation = pos_player_kiglean.rotation;

    Barrieres_Kiglean.SetActive(true);
    AntennaMaterials_root.SetActive(true);

    Kiplanque.transform.position = pos_kiplanque_0.position;
    Kiplanque.transform.rotation = pos_kiplanque_0.rotation;
    
    Kitrouve.transform.position = pos_kitrouve_0.position;
    Kitrouve.transform.rotation = pos_kitrouve_0.rotation;
    
    Kicache.transform.position = pos_kicache_0.position;
    Kicache.transform.rotation = pos_kicache_0.rotation;
    
    Kidive.transform.position = pos_kidive_0.position;
    Kidive.transform.rotation = pos_kidive_0.rotation;
    
    Kisprint.transform.position = pos_kisprint_0.position;
    Kisprint.transform.rotation = pos_kisprint_0.rotation;
    
    Kicoach.transform.position = pos_kicoach_0.position;
    Kicoach.transform.rotation = pos_kicoach_0.rotation;
    
    Kiread.transform.position = pos_kiread_0.position;
    Kiread.transform.rotation = pos_kiread_0.rotation;
        
    Kicable.transform.position = pos_kicable_0.position;
    Kicable.transform.rotation = pos_kicable_0.rotation;
        
    Kiboss.transform.position = pos_kiboss_0.position;
    Kiboss.transform.rotation = pos_kiboss_0.rotation;
        
    Kifix.transform.position = pos_kifix_0.position;
    Kifix.transform.rotation = pos_kifix_0.rotation;
    
    // Kidive is the only character given a new animation here; the others keep whatever they were
    // playing.
    Kidive._kibblinAnimationController.Thinking();
    
    Kiglean.StartConversationAtEntry(233);
    PlayerGlobalData.Instance.PLAYER.ClearSelector();
    // Stays true while the minigame runs; the Done methods and WestOver set it back to false.
    PlayerGlobalData.Instance.UIMANAGER.pauseView.forceDisableUnstuckFeature = true;
  }
  
  /// <summary>
  /// Same pattern as StartKigleanMinigame with group 1 positions, the construct root and Kidive's
  /// conversation at entry 275.
  /// </summary>
  public void StartKidiveMinigame() {
    DialogueManager.StopConversation();
    _player.transform.position = pos_player_kidive.position;
    _player.modelRoot.rotation = pos_player_kidive.rotation;

    AntennaConstruct_root.SetActive(true);
    Barrieres_Kidive.SetActive(true);

    Kidive.transform.position = pos_kidive_1.position;
    Kidive.transform.rotation = pos_kidive_1.rotation;
    
    Kisprint.transform.position = pos_kisprint_1.position;
    Kisprint.transform.rotation = pos_kisprint_1.rotation;
    
    Kicoach.transform.position = pos_kicoach_1.position;
    Kicoach.transform.rotation = pos_kicoach_1.rotation;
    
    Kiread.transform.position = pos_kiread_1.position;
    Kiread.transform.rotation = pos_kiread_1.rotation;
        
    Kicable.transform.position = pos_kicable_1.position;
    Kicable.transform.rotation = pos_kicable_1.rotation;
        
    Kiboss.transform.position = pos_kiboss_1.position;
    Kiboss.transform.rotation = pos_kiboss_1.rotation;
        
    Kifix.transform.position = pos_kifix_1.position;
    Kifix.transform.rotation = pos_kifix_1.rotation;
    
    Kiglean.transform.position = pos_kiglean_1.position;
    Kiglean.transform.rotation = pos_kiglean_1.rotation;
    
    Kidive.StartConversationAtEntry(275);
    PlayerGlobalData.Instance.PLAYER.ClearSelector();
    PlayerGlobalData.Instance.UIMANAGER.pauseView.forceDisableUnstuckFeature = true;
  }
  
  /// <summary>
  /// Same pattern with group 2 positions, the power root and Kisprint's conversation at entry 232;
  /// KirunMinigameDone closes the objects opened here.
  /// </summary>
  public void StartKisprintMinigame() {
    DialogueManager.StopConversation();
    _player.transform.position = pos_player_kisprint.position;
    _player.modelRoot.rotation = pos_player_kisprint.rotation;

    AntennaPower_root.SetActive(true);
    Barrieres_Kisprint.SetActive(true);

    Kiplanque.transform.position = pos_kiplanque_2.position;
    Kiplanque.transform.rotation = pos_kiplanque_2.rotation;
    
    Kitrouve.transform.position = pos_kitrouve_2.position;
    Kitrouve.transform.rotation = pos_kitrouve_2.rotation;
    
    Kicache.transform.position = pos_kicache_2.position;
    Kicache.transform.rotation = pos_kicache_2.rotation;
    
    Kidive.transform.position = pos_kidive_2.position;
    Kidive.transform.rotation = pos_kidive_2.rotation;
    
    Kisprint.transform.position = pos_kisprint_2.position;
    Kisprint.transform.rotation = pos_kisprint_2.rotation;
    
    Kicoach.transform.position = pos_kicoach_2.position;
    Kicoach.transform.rotation = pos_kicoach_2.rotation;
    
    Kiread.transform.position = pos_kiread_2.position;
    Kiread.transform.rotation = pos_kiread_2.rotation;
        
    Kicable.transform.position = pos_kicable_2.position;
    Kicable.transform.rotation = pos_kicable_2.rotation;
        
    Kiboss.transform.position = pos_kiboss_2.position;
    Kiboss.transform.rotation = pos_kiboss_2.rotation;
        
    Kifix.transform.position = pos_kifix_2.position;
    Kifix.transform.rotation = pos_kifix_2.rotation;
    
    Kiglean.transform.position = pos_kiglean_2.position;
    Kiglean.transform.rotation = pos_kiglean_2.rotation;
    
    Kisprint.StartConversationAtEntry(232);
    PlayerGlobalData.Instance.PLAYER.ClearSelector();
    PlayerGlobalData.Instance.UIMANAGER.pauseView.forceDisableUnstuckFeature = true;
  }

  /// <summary>
  /// The three calibration segments are updated with false before the calibration root is shown, so
  /// the minigame opens in that state rather than in whatever state it was last left in.
  /// </summary>
  public void StartKicableMinigame() {
    DialogueManager.StopConversation();

    calibMinigame.bottom.UpdateMaterials(false);
    calibMinigame.middle.UpdateMaterials(false);
    calibMinigame.top.UpdateMaterials(false);

    _player.transform.position = pos_player_kicable.position;
    _player.modelRoot.rotation = pos_player_kicable.rotation;

    AntennaCalibration_root.SetActive(true);
    Barrieres_Kicable.gameObject.SetActive(true);
    AntennaCalibration_root.SetActive(true);

    Kiplanque.transform.position = pos_kiplanque_3.position;
    Kiplanque.transform.rotation = pos_kiplanque_3.rotation;
    
    Kitrouve.transform.position = pos_kitrouve_3.position;
    Kitrouve.transform.rotation = pos_kitrouve_3.rotation;
    
    Kicache.transform.position = pos_kicache_3.position;
    Kicache.transform.rotation = pos_kicache_3.rotation;
    
    Kidive.transform.position = pos_kidive_3.position;
    Kidive.transform.rotation = pos_kidive_3.rotation;
    
    Kisprint.transform.position = pos_kisprint_3.position;
    Kisprint.transform.rotation = pos_kisprint_3.rotation;
    
    Kicoach.transform.position = pos_kicoach_3.position;
    Kicoach.transform.rotation = pos_kicoach_3.rotation;
    
    Kiread.transform.position = pos_kiread_3.position;
    Kiread.transform.rotation = pos_kiread_3.rotation;
        
    Kicable.transform.position = pos_kicable_3.position;
    Kicable.transform.rotation = pos_kicable_3.rotation;
        
    Kiboss.transform.position = pos_kiboss_3.position;
    Kiboss.transform.rotation = pos_kiboss_3.rotation;
        
    Kifix.transform.position = pos_kifix_3.position;
    Kifix.transform.rotation = pos_kifix_3.rotation;
    
    Kiglean.transform.position = pos_kiglean_3.position;
    Kiglean.transform.rotation = pos_kiglean_3.rotation;
    
    Kicoach.transform.position = pos_kicoach_3.position;
    Kicoach.transform.rotation = pos_kicoach_3.rotation;
    
    Kisprint.transform.position = pos_kisprint_3.position;
    Kisprint.transform.rotation = pos_kisprint_3.rotation;
    
    // Kicoach goes through the MinigameActor property and Kisprint through the SpiritFragment
    // field, and both are set to the stunned animation for this stage.
    Kicoach.kibblinAnimationController.Stunned();
    Kisprint._kibblinAnimationController.Stunned();
    
    // Kicable opens entry 233, the same entry number Kiglean uses, but in Kicable's own
    // conversation.
    Kicable.StartConversationAtEntry(233);
    PlayerGlobalData.Instance.PLAYER.ClearSelector();
    PlayerGlobalData.Instance.UIMANAGER.pauseView.forceDisableUnstuckFeature = true;
  }
  
  /// <summary>
  /// Closes the first minigame: the flag moves to 4 and the bags are shown, matching case 4 in
  /// KibblinSpawningLogic, so a reload shows the same objects.
  /// </summary>
  public void KigleanMinigameDone() {
    DialogueLua.SetVariable(WestStoryFlag, 4);

    kidive_bags.SetActive(true);
    antenna_model.SetActive(false);
    AntennaMaterials_root.SetActive(false);
    Barrieres_Kiglean.SetActive(false);

    // Characters and the player are reset before the next conversation starts, so Kiboss talks
    // from its start position.
    MoveKibblinToInitialPos();
    _player.transform.position = pos_player_0.position;
    _player.modelRoot.rotation = pos_player_0.rotation;
    
    DialogueManager.StopConversation();
    Kiboss.StartConversationAtEntry(268);

    // The flag is set before SaveData at the start of this method, so clearing the minigame and
    // saving here records stage 4.
    PlayerGlobalData.Instance.currentMinigame = null;
    PlayerGlobalData.Instance.SaveData();
    PlayerGlobalData.Instance.UIMANAGER.pauseView.forceDisableUnstuckFeature = false;
  }
  
  /// <summary>
  /// Moves the flag to 5 and shows the antenna, matching case 5 in KibblinSpawningLogic; the quest
  /// notification is triggered after the new stage is set.
  /// </summary>
  public void KidiveMinigameDone() {
    DialogueLua.SetVariable(WestStoryFlag, 5);
    
    kidive_bags.SetActive(false);
    antenna_model.SetActive(true);
    PlayerGlobalData.Instance.UIMANAGER.gameView.TriggerQuestNotification();
    
    AntennaConstruct_root.SetActive(false);
    Barrieres_Kidive.SetActive(false);
    
    MoveKibblinToInitialPos();
    _player.transform.position = pos_player_0.position;
    _player.modelRoot.rotation = pos_player_0.rotation;
    
    DialogueManager.StopConversation();
    Kiboss.StartConversationAtEntry(274);
    
    PlayerGlobalData.Instance.currentMinigame = null;
    PlayerGlobalData.Instance.SaveData();
    PlayerGlobalData.Instance.UIMANAGER.pauseView.forceDisableUnstuckFeature = false;
  }

  /// <summary>
  /// Closes the stage opened by StartKisprintMinigame, hiding its power root and barriers, and
  /// moves the flag to 6.
  /// </summary>
  public void KirunMinigameDone() {
    DialogueLua.SetVariable(WestStoryFlag, 6);
    
    kidive_bags.SetActive(false);
    antenna_model.SetActive(true);
    PlayerGlobalData.Instance.UIMANAGER.gameView.TriggerQuestNotification();
    
    AntennaPower_root.SetActive(false);
    Barrieres_Kisprint.SetActive(false);
    
    MoveKibblinToInitialPos();
    _player.transform.position = pos_player_0.position;
    _player.modelRoot.rotation = pos_player_0.rotation;
    
    DialogueManager.StopConversation();
    Kiboss.StartConversationAtEntry(280);
    
    // Unlike the other Done methods, this one also ends the player's minigame override, sets the
    // movement speed back to initSpeed and resumes the zone music.
    _player.FINISHMINIGAMEOVERRIDE();
    _player.movementSpeed = _player.initSpeed;
    PlayerGlobalData.Instance.MUSIC.ResumeZoneMusic();
    PlayerGlobalData.Instance.currentMinigame = null;
    PlayerGlobalData.Instance.SaveData();
    PlayerGlobalData.Instance.UIMANAGER.pauseView.forceDisableUnstuckFeature = false;
  }
  
  /// <summary>
  /// Moves the flag to 7 and leaves the calibration root active, which matches case 7 in
  /// KibblinSpawningLogic and the check in MinigameCanceled.
  /// </summary>
  public void KicableMinigameDone() {
    DialogueLua.SetVariable(WestStoryFlag, 7);
    
    kidive_bags.SetActive(false);
    antenna_model.SetActive(true);
    AntennaCalibration_root.SetActive(true);
    PlayerGlobalData.Instance.UIMANAGER.gameView.TriggerQuestNotification();
    
    Barrieres_Kicable.SetActive(false);
    
    MoveKibblinToInitialPos();
    _player.transform.position = pos_player_0.position;
    _player.modelRoot.rotation = pos_player_0.rotation;
    
    DialogueManager.StopConversation();
    Kiboss.StartConversationAtEntry(286);
    
    PlayerGlobalData.Instance.currentMinigame = null;
    PlayerGlobalData.Instance.SaveData();
    PlayerGlobalData.Instance.UIMANAGER.pauseView.forceDisableUnstuckFeature = false;
  }
  
  /// <summary>
  /// Shows the calibration root, then replaces any running conversation with the villager
  /// conversation at entry 94.
  /// </summary>
  public void StartFinalAntennaCutscene() {
    AntennaCalibration_root.SetActive(true);
    DialogueManager.StopConversation();
    DialogueManager.StartConversation(starsVillager, starsVillageActor, starsVillageActor, 94);
  }
  
  /// <summary>
  /// Sets playOnAwake to true after the cutscene starts; a load at stage 9 turns it back off.
  /// </summary>
  public void StartPowerLostCutscene()
  {
    initCutscene(cutscene_WestStarFall_ConnectionLostStars);
    HappinessRootDirector.playOnAwake = true;
  }
  
  /// <summary>
  /// Only clears the current timeline and hides the cutscene object. Game state, HUD and controls
  /// are left to whatever runs next, unlike OnCutsceneEnd.
  /// </summary>
  public void PowerLostCutsceneDone()
  {
    PlayerGlobalData.Instance.currentTimelineCutscene = null;
    cutscene_WestStarFall_ConnectionLostStars.SetActive(false);
  }
  
  /// <summary>
  /// Starts Kiboss's entry 320 and then records stage 8, so a reload keeps the calibration passage
  /// open as in case 8.
  /// </summary>
  public void FinalAntennaCutsceneSceneDone()
  {
    DialogueManager.StopConversation();
    Kiboss.StartConversationAtEntry(320);
    DialogueLua.SetVariable(WestStoryFlag, 8);
    PlayerGlobalData.Instance.SaveData();
  }

  public void StartKibblinExitCutscene()
  {
    initCutscene(cutscene_KibblinExit);
  }
  
  /// <summary>
  /// Finds a MouseHatLight by scene search on each call and starts its tutorial light with the
  /// value 2.
  /// </summary>
  public void HatLightON()
  {
    FindObjectOfType<MouseHatLight>().StartLightTuto(2f);
  }

  /// <summary>
  /// Ends the exit cutscene with controls returned, records the final stage 9, hides every entry in
  /// kibblins, hides the bags and antenna, and then saves.
  /// </summary>
  public void WestOver()
  {
    OnCutsceneEnd(cutscene_KibblinExit);
    DialogueLua.SetVariable(WestStoryFlag, 9);
    PlayerGlobalData.Instance.MUSIC.RefreshWestMusic(9);
    HideAllKibblins();
    kidive_bags.SetActive(false);
    antenna_model.SetActive(false);
    PlayerGlobalData.Instance.SaveData();
    PlayerGlobalData.Instance.UIMANAGER.pauseView.forceDisableUnstuckFeature = false;
  }

  public void HideAllKibblins()
  {
    for (int i = 0; i < kibblins.Length; i++)
    {
      kibblins[i].DisableKibblin();
    }
  }

  /// <summary>
  /// The target must have a PlayableDirector component; GetComponent returns null otherwise, and
  /// currentTimelineCutscene would then hold null. Controls are blocked and the HUD is hidden
  /// before or alongside showing the target.
  /// </summary>
  public void initCutscene(GameObject tar)
  {
    PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.cutscene;
    PlayerGlobalData.Instance.PLAYER.BLOCKCONTROLS("cutscene");
    tar.SetActive(true);
    PlayerGlobalData.Instance.currentTimelineCutscene = tar.GetComponent<PlayableDirector>();
    PlayerGlobalData.Instance.UIMANAGER.gameView.Hide();
    PlayerGlobalData.Instance.UIMANAGER.gameView.EnergyContainerSetVisibility(false);
    PlayerGlobalData.Instance.UIMANAGER.gameView.ShowBlackBars();
  }

  /// <summary>
  /// Reverses the game state, HUD and timeline parts of initCutscene and returns player controls.
  /// </summary>
  public void OnCutsceneEnd(GameObject tar)
  {
    PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.Game;
    PlayerGlobalData.Instance.UIMANAGER.gameView.Show();
    PlayerGlobalData.Instance.currentTimelineCutscene = null;
    tar.SetActive(false);
    PlayerGlobalData.Instance.PLAYER.RETURNCONTROLS();
  }

  /// <summary>
  /// Same as OnCutsceneEnd except that controls stay blocked, so something else must call
  /// RETURNCONTROLS later.
  /// </summary>
  public void OnCutsceneEndNoControls(GameObject tar)
  {
    PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.Game;
    PlayerGlobalData.Instance.UIMANAGER.gameView.Show();
    PlayerGlobalData.Instance.currentTimelineCutscene = null;
    tar.SetActive(false);
  }
  
  /// <summary>
  /// Puts all eleven characters back at their startPosition and startRotation, then resets
  /// animations; Kicable plays Idea rather than Idle, and Kiboss's animation is left unchanged.
  /// </summary>
  public void MoveKibblinToInitialPos() {
    Kiplanque.transform.position = Kiplanque.startPosition;
    Kiplanque.transform.rotation = Kiplanque.startRotation;
    
    Kitrouve.transform.position = Kitrouve.startPosition;
    Kitrouve.transform.rotation = Kitrouve.startRotation;
    
    Kicache.transform.position = Kicache.startPosition;
    Kicache.transform.rotation = Kicache.startRotation;
    
    Kidive.transform.position = Kidive.startPosition;
    Kidive.transform.rotation = Kidive.startRotation;
    
    Kisprint.transform.position = Kisprint.startPosition;
    Kisprint.transform.rotation = Kisprint.startRotation;
    
    Kicoach.transform.position = Kicoach.startPosition;
    Kicoach.transform.rotation = Kicoach.startRotation;
    
    Kiread.transform.position = Kiread.startPosition;
    Kiread.transform.rotation = Kiread.startRotation;
    
    Kicable.transform.position = Kicable.startPosition;
    Kicable.transform.rotation = Kicable.startRotation;
    
    Kiglean.transform.position = Kiglean.startPosition;
    Kiglean.transform.rotation = Kiglean.startRotation;
    
    Kiboss.transform.position = Kiboss.startPosition;
    Kiboss.transform.rotation = Kiboss.startRotation;
    
    Kifix.transform.position = Kifix.startPosition;
    Kifix.transform.rotation = Kifix.startRotation;

    Kiplanque._kibblinAnimationController.Idle();
    Kitrouve.kibblinAnimationController.Idle();
    Kicache.kibblinAnimationController.Idle();
    Kidive._kibblinAnimationController.Idle();
    Kisprint._kibblinAnimationController.Idle();
    Kicoach.kibblinAnimationController.Idle();
    Kiread._kibblinAnimationController.Idle();
    Kicable._kibblinAnimationController.Idea();
    Kiglean._kibblinAnimationController.Idle();
    Kifix.kibblinAnimationController.Idle();
  }

  /// <summary>
  /// Undoes whichever minigame was open by hiding all four barrier sets and the minigame roots,
  /// then resets characters and the player. The flag is not changed and nothing is saved, so the
  /// same stage can be tried again.
  /// </summary>
  public void MinigameCanceled() {
    Barrieres_Kicable.SetActive(false);
    Barrieres_Kidive.SetActive(false);
    Barrieres_Kiglean.SetActive(false);
    Barrieres_Kisprint.SetActive(false);
    
    // Stages 7 and 8 show the calibration root in KibblinSpawningLogic, so it is hidden only when
    // the flag is below 7.
    if (DialogueLua.GetVariable(WestStoryFlag).AsInt < 7 ) {
      AntennaCalibration_root.gameObject.SetActive(false);
    }
    
    AntennaConstruct_root.gameObject.SetActive(false);
    AntennaPower_root.gameObject.SetActive(false);
    AntennaMaterials_root.gameObject.SetActive(false);
    
    MoveKibblinToInitialPos();
    _player.transform.position = pos_player_0.position;
    _player.modelRoot.rotation = pos_player_0.rotation;
    
    PlayerGlobalData.Instance.currentMinigame = null;
  }

  /// <summary>
  /// Works on a quest named by a fixed string rather than the Stars field: the quest is set to
  /// success, entries 1 to 8 are marked failed and entry 9 succeeded, and then the objective marker
  /// is forced onto that quest.
  /// </summary>
  public void ForceTrackWestQuestComplete() {
    QuestLog.SetQuestState("001.The Spirit",QuestState.Success);
    QuestLog.SetQuestEntryState("001.The Spirit", 1, QuestState.Failure); 
    QuestLog.SetQuestEntryState("001.The Spirit", 2, QuestState.Failure); 
    QuestLog.SetQuestEntryState("001.The Spirit", 3, QuestState.Failure); 
    QuestLog.SetQuestEntryState("001.The Spirit", 4, QuestState.Failure); 
    QuestLog.SetQuestEntryState("001.The Spirit", 5, QuestState.Failure); 
    QuestLog.SetQuestEntryState("001.The Spirit", 6, QuestState.Failure); 
    QuestLog.SetQuestEntryState("001.The Spirit", 7, QuestState.Failure); 
    QuestLog.SetQuestEntryState("001.The Spirit", 8, QuestState.Failure); 
    QuestLog.SetQuestEntryState("001.The Spirit", 9, QuestState.Success);
    PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.ForceObjectiveMarker("001.The Spirit");
  }
}
