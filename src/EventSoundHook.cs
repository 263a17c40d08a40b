/*
 * Plays the chosen Master Audio sound group with the set volume and delay, either in 2D or at this
 * object's transform.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class EventSoundHook : MonoBehaviour
{
    [SoundGroup]
    public string sound;
    public float volume =1;
    public float delay;

    public void _PLAYSOUND()
    {
        MasterAudio.PlaySoundAndForget(sound, volume, null,delay);
    }

    public void _PLAY3DSOUND()
    {
        MasterAudio.PlaySound3DAtTransformAndForget(sound, transform, volume, null, delay);
    }
}
