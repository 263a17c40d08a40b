#if MASTERAUDIO
using UnityEngine;
using PixelCrushers.DialogueSystem;
using DarkTonic.MasterAudio;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandMAUnmutePlaylist : BaseMasterAudioSequencerCommand
    {

        public void Start()
        {
            var playlistName = GetParameter(0);
            if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Sequencer: MAUnmutePlaylist({1})", new System.Object[] { DialogueDebug.Prefix, playlistName }));
            if (string.Equals(playlistName, AllKeyword))
            {
                MasterAudio.UnmuteAllPlaylists();
            }
            else if (string.IsNullOrEmpty(playlistName))
            {
                MasterAudio.UnmutePlaylist();
            }
            else
            {
                MasterAudio.UnmutePlaylist(playlistName);
            }
            Stop();
        }
    }
}
#endif
