/*
 * Gathers small public cutscene actions, each passing on to the player, music, vibration, UI or
 * game state held by the PlayerGlobalData singleton. Some come in pairs that share state:
 * StartCutscene saves the game state that EndCutscene restores, BLOCKCONTROLS and RETURNCONTROLS
 * show and hide black bars only while showBlackBars is set, and MiniCutscene_ON can schedule its
 * own MiniCutscene_OFF.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;

public class CutsceneUtils : MonoBehaviour
{
    /// <summary>
    /// Read from the singleton on every access rather than cached, so each player action needs
    /// PlayerGlobalData.Instance to exist at call time.
    /// </summary>
    MousePlayerController _player =>PlayerGlobalData.Instance.PLAYER;

    public Transform target;
    public Transform lila_cutscene;

    public bool HappinessFORCED;
    public int happinessForcedValue = 1;


    [BoxGroup("mini cutscene")]
    public Transform miniCutsceneCam;

    /// <summary>
    /// Zero leaves the mini cutscene camera on until MiniCutscene_OFF is called. Any other value is
    /// the delay in seconds before it switches off by itself.
    /// </summary>
    [BoxGroup("mini cutscene")]
    public float miniCutsceneTime = 0;

    [BoxGroup("music")]
    public float deloadDelay=1f;
    [BoxGroup("music")]
    public AudioClip[] clips;

    public bool hidePlayer = false;
    public bool showBlackBars = false;
    /// <summary>
    /// Starts as Game, so EndCutscene without an earlier StartCutscene puts the game in the Game
    /// state.
    /// </summary>
    PlayerGlobalData.GameState prevState = PlayerGlobalData.GameState.Game;


    /// <summary>
    /// Fetched from the singleton by the first vibration call and reused afterwards.
    /// </summary>
    VibrationManager vibrationManager;

    #region player

    [Button("Shader dither Gobal")]
    public void MouseShaderDither(bool b)
    {
        // Global shader value, so every material that reads PHOTO switches together.
        Shader.SetGlobalFloat("PHOTO", b ? 1 : 0);
    }
    public void MouseSetGuardian(bool b)
    {
        _player.MouseMaterial_SetGuardianMode(b);
    }

    #endregion




    #region  music
    public void Audio_DeloadClipsAfter(float delay)
    {
        // Invoke looks the method up by name, so the string must match Audio_DeloadClips exactly.
        Invoke("Audio_DeloadClips", delay);
    }
    void Audio_DeloadClips()
    {
        // A null entry in clips throws and stops the loop before the remaining clips are unloaded.
        for (int i = 0; i < clips.Length; i++)
        {
            clips[i].UnloadAudioData();
        }
    }
    #endregion



    #region player animation
    public void PlayerAnimStand()
    {
        _player.animControllerTEMP.AnimStandUp();
    }
    public void PlayerAnimLookUp()
    {
    }
    public void MovePlayer()
    {
        _player.transform.position = target.position;
        // The look point is one unit along the target's forward, so the player ends up facing the
        // way the target faces.
        _player.LookAt(target.position + target.transform.forward);
    }
    public void MiniCutscene_ON()
    {
        _player.BLOCKCONTROLS("mini Cutscene");
        miniCutsceneCam.gameObject.SetActive(true);
        if (miniCutsceneTime != 0)
        {
            // The call is scheduled by name, like the audio unload.
            Invoke("MiniCutscene_OFF", miniCutsceneTime);
        }
    }
    public void MiniCutscene_OFF()
    {
        _player.RETURNCONTROLS();
        miniCutsceneCam.gameObject.SetActive(false);
    }
    public void DialogyeSendContinueMessage()
    {
        Sequencer.Message("Continue");
    }
    public void HidePlayer()
    {
        _player.HidePlayerCutscene();
    }
    public void BLOCKCONTROLS(string s = "cutscene")
    {
        if (showBlackBars)
        {
            PlayerGlobalData.Instance.UIMANAGER.gameView.ShowBlackBars();
        }
        // Electric mode is exited and the electric shader is forced off before blocking, whatever
        // state the player was in.
        if (_player.ElectrickMode)
        {
            _player.ExitEletricMode();
        }
        _player.SetPlayerShaderEletrik(false, "cutscene Block controls");
        _player.BLOCKCONTROLS(s);
    }

    public void RETURNCONTROLS()
    {
        if (showBlackBars)
        {
            PlayerGlobalData.Instance.UIMANAGER.gameView.HideBlacksBars();
        }
        _player.RETURNCONTROLS();
        // Beyond returning controls, this re-enables the capsule collider and clears the PHOTO
        // dither, undoing those effects whatever set them.
        _player.capsuleCollider.enabled = true;
        MouseShaderDither(false);
    }

    public void ShowCutsceneModel()
    {
        if (lila_cutscene != null)
            lila_cutscene.gameObject.SetActive(true);
        if (hidePlayer)
            HidePlayer();
    }

    public void UnHidePlayer()
    {
        _player.UnHidePlayerCutscene();
        // Unlike RETURNCONTROLS, this leaves the collider and dither alone. UnHidePlayerNoControls
        // below also keeps controls blocked and the black bars up.
        _player.RETURNCONTROLS();
        if (lila_cutscene != null)
            lila_cutscene.gameObject.SetActive(false);
        if (showBlackBars)
        {
            PlayerGlobalData.Instance.UIMANAGER.gameView.HideBlacksBars();
        }
    }
       public void UnHidePlayerNoControls()
    {
        _player.UnHidePlayerCutscene();
        if (lila_cutscene != null)
            lila_cutscene.gameObject.SetActive(false);
    }
    #endregion
    #region mouse Controller
    public void GiveHappiness()
    {
        if (HappinessFORCED)
        {
            // Stores one less than the forced value before CollectHappiness runs. With
            // happinessForcedValue 3, HAPPINESS is set to 2 first.
            PlayerGlobalData.Instance.HAPPINESS = happinessForcedValue - 1;
        }
        PlayerGlobalData.Instance.CollectHappiness();
    }
    #endregion

    public void PauseZoneMusic()
    {
        // A minigame that overrides the zone music transition pauses cutscene music instead. A
        // minigame without that override pauses nothing. Zone music pauses only when there is no
        // minigame. ResumeZoneMusic mirrors this.
        if (PlayerGlobalData.Instance.currentMinigame != null)
        {
            if (PlayerGlobalData.Instance.currentMinigame.OverrideZoneMusicTransition)
            {
                PlayerGlobalData.Instance.MUSIC.PauseCutsceneMusic();
            }
        }
        else
            PlayerGlobalData.Instance.MUSIC.PauseZoneMusic();
    }
    public void ResumeZoneMusic()
    {
        if (PlayerGlobalData.Instance.currentMinigame != null)
        {
            if (PlayerGlobalData.Instance.currentMinigame.OverrideZoneMusicTransition)
            {
                PlayerGlobalData.Instance.MUSIC.ResumeCutsceneMusic();
            }
        }
        else
            PlayerGlobalData.Instance.MUSIC.ResumeZoneMusic();
    }

    public void PauseCutsceneMusic()
    {
        PlayerGlobalData.Instance.MUSIC.PauseCutsceneMusic();

    }
    public void ResumeCutsceneMusic()
    {
        PlayerGlobalData.Instance.MUSIC.ResumeCutsceneMusic();
    }

    public void SmallVibrationCutscene(float duration)
    {
        if (vibrationManager == null)
        {
            vibrationManager = PlayerGlobalData.Instance.VIBRATION;
        }
        // Only the preset's intensity is used. The duration comes from the caller, and the medium
        // and strong versions follow the same pattern.
        vibrationManager.DoCustomVibration(vibrationManager.smallVibration.intensity, duration, true);
    }

    public void MediumVibrationCutscene(float duration)
    {
        if (vibrationManager == null)
        {
            vibrationManager = PlayerGlobalData.Instance.VIBRATION;
        }
        vibrationManager.DoCustomVibration(vibrationManager.mediumVibration.intensity, duration, true);
    }

    public void StrongVibrationCutscene(float duration)
    {
        if (vibrationManager == null)
        {
            vibrationManager = PlayerGlobalData.Instance.VIBRATION;
        }
        vibrationManager.DoCustomVibration(vibrationManager.strongVibration.intensity, duration, true);
    }

    public void StartCutscene()
    {
        // Calls must pair: a second StartCutscene before EndCutscene overwrites prevState with
        // cutscene, and EndCutscene then leaves the game in cutscene.
        prevState = PlayerGlobalData.Instance.GAMESTATE;
        PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.cutscene;
    }
    public void EndCutscene()
    {
        PlayerGlobalData.Instance.GAMESTATE = prevState;

    }
}
