/*
 * Drives two MasterAudio playlist controllers: one for zone music and one for cutscene and
 * minigame music. Entering a zone, reported by an event on the global player data, loads that
 * zone's intro and loop playlists and plays the intro with auto-advance on. When the intro song
 * ends, a one-shot handler marks the intro as done and starts the loop playlist on a clip chosen
 * by zone and story progress. After that, Update samples the player's height and switches between
 * the ground and roof clips across the zone's threshold. Cutscene methods fade the zone music out
 * to a pause and fade it back in when they stop.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using UnityEngine.SceneManagement;

public class MusicManager : MonoBehaviour
{
    public enum musicState
    {
        ground,
        roof
    }
    /// <summary>
    /// Records the last layer that was requested. Update only calls OnMusicStateChanged when the
    /// player's height disagrees with this value.
    /// </summary>
    public musicState CurrentMusicState;
    
    [SerializeField] private PlayerGlobalData _playerGlobalData;
    [SerializeField] private MousePlayerController _player;
    /// <summary>
    /// Zone and cutscene music use separate controllers, so a cutscene clip can play while the zone
    /// playlist is paused at zero volume.
    /// </summary>
    [SerializeField] private PlaylistController _ZoneMusicPlaylistController;
    [SerializeField] private PlaylistController _CutscenePlaylistController;

    /// <summary>
    /// Clip names triggered on the cutscene controller by the Kibblin and Lumion methods.
    /// </summary>
    [FoldoutGroup("MISC")]
    public string kibblinBoxMusic;
    [FoldoutGroup("MISC")]
    public string lumionMusic;
    [FoldoutGroup("MISC")]
    public string KibblinDynamic;
    [FoldoutGroup("MISC")]
    public string KibblinPuzzle;
    [FoldoutGroup("MISC")]
    public string KibblinKidive;

    /// <summary>
    /// Each zone has intro and loop playlist names, plus clip names inside the loop playlist that
    /// TriggerPlaylistClip switches between.
    /// </summary>
    [FoldoutGroup("EAST")]
    [Playlist]
    public string playlist_EAST_INTRO;
    [FoldoutGroup("EAST")]
    [Playlist]
    public string playlist_EAST_LOOP;
    [FoldoutGroup("EAST")]
    public string clip_EAST_ground;
    [FoldoutGroup("EAST")]
    public string clip_EAST_roof;
    /// <summary>
    /// Used in place of the ground clip once the story flag reaches EG_Kidive_Intro_4.
    /// </summary>
    [FoldoutGroup("EAST")]
    public string clip_EAST_complete;
    
    [FoldoutGroup("NORTH")]
    [Playlist]
    public string playlist_NORTH_INTRO;
    [FoldoutGroup("NORTH")]
    [Playlist]
    public string playlist_NORTH_LOOP;
    [FoldoutGroup("NORTH")]
    public string clip_NORTH_ground;
    [FoldoutGroup("NORTH")]
    public string clip_NORTH_roof;
    
    [FoldoutGroup("SOUTH")]
    [Playlist]
    public string playlist_SOUTH_INTRO;
    [FoldoutGroup("SOUTH")]
    [Playlist]
    public string playlist_SOUTH_LOOP;
    [FoldoutGroup("SOUTH")]
    public string clip_SOUTH_ground;
    [FoldoutGroup("SOUTH")]
    public string clip_SOUTH_roof;
    
    [FoldoutGroup("WEST")]
    [Playlist]
    public string playlist_WEST_INTRO;
    [FoldoutGroup("WEST")]
    [Playlist]
    public string playlist_WEST_LOOP;
    /// <summary>
    /// The West clips are chosen by story flag in GetWestTrack rather than by height.
    /// </summary>
    [FoldoutGroup("WEST")]
    public string clip_WEST_1;
    [FoldoutGroup("WEST")]
    public string clip_WEST_2;
    [FoldoutGroup("WEST")]
    public string clip_WEST_4;
    [FoldoutGroup("WEST")]
    public string clip_WEST_0;

    private MasterAudio.Playlist introPlaylist;
    private MasterAudio.Playlist loopPlaylist;
    /// <summary>
    /// Replaced on zone entry by the zone's musicYTreshold. A player y above it selects the roof
    /// layer.
    /// </summary>
    private float YTreshold = 1.5f;
    private TownZone currentZone = TownZone.East;
    private bool doHeightVariation = true;

    /// <summary>
    /// Until this is set, height changes only update CurrentMusicState and no clip is triggered, so
    /// the intro plays to its end.
    /// </summary>
    private bool isIntroDone;
    /// <summary>
    /// When set, Update requests the roof layer at any height. Entering a zone with OnZoneEnter
    /// clears it.
    /// </summary>
    public bool forceRoofMusic;
    [ReadOnly]
    public float currentPlayerY;
    
    public void Awake()
    {
        _playerGlobalData.OnZoneEntered += OnZoneEnter;
        _playerGlobalData.OnZoneExit += OnZoneExit;
    }

    /// <summary>
    /// These lookups return an empty string for any zone other than the four listed.
    /// </summary>
    public string Zone_IntroPlaylist(TownZone zone)
    {
        switch (zone)
        {
            case TownZone.North:
                return playlist_NORTH_INTRO;
            case TownZone.East:
                return playlist_EAST_INTRO;
            case TownZone.West:
                return playlist_WEST_INTRO;
            case TownZone.South:
                return playlist_SOUTH_INTRO;
        }

        return string.Empty;
    }
    public string Zone_Looplaylist(TownZone zone)
    {
        switch (zone)
        {
            case TownZone.North:
                return playlist_NORTH_LOOP;
            case TownZone.East:
                return playlist_EAST_LOOP;
            case TownZone.West:
                return playlist_WEST_LOOP;
            case TownZone.South:
                return playlist_SOUTH_LOOP;
        }

        return string.Empty;
    }

    /// <summary>
    /// West maps both ground and roof to clip_WEST_0, so a height change in West triggers the same
    /// clip again.
    /// </summary>
    public string Zone_GroundSong(TownZone zone)
    {
        switch (zone)
        {
            case TownZone.North:
                return clip_NORTH_ground;
            case TownZone.East:
                return clip_EAST_ground;
            case TownZone.West:
                return clip_WEST_0;
            case TownZone.South:
                return clip_SOUTH_ground;
        }

        return string.Empty;
    }
    public string Zone_RoofSong(TownZone zone)
    {
        switch (zone)
        {
            case TownZone.North:
                return clip_NORTH_roof;
            case TownZone.East:
                return clip_EAST_roof;
            case TownZone.West:
                return clip_WEST_0;
            case TownZone.South:
                return clip_SOUTH_roof;
        }

        return string.Empty;
    }

    public void OnZoneEnter(NeighborhoodManager n)
    {
        // Zones with AutoStartMusic off, and the SR_Opening story flag, leave whatever is playing
        // untouched.
        if (n.AutoStartMusic == false || _playerGlobalData.GetStoryFlag() == (int) PlayerGlobalData.StoryFlag.SR_Opening)
        {
            return;
        }
        
        forceRoofMusic = false;
        
        isIntroDone = false;
        doHeightVariation = n.doMusicHeightVariation;
        
        this.currentZone = n.zone;
        this.YTreshold = n.musicYTreshold;
        
        this.CurrentMusicState = musicState.ground;

        // These playlists are read by PlayIntro and by the song-ended handler, so they must be set
        // before PlayIntro runs.
        introPlaylist = MasterAudio.GrabPlaylist(Zone_IntroPlaylist(n.zone));
        loopPlaylist = MasterAudio.GrabPlaylist(Zone_Looplaylist(n.zone));
        
        PlayIntro();
    }
    /// <summary>
    /// Goes straight to the loop playlist with the intro marked done, so height switching can work
    /// at once.
    /// </summary>
    public void OnZoneEnterSkipIntro(NeighborhoodManager n)
    {
        if (n.AutoStartMusic == false)
        {
            return;
        }
        
        
        isIntroDone = true;

        doHeightVariation = n.doMusicHeightVariation;
        
        this.currentZone = n.zone;
        this.YTreshold = n.musicYTreshold;
        
        this.CurrentMusicState = this.CurrentMusicState = musicState.ground;

        introPlaylist = MasterAudio.GrabPlaylist(Zone_IntroPlaylist(n.zone));
        loopPlaylist = MasterAudio.GrabPlaylist(Zone_Looplaylist(n.zone));

        // Auto-advance is turned off so the controller keeps the loop song instead of moving on.
        _ZoneMusicPlaylistController.isAutoAdvance = false;
        
        if(loopPlaylist != null)
            _ZoneMusicPlaylistController.StartPlaylist(loopPlaylist.playlistName);
        
        _ZoneMusicPlaylistController.FadeToVolume(1f, 2);
    }

    /// <summary>
    /// Runs when the intro playlist changes song. Turning auto-advance off stops the controller
    /// from moving on again. It is ignored during loading.
    /// </summary>
    private void _GlobalPlaylistController_IntroDone(string newSongName, MusicSetting song)
    {
        if (_playerGlobalData.isInLoading)
        {
            return;
        }

        
        
        _ZoneMusicPlaylistController.isAutoAdvance = false;
    }

    private void _GlobalPlaylistController_SongEnded(string songName)
    {
        if (_playerGlobalData.isInLoading)
        {
            return;
        }

        // The intro counts as done from the first song end after PlayIntro. Both handlers are then
        // removed, so this transition runs once for each PlayIntro.
        isIntroDone = true;

        _ZoneMusicPlaylistController.SongChanged -= _GlobalPlaylistController_IntroDone;
        _ZoneMusicPlaylistController.SongEnded -= _GlobalPlaylistController_SongEnded;

        if (currentZone == TownZone.West)
        {
            // The West loop starts on the clip for the current West story flag.
            _ZoneMusicPlaylistController.StartPlaylist(loopPlaylist.playlistName, GetWestTrack());
        }
        else if (currentZone == TownZone.East && PlayerGlobalData.Instance.CurrentStoryFlag >= (int) PlayerGlobalData.StoryFlag.EG_Kidive_Intro_4)
        {
            Debug.Log("Play east complete!");
            _ZoneMusicPlaylistController.StartPlaylist(loopPlaylist.playlistName, clip_EAST_complete);
            // Turning height variation off makes Update return early, so the completed East clip
            // is not replaced by ground or roof clips.
            doHeightVariation = false;
        }
        else
        {
            _ZoneMusicPlaylistController.StartPlaylist(loopPlaylist.playlistName, null);
        }

        if (_ZoneMusicPlaylistController.CurrentSong != null)
        {
            // Marked to loop so the chosen clip repeats instead of ending.
            _ZoneMusicPlaylistController.CurrentSong.isLoop = true;
        }
    }

    public void OnZoneExit()
    {
        PauseZoneMusic();
    }
    
    [Button("FORCE")]
    public void PlayIntro()
    {
        _ZoneMusicPlaylistController.isAutoAdvance = true;

        if (introPlaylist != null)
        {
            _ZoneMusicPlaylistController.StartPlaylist(introPlaylist.playlistName);
        }
            
        _ZoneMusicPlaylistController.FadeToVolume(1f, 2);
        
        // The handlers are added after the playlist starts, and the song-ended handler removes
        // both of them.
        _ZoneMusicPlaylistController.SongChanged += _GlobalPlaylistController_IntroDone;
        _ZoneMusicPlaylistController.SongEnded += _GlobalPlaylistController_SongEnded;
    }

    [Button("ground")]
    public void SwitchToGround()
    {
        // The state is stored before the intro check, so a crossing during the intro is remembered
        // but not played.
        CurrentMusicState = musicState.ground;
        if (!isIntroDone)
        {
            return;
        }
        
        _ZoneMusicPlaylistController.TriggerPlaylistClip(Zone_GroundSong(currentZone));
        _ZoneMusicPlaylistController.isAutoAdvance = false;
        // Auto-advance off and looping on keep the ground clip repeating until the next switch.
        _ZoneMusicPlaylistController.CurrentSong.isLoop = true;
    }
    
    [Button("roof")]
    public void SwitchToRoof()
    {
        CurrentMusicState = musicState.roof;
        if (!isIntroDone)
        {
            return;
        }
        
        _ZoneMusicPlaylistController.TriggerPlaylistClip(Zone_RoofSong(currentZone));
        _ZoneMusicPlaylistController.isAutoAdvance = false;
        _ZoneMusicPlaylistController.CurrentSong.isLoop = true;
    }
    
    [Button("startKB")]
    public void StartKibblinBoxMusic()
    {
        PauseZoneMusic();
        // The cutscene volume is set to zero before the fade, so the clip fades in from silence
        // while the zone music fades out.
        _CutscenePlaylistController._playlistVolume = 0f;
        _CutscenePlaylistController.FadeToVolume(1f, 2);
        _CutscenePlaylistController.TriggerPlaylistClip(kibblinBoxMusic);
    }

    [Button("startMinigame")]
    public void StartKibblinGameMusic(bool dynamic,bool kidive)
    {
        if (_playerGlobalData.goingBackToTitle)
        {
            return;
        }
        PauseZoneMusic();
        _CutscenePlaylistController._playlistVolume = 0f;
        _CutscenePlaylistController.FadeToVolume(1f, 2);
        
        if(kidive)
            _CutscenePlaylistController.TriggerPlaylistClip(KibblinKidive);
        else
            _CutscenePlaylistController.TriggerPlaylistClip(dynamic ? KibblinDynamic : KibblinPuzzle);
    }
    
    public void RestartKibblinGameMusic(bool dynamic,bool kidive)
    {
        if (_playerGlobalData.goingBackToTitle)
        {
            return;
        }
        PauseZoneMusic();
        _CutscenePlaylistController._playlistVolume = 0f;
        _CutscenePlaylistController.FadeToVolume(1f, 2);
    
        // The playlist is restarted before the clip is triggered.
        _CutscenePlaylistController.RestartPlaylist();
        
        if(kidive)
            _CutscenePlaylistController.TriggerPlaylistClip(KibblinKidive);
        else
            _CutscenePlaylistController.TriggerPlaylistClip(dynamic ? KibblinDynamic : KibblinPuzzle);
    }

    [Button("startLumion")]
    public void StartLumionMusic(bool fromStart)
    {
        PauseZoneMusic();
        _CutscenePlaylistController._playlistVolume = 0f;
        _CutscenePlaylistController.FadeToVolume(1f, 2);
        
        if (fromStart)
        {
            _CutscenePlaylistController.TriggerPlaylistClip(lumionMusic);
        }
        else
        {
            _CutscenePlaylistController.TriggerPlaylistClip(lumionMusic);
        }
    }

    [Button("stopKB")]
    public void StopCutsceneMusic()
    {
        // The cutscene fades over one second and its callback then stops the playlist. The zone
        // music resumes straight away, so the two overlap while they fade.
        _CutscenePlaylistController.FadeToVolume(0f, 1f,CutsceneMusicFadeOutComplete);
        ResumeZoneMusic();
    }
    
    
    public void StopCutsceneMusicNoResume()
    {
        _CutscenePlaylistController.FadeToVolume(0f, 1f,CutsceneMusicFadeOutComplete);
    }
    
    
    /// <summary>
    /// Same as the one above, but with a half-second fade.
    /// </summary>
    public void ForceStopCutsceneMusicNoResume()
    {
        _CutscenePlaylistController.FadeToVolume(0f, 0.5f,CutsceneMusicFadeOutComplete);
    }
    
    public void PauseCutsceneMusic()
    {
        // Pausing after the fade, rather than stopping, lets ResumeCutsceneMusic continue from the
        // same point.
        _CutscenePlaylistController.FadeToVolume(0f, 0.5f,PauseCutscene);
    }

    private void PauseCutscene()
    {
        _CutscenePlaylistController.PausePlaylist();
    }
    
    public void ResumeCutsceneMusic()
    {
        if (_playerGlobalData.goingBackToTitle)
        {
            return;
        }
        _CutscenePlaylistController.UnpausePlaylist();
        _CutscenePlaylistController.FadeToVolume(1f, 2f);
    }

    public void CutsceneMusicFadeOutComplete()
    {
        _CutscenePlaylistController.StopPlaylist(false);
    }
    
    [Button("pause")]
    public void PauseZoneMusic()
    {
        // The zone playlist is paused only after a 1.5-second fade-out. ResumeZoneMusic unpauses
        // it and fades back up with a time argument of 2.
        _ZoneMusicPlaylistController.FadeToVolume(0f, 1.5f, ZoneMusicFadeOutComplete);
    }

    private void ZoneMusicFadeOutComplete()
    {
        _ZoneMusicPlaylistController.PausePlaylist();
    }
    
    [Button("resume ")]
    public void ResumeZoneMusic()
    {
        if (_playerGlobalData.goingBackToTitle)
        {
            return;
        }
        _ZoneMusicPlaylistController.UnpausePlaylist();
        _ZoneMusicPlaylistController.FadeToVolume(1f, 2f);
    }

    public void RestartZoneMusic()
    {
        if (_playerGlobalData.goingBackToTitle)
        {
            return;
        }
        // Unlike ResumeZoneMusic, this restarts the zone playlist instead of unpausing it.
        _ZoneMusicPlaylistController.RestartPlaylist();
        _ZoneMusicPlaylistController.FadeToVolume(1f, 2f);
    }

    public void Update()
    {

        if (_playerGlobalData.goingBackToTitle)
        {
            
            return;
        }

        if (_playerGlobalData.isInLoading)
        {
            
            return;
        }
        
        if (doHeightVariation == false)
        {
            
            return;
        }
        
        
        // Height is sampled on every 15th frame, about four times a second at 60 frames per
        // second.
        if (Time.frameCount % 15 == 0)
        {
            
            currentPlayerY = _player.transform.position.y;
            
            if (forceRoofMusic)
            {
                if (this.CurrentMusicState == musicState.ground)
                {
                    OnMusicStateChanged(musicState.roof);
                }

                return;
            }
            
            // The comparison is strict. With a threshold of 1.5, y = 2.0 selects roof and y = 1.5
            // stays on ground.
            if (_player.transform.position.y > YTreshold)
            {
                if (CurrentMusicState == musicState.ground)
                {
                    OnMusicStateChanged(musicState.roof);
                }
            }
            else
            {
                if (CurrentMusicState == musicState.roof)
                {
                    OnMusicStateChanged(musicState.ground);
                }
            }
        }
    }
    public void OnMusicStateChanged(musicState newState)
    {
        if (CurrentMusicState == newState)
            return;

        if (_ZoneMusicPlaylistController == null)
        {
            return;
        }
        
        // With no current song the method returns without changing CurrentMusicState, so the next
        // sample tries the switch again.
        if(_ZoneMusicPlaylistController.CurrentSong == null)
        {
            return;
        }

        switch (newState)
        {
            case musicState.ground:
                this.SwitchToGround();
                break;
            case musicState.roof:
                this.SwitchToRoof();
                break;
        }
    }
    
    
    [Button("Force refresh West music")]
    public void RefreshWestMusic()
    {
        // Triggers the clip for the current West flag straight away, without waiting for a zone
        // entry.
        _ZoneMusicPlaylistController.TriggerPlaylistClip(GetWestTrack());
    }

    public void RefreshWestMusic(int flag)
    {
        _ZoneMusicPlaylistController.TriggerPlaylistClip(GetWestTrack(flag));
    }


    public string GetWestTrack()
    {
        // Reads the West progress from the Dialogue System's Lua variable table.
        int currentFlag = DialogueLua.GetVariable("West.StoryFlag").AsInt;

        // Exact matches come first. Flags strictly between WG_Complete_WestJill_fetch and
        // SavedKibblinFromWest then get clip_WEST_4, which relies on the numeric order of
        // StoryFlag. Any other flag gives an empty string.
        if (currentFlag == (int) PlayerGlobalData.StoryFlag.NormalPreKibblin || currentFlag == (int) PlayerGlobalData.StoryFlag.SavedKibblinFromWest)
        {
            return clip_WEST_0;
        }
        else if (currentFlag == (int) PlayerGlobalData.StoryFlag.WG_First_Meet_Kibblin)
        {
            return clip_WEST_1;
        }
        else if (currentFlag == (int) PlayerGlobalData.StoryFlag.WG_Complete_WestJill_fetch)
        {
            return clip_WEST_2;
        }
        else if (currentFlag > (int) PlayerGlobalData.StoryFlag.WG_Complete_WestJill_fetch && currentFlag < (int) PlayerGlobalData.StoryFlag.SavedKibblinFromWest)
        {
            return clip_WEST_4;
        }

        return string.Empty;
    }
    
    public string GetWestTrack(int flag)
    {
        // Applies the same mapping as the overload above, but to a flag the caller passes in.
        int currentFlag = flag;

        if (currentFlag == (int) PlayerGlobalData.StoryFlag.NormalPreKibblin  || currentFlag == (int) PlayerGlobalData.StoryFlag.SavedKibblinFromWest)
        {
            return clip_WEST_0;
        }
        else if (currentFlag == (int) PlayerGlobalData.StoryFlag.WG_First_Meet_Kibblin)
        {
            return clip_WEST_1;
        }
        else if (currentFlag == (int) PlayerGlobalData.StoryFlag.WG_Complete_WestJill_fetch)
        {
            return clip_WEST_2;
        }
        else if (currentFlag > (int) PlayerGlobalData.StoryFlag.WG_Complete_WestJill_fetch && currentFlag < (int) PlayerGlobalData.StoryFlag.SavedKibblinFromWest)
        {
            return clip_WEST_4;
        }

        return string.Empty;
    }
}
