// Stand-in for Master Audio (DarkTonic.MasterAudio): plain stand-in, plays nothing; records the sounds asked for,
// the playlists, their current song and volumes so tests can read them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SoundGroupAttribute : PropertyAttribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class PlaylistAttribute : PropertyAttribute { }

    [Serializable]
    public class MusicSetting
    {
        public string songName;
        public bool isLoop;
    }

    public class MasterAudio : MonoBehaviour
    {
        [AttributeUsage(AttributeTargets.Field)]
        public class SoundGroupAttribute : DarkTonic.MasterAudio.SoundGroupAttribute { }

        [Serializable]
        public class Playlist
        {
            public string playlistName;
            public List<MusicSetting> MusicSettings = new List<MusicSetting>();
        }

        // What the game asked for, in order (host-visible; cleared on Engine.Reset).
        public static readonly List<string> PlayedSounds = new List<string>();
        public static readonly List<string> StoppedSounds = new List<string>();
        // Playlists the host registers, as the MasterAudio prefab would hold them.
        public static readonly List<Playlist> MusicPlaylists = new List<Playlist>();
        public static float PlaylistMasterVolume = 1f;

        static MasterAudio() { Engine.OnReset += ResetState; }
        static void ResetState()
        {
            PlayedSounds.Clear(); StoppedSounds.Clear(); MusicPlaylists.Clear();
            PlaylistMasterVolume = 1f;
            PlaylistController.instances.Clear();
        }

        /// <summary>
        /// Any non-empty name goes into PlayedSounds and reports success, since no sound group is
        /// looked up; Master Audio plays a variation of the named group and fails when no such
        /// group exists.
        /// </summary>
        static bool Record(string sType)
        {
            if (string.IsNullOrEmpty(sType)) return false;
            PlayedSounds.Add(sType);
            return true;
        }

        public static bool PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) => Record(sType);
        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) => Record(sType);
        public static bool PlaySound3DAtTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) => Record(sType);
        public static bool PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) => Record(sType);
        public static void StopAllOfSound(string sType) => StoppedSounds.Add(sType);
        /// <summary>
        /// fadeTime is ignored and the sound is listed as stopped at once, where Master Audio fades
        /// the sound out over that time.
        /// </summary>
        public static void FadeOutAllOfSound(string sType, float fadeTime) => StoppedSounds.Add(sType);
        /// <summary>
        /// Empty body, so the event reaches nothing, while Master Audio passes custom events on to
        /// the objects set to respond to them.
        /// </summary>
        public static void FireCustomEvent(string customEventName, Transform originObject, bool logDupe = true) { }

        public static Playlist GrabPlaylist(string playlistName, bool logErrorIfNotFound = true)
        {
            var p = MusicPlaylists.Find(x => x.playlistName == playlistName);
            if (p == null && logErrorIfNotFound) Debug.LogError("Could not find Playlist '" + playlistName + "'.");
            return p;
        }

        static IEnumerable<PlaylistController> Controllers(string name)
        {
            foreach (var c in PlaylistController.Instances)
                if (name == null || c.name == name) yield return c;
        }
        public static void UnmuteAllPlaylists() => UnmutePlaylist();
        public static void UnmutePlaylist(string playlistControllerName = null) { foreach (var c in Controllers(playlistControllerName)) c.isMuted = false; }
        public static void StopAllPlaylists() => StopPlaylist();
        public static void StopPlaylist(string playlistControllerName = null) { foreach (var c in Controllers(playlistControllerName)) c.StopPlaylist(); }
    }

    public class PlaylistController : MonoBehaviour
    {
        public delegate void SongChangedEventHandler(string newSongName, MusicSetting song);
        public delegate void SongEndedEventHandler(string songName);
        public event SongChangedEventHandler SongChanged;
        public event SongEndedEventHandler SongEnded;

        internal static readonly List<PlaylistController> instances = new List<PlaylistController>();
        public static List<PlaylistController> Instances { get { instances.RemoveAll(c => c == null); return instances; } }

        public bool isAutoAdvance = true;
        public bool isMuted;
        public float _playlistVolume = 1f;
        public MasterAudio.Playlist ActivePlaylist { get; private set; }
        public string PlaylistName { get; private set; }
        public MusicSetting CurrentSong { get; private set; }
        public bool IsPaused { get; private set; }
        public float PlaylistVolume { get => _playlistVolume; set => _playlistVolume = value; }

        float fadeFrom, fadeTo, fadeTime, fadeElapsed;
        bool fading;
        Action fadeDone;

        void Awake() { if (!instances.Contains(this)) instances.Add(this); }
        void OnDestroy() => instances.Remove(this);

        public void StartPlaylist(string playlistName) => StartPlaylist(playlistName, null);
        public void StartPlaylist(string playlistName, string startSongName)
        {
            PlaylistName = playlistName;
            ActivePlaylist = MasterAudio.GrabPlaylist(playlistName, false);
            IsPaused = false;
            if (!string.IsNullOrEmpty(startSongName)) TriggerPlaylistClip(startSongName);
            else if (ActivePlaylist != null && ActivePlaylist.MusicSettings.Count > 0) ChangeSong(ActivePlaylist.MusicSettings[0]);
            else CurrentSong = null;
        }

        // Plays the named song; a name the registered playlist does not hold still becomes the current song.
        public bool TriggerPlaylistClip(string clipName)
        {
            if (string.IsNullOrEmpty(clipName)) return false;
            var song = ActivePlaylist?.MusicSettings.Find(s => s.songName == clipName) ?? new MusicSetting { songName = clipName };
            IsPaused = false;
            ChangeSong(song);
            return true;
        }

        void ChangeSong(MusicSetting song)
        {
            CurrentSong = song;
            SongChanged?.Invoke(song.songName, song);
        }

        public void RestartPlaylist() { if (PlaylistName != null) StartPlaylist(PlaylistName); }
        public void PausePlaylist() => IsPaused = true;
        public void UnpausePlaylist() => IsPaused = false;
        public void StopPlaylist(bool onlyFadingClip = false) { CurrentSong = null; IsPaused = false; }

        // Host hook: the current song reaches its end. A looping song starts again; otherwise SongEnded fires and,
        // with auto-advance on, the next song of the playlist starts.
        public void EndCurrentSong()
        {
            var song = CurrentSong;
            if (song == null || song.isLoop) return;
            SongEnded?.Invoke(song.songName);
            if (CurrentSong != song) return;
            int i = ActivePlaylist?.MusicSettings.IndexOf(song) ?? -1;
            if (isAutoAdvance && i >= 0 && i + 1 < ActivePlaylist.MusicSettings.Count) ChangeSong(ActivePlaylist.MusicSettings[i + 1]);
            else CurrentSong = null;
        }

        // Fades linearly on unscaled time; a new fade replaces the one running (its callback is dropped).
        public void FadeToVolume(float targetVolume, float fadeTime, Action callback = null)
        {
            fadeDone = callback;
            if (fadeTime <= 0f) { fading = false; _playlistVolume = targetVolume; Done(); return; }
            fadeFrom = _playlistVolume; fadeTo = targetVolume; this.fadeTime = fadeTime; fadeElapsed = 0f; fading = true;
        }

        void Update()
        {
            if (!fading) return;
            fadeElapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(fadeElapsed / fadeTime);
            _playlistVolume = Mathf.Lerp(fadeFrom, fadeTo, t);
            if (t >= 1f) { fading = false; Done(); }
        }

        void Done() { var cb = fadeDone; fadeDone = null; cb?.Invoke(); }
    }
}
