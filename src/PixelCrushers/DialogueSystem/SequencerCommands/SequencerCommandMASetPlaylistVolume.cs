#if MASTERAUDIO
using UnityEngine;
using PixelCrushers.DialogueSystem;
using DarkTonic.MasterAudio;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandMASetPlaylistVolume : BaseMasterAudioSequencerCommand
    {

        public void Start()
        {
            var volume = GetParameterAsFloat(0);
            if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Sequencer: MASetPlaylistVolume({1})", new System.Object[] { DialogueDebug.Prefix, volume }));
            MasterAudio.PlaylistMasterVolume = volume;
            Stop();
        }

    }
}
#endif
