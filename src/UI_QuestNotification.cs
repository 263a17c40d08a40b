/*
 * Shows a timed notice with a sound and hides it after DisableAfter seconds.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class UI_QuestNotification : MonoBehaviour
{
    public float DisableAfter = 7.5f;

    [SoundGroup]
    public string sound;

    public void Show()
    {
        // Turning the object off and on restarts whatever runs on enable, even if the notice is
        // already showing.
        gameObject.SetActive(false);
        gameObject.SetActive(true);
        MasterAudio.PlaySoundAndForget(sound, 1);
        // Drops any pending Hide, so a repeated Show restarts the full timer.
        CancelInvoke("Hide");
        Invoke("Hide", DisableAfter);
    }

    public void Hide()
    {
        gameObject.SetActive(false); 
    }
}
