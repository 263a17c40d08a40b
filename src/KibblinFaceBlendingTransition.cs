/*
 * Pauses sprite-cell updates on a mouth and an eye FaceControl for a given time, so their current
 * cells hold during a transition. Transition cancels any pending resume before scheduling a new
 * one, so the latest call decides when updates restart.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class KibblinFaceBlendingTransition : MonoBehaviour
{
    public Animator animator;
    public FaceControl mouth, eyes;

    public bool isInTransition;

    private float currentEyeSprite, nextEyeSprite, currentMouthSprite, nextMouthSprite;

    public bool skip;



    public void UpdateSprites(bool b)
    {
        mouth.UpdateSprites(b);
        eyes.UpdateSprites(b);
    }

    public void Transition(float t)
    {
        // Cancelling first means the last call wins. Calls at 0 s and 0.5 s, each with t = 1,
        // resume at 1.5 s. Invoke uses the method name as a string, so it must match
        // ResumeUpdateSprite.
        CancelInvoke("ResumeUpdateSprite");
        mouth.UpdateSprites(false);
        eyes.UpdateSprites(false);
        // Invoke counts scaled time.
        Invoke("ResumeUpdateSprite", t);
    }

    public void ResumeUpdateSprite()
    {
        mouth.UpdateSprites(true);
        eyes.UpdateSprites(true);
    }
}
