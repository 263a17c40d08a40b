#if MASTERAUDIO
using UnityEngine;
using PixelCrushers.DialogueSystem;
using DarkTonic.MasterAudio;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandMAStopPlaylist : BaseMasterAudioSequencerCommand
    {

        public void Start()
        {
            var playlistName = GetParameter(0);
            if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Sequencer: MAStopPlaylist({1})", new System.Object[] { DialogueDebug.Prefix, playlistName }));
            if (string.Equals(playlistName, AllKeyword))
            {
                MasterAudio.StopAllPlaylists();
            }
            else if (string.IsNullOrEmpty(playlistName))
            {
                MasterAudio.StopPlaylist();
            }
            else
            {
                MasterAudio.StopPlaylist(playlistName);
            }
            Stop();
        }
    }
}
#endif
