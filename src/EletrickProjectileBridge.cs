/*
 * Rotates a bridge, when it is hit, from InitialRotation toward FallenRotation over
 * AnimationDuration by following an animation curve. When CanRotate is false it plays
 * BlockedRotationCurve instead and leaves the bridge unfinished. A full rotation ends in
 * BridgeDone, which marks the bridge done, notifies the player controller, disables the listed
 * colliders, switches the layer and clears the tag. RestoreSave applies that same fallen state at
 * once for a loaded save, and Start reads done to choose the starting pose.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using UnityEngine;

public class EletrickProjectileBridge : EletrickTarget
{
    #region Common to All

    /// <summary>
    /// Colliders switched off once the bridge has fallen, by both BridgeDone and RestoreSave.
    /// </summary>
    public Collider[] deactivateAfterUse;
    public string LayerFallenAnim;
   
    /// <summary>
    /// Set only by BridgeDone or RestoreSave; Start reads it to choose between the fallen and
    /// initial pose.
    /// </summary>
    public bool done;
    public GameObject shockableViz;
   
    public enum BridgeStates
    {
        Initial,
        Fallen
    }
    
    [EnumToggleButtons][OnValueChanged("UpdateDisplay")]
    public BridgeStates DisplayState;

    [HideInInspector]
    public BridgeStates _bridgeCurrentState;

   
    
    [ReadOnly]
    public Quaternion InitialRotation;
    [ReadOnly]
    public Quaternion FallenRotation;
    
    #endregion
    
    #region Moving Bridge

    [Title("Animation")]
    public AnimationCurve RotationCurve;
    public AnimationCurve BlockedRotationCurve;
    public float AnimationDuration;
    
    
    [ReadOnly]
    public bool isInAnim;

    public bool CanRotate = true;
    
    [Title("optional Trigger")]
    public DialogueSystemTrigger WinAction;
    
   

    [ReadOnly]
    public float debugValue;
    

    
    
    
    #endregion

    
    
    /// <summary>
    /// Finds the player with FindObjectOfType and does not call base.Start.
    /// </summary>
    public override void Start()
    {
        player = FindObjectOfType<MousePlayerController>();
        _bridgeCurrentState = done ? BridgeStates.Fallen : BridgeStates.Initial;
        transform.rotation = done ? FallenRotation : InitialRotation;
        isInAnim = false;
    }

    public void SetCanRotate(bool b)
    {
        CanRotate = b;
    }

    #region interface
    
    
    /// <summary>
    /// Replaces the base OnHit without calling it, so cooldown, hooks and scale punch do not run,
    /// and neither isInAnim nor done is checked before a new sequence starts.
    /// </summary>
    public override void OnHit()
    {
        StartCoroutine(BridgeSequence());
    }
    
    #endregion
    
    #region Bridge
    
    
    public IEnumerator BridgeSequence()
    {

        // t is elapsed seconds. With AnimationDuration 2 and t 0.5, the curve is read at 0.25, and
        // its value weights the Slerp between InitialRotation (0) and FallenRotation (1);
        // Quaternion.Slerp clamps that weight to 0..1.
        float t = 0;
        AnimationCurve curve = RotationCurve;
        if (!CanRotate)
        {
            // if click the bridge, and does not hit the end that it could rotate, then play another anim
            // and don't go the whole bridge thing
            curve = BlockedRotationCurve;
        }
        
        // The loop ends as soon as t reaches AnimationDuration, so the last pose is the curve's
        // value at the last frame before the end; a duration of 0 or less skips it entirely.
        while(t < AnimationDuration)
        {
            isInAnim = true;
            Quaternion newrot = Quaternion.Slerp(InitialRotation, FallenRotation, curve.Evaluate(t / AnimationDuration));
            transform.rotation = newrot;
            t += Time.deltaTime;
            yield return null;
        }
        isInAnim = false;
        // After a blocked animation the transform stays wherever the curve left it, and nothing is
        // marked done.
        if (CanRotate)
        {
            BridgeDone();
        }
    }

  
    public void BridgeDone()
    {
        done = true;
        player.GetFarElectrikTarget();
        for (int i = 0; i < deactivateAfterUse.Length; i++)
        {
            deactivateAfterUse[i].enabled = false;
        }

        gameObject.layer = LayerMask.NameToLayer(LayerFallenAnim);
        tag = "Untagged";

        if (shockableViz != null)
        {
            shockableViz.gameObject.layer = LayerMask.NameToLayer("Default");
        }
    }
    
    /// <summary>
    /// True applies the fallen end state without animation and without calling the player; false
    /// changes nothing.
    /// </summary>
    public void RestoreSave(bool d)
    {
        if (d)
        {
            done = d;
            for (int i = 0; i < deactivateAfterUse.Length; i++)
            {
                deactivateAfterUse[i].enabled = false;
            }
            transform.rotation = FallenRotation;
            gameObject.layer = LayerMask.NameToLayer(LayerFallenAnim);
            tag = "Untagged";
            if (shockableViz != null)
            {
                shockableViz.gameObject.layer = LayerMask.NameToLayer("Default");
            }
        }
        
    }
    
    #endregion




}
