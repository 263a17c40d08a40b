/*
 * Fades an AudioSource in while the player's zone collider is inside the trigger and fades it out
 * when it leaves, using DOTween volume tweens. isPlaying stops repeated enter and stay events from
 * restarting the sound.
 */
using DG.Tweening;
using UnityEngine;

[SelectionBase]
public class SoundZoneTrigger : MonoBehaviour
{
    public AudioSource source;
    public float fadeTime = 3;
    public float volume = 1;
    public bool isPlaying;

    private void OnTriggerEnter(Collider other)
    {
        if(!isPlaying && other.CompareTag("PlayerZoneCollider"))
            FadeInAudio();
    }
    
    private void OnTriggerStay(Collider other)
    {
        if(!isPlaying && other.CompareTag("PlayerZoneCollider"))
            FadeInAudio();
    }
    private void OnTriggerExit(Collider other)
    {
        if(isPlaying && other.CompareTag("PlayerZoneCollider"))
            FadeOutAudio();
    }

    /// <summary>
    /// Killing the tweens keeps a fade or its completion callback from running on a destroyed
    /// source.
    /// </summary>
    private void OnDestroy()
    {
        source.DOKill();
    }

    private void FadeInAudio()
    {
        isPlaying = true;
        source.enabled = true;
        source.Play();
        // This cancels a fade-out still in progress, whose OnComplete would otherwise stop the
        // source just after it restarted.
        source.DOKill();
        source.DOFade(volume, fadeTime);
    }

    private void FadeOutAudio()
    {
        isPlaying = false;
        source.DOKill();
        // The source is stopped and disabled only once the fade reaches zero.
        source.DOFade(0, fadeTime).OnComplete(FadeOutComplete);
    }

    private void FadeOutComplete()
    {
        source.Stop();
        source.enabled = false;
    }

    private void FadeInComplete()
    {
        
    }
}
