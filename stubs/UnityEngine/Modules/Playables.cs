// Stand-in for UnityEngine.Playables and UnityEngine.Timeline: plain stand-in. A director plays nothing; its time
// runs on the engine clock (scaled) to its duration (the asset's, or one the host sets) and it fires its events.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    /// <summary>
    /// While playing, Update adds scaled frame time, then holds, loops or stops once the duration
    /// is reached.
    /// </summary>
    public enum PlayState { Paused, Playing }
    public enum DirectorWrapMode { Hold, Loop, None }

    public class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0;
    }

    public class PlayableDirector : MonoBehaviour
    {
        readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        double setDuration = -1;
        public PlayableAsset playableAsset { get; set; }
        public bool playOnAwake { get; set; } = true;
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
        public double initialTime { get; set; }
        public double time { get; set; }
        // Unity derives the duration from the asset; the host may set one here.
        public double duration { get => setDuration >= 0 ? setDuration : playableAsset != null ? playableAsset.duration : 0; set => setDuration = value; }
        public PlayState state { get; private set; }
        public event Action<PlayableDirector> played, paused, stopped;

        public void Play()
        {
            if (state == PlayState.Playing) return;
            state = PlayState.Playing;
            played?.Invoke(this);
        }
        public void Pause()
        {
            if (state != PlayState.Playing) return;
            state = PlayState.Paused;
            paused?.Invoke(this);
        }
        public void Resume() { if (state == PlayState.Paused) state = PlayState.Playing; }
        public void Stop()
        {
            bool was = state == PlayState.Playing;
            state = PlayState.Paused;
            time = initialTime;
            if (was) stopped?.Invoke(this);
        }
        /// <summary>
        /// This is empty here, whereas Unity evaluates the graph at the current time.
        /// </summary>
        public void Evaluate() { }
        public void SetGenericBinding(Object key, Object value) => bindings[key] = value;
        public Object GetGenericBinding(Object key) => key != null && bindings.TryGetValue(key, out var v) ? v : null;

        void OnEnable() { if (playOnAwake) Play(); }
        void OnDisable() => Stop();
        void Update()
        {
            if (state != PlayState.Playing) return;
            time += Time.deltaTime;
            double d = duration;
            if (time < d) return;
            if (extrapolationMode == DirectorWrapMode.Hold) time = d;
            else if (extrapolationMode == DirectorWrapMode.Loop) time = d > 0 ? time % d : 0;
            else Stop();
        }
    }
}

namespace UnityEngine.Timeline
{
    public class TrackAsset : Playables.PlayableAsset { }

    public class TimelineAsset : Playables.PlayableAsset
    {
        readonly List<TrackAsset> tracks = new List<TrackAsset>();
        public double fixedDuration { get; set; }
        /// <summary>
        /// Duration is fixedDuration, which is 0 unless set, and the track list is always empty;
        /// Unity times an asset by its clips by default.
        /// </summary>
        public override double duration => fixedDuration;
        public IEnumerable<TrackAsset> GetOutputTracks() => tracks;
    }
}
