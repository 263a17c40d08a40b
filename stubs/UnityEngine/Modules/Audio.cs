// Stand-in for Unity's audio (AudioSource, AudioClip, UnityEngine.Audio's AudioMixer and snapshots): plain stand-in,
// plays nothing and holds what is set (clip, volume, pitch, playing state, mixer parameters, the snapshot last transitioned to).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public bool UnloadAudioData() => true;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        bool paused;
        public void Play() { isPlaying = true; paused = false; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
        public void Stop() { isPlaying = false; paused = false; }
        public void Pause() { paused = isPlaying; isPlaying = false; }
        public void UnPause() { if (paused) isPlaying = true; paused = false; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> exposed = new Dictionary<string, float>();
        public AudioMixerSnapshot currentSnapshot { get; internal set; }
        public bool SetFloat(string name, float value) { exposed[name] = value; return true; }
        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; set; }
        public void TransitionTo(float timeToReach) { if (audioMixer != null) audioMixer.currentSnapshot = this; }
    }
}
