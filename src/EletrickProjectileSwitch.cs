/*
 * Toggles between an on and an off state each time an accepted hit lands, showing WIN_Object or
 * LOOSE_Object and raising OnSwitched along with WinAction or LooseAction. With DoOnce, the first
 * switch locks it, and SwitchDone disables colliders, changes the layer and can destroy the
 * object. A nonzero TurnOffAfter makes it a timed switch: it starts off, locks after a hit, and
 * after that many seconds switches off and unlocks. RestoreState applies a saved value without
 * firing any action.
 */
using System;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using UnityEngine;

public class EletrickProjectileSwitch : EletrickTarget
{
    public Collider[] deactivateAfterUse;
    
    public bool DoOnce = true;
    public bool CanSwitch = true;
    public bool DestroyAfterUse;
    public bool triggerActionAtStart;

    /// <summary>
    /// Receives the new isON value from SwitchON and SwitchOFF only, not from RestoreState, Start
    /// or Refresh.
    /// </summary>
    public Action<bool> OnSwitched;
    public string LayerFallenAnim;
    
   
    [OnValueChanged("Refresh")]
    public bool isON = true;
    public GameObject WIN_Object;
    
    public GameObject LOOSE_Object;

    public DialogueSystemTrigger WinAction;
    public DialogueSystemTrigger LooseAction;

    public float TurnOffAfter;

    /// <summary>
    /// Only a saved value that differs from the current one swaps the objects and applies the
    /// DoOnce lock. For example, with isON true by default and false saved, a DoOnce switch loads
    /// already used. Unlike Refresh, both objects must be assigned here.
    /// </summary>
    public void RestoreState(bool b)
    {
        if (isON != b)
        {
            WIN_Object.SetActive(b);
            LOOSE_Object.SetActive(!b);

            if (DoOnce)
            {
                CanSwitch = false;
                // An empty LayerFallenAnim keeps the current layer.
                if(LayerFallenAnim != "")
                    gameObject.layer = LayerMask.NameToLayer(LayerFallenAnim);
                for (int i = 0; i < deactivateAfterUse.Length; i++)
                {
                    deactivateAfterUse[i].enabled = false;
                }
                if(DestroyAfterUse) Destroy(gameObject);
            }
        }

        isON = b; //ANYWAY - so this also init on first load
    }
    
    public override void Start()
    {
        base.Start();
        player = PlayerGlobalData.Instance.PLAYER;
        // A timed switch always starts off, whatever isON is set to in the inspector.
        if (TurnOffAfter != 0) isON = false;


        if (isON)
        {
            if (WIN_Object != null)
            {
                WIN_Object.SetActive(true);
            }
            if (LOOSE_Object != null)
            {
                LOOSE_Object.SetActive(false); 
            }
        }
        else
        {
            if (WIN_Object != null)
            {
                WIN_Object.SetActive(false);
            }
            if (LOOSE_Object != null)
            {
                LOOSE_Object.SetActive(true); 
            }
        }

        // Both actions must be assigned when triggerActionAtStart is set, since they are used
        // without a null check.
        if(triggerActionAtStart){
            if (isON)
            {
                WinAction.OnUse();
            }
            else
            {
                LooseAction.OnUse();
            }
        }
    }

    public override void OnHit()
    {
        // A hit during the target's cooldown is ignored here too, as base.OnHit ignores it.
        if (!canShock) return;
        base.OnHit();
        // base.OnHit returns nothing, so its minigame check is repeated here; without it, a
        // blocked hit would still reach Switch.
        if (DisableIfKibblinIsFollowing && PlayerGlobalData.Instance.currentMinigame != null)
        {
            if (!PlayerGlobalData.Instance.currentMinigame.CanBeInterupted && PlayerGlobalData.Instance.currentMinigame.CanDisableElectrickTargets)
            {
                PlayerGlobalData.Instance.currentMinigame.ShowFollowingAlert();
                return;
            }
        }
        Switch();
    }



    /// <summary>
    /// Runs after every Switch, even one where CanSwitch was already false, so the DoOnce lock
    /// steps repeat harmlessly.
    /// </summary>
    public void SwitchDone()
    {
        if (DoOnce)
        {
            player.GetFarElectrikTarget();
            if (LayerFallenAnim != "")
                gameObject.layer = LayerMask.NameToLayer(LayerFallenAnim);
            for (int i = 0; i < deactivateAfterUse.Length; i++)
            {
                deactivateAfterUse[i].enabled = false;
            }
            if(DestroyAfterUse) Destroy(gameObject);
        }
    }

    public void Refresh()
    {
        if (WIN_Object != null)
        {
            WIN_Object.SetActive(isON);
        }
        if (LOOSE_Object != null)
        {
            LOOSE_Object.SetActive(!isON);
        }
    }

    /// <summary>
    /// Flips first and locks afterwards. Example: with DoOnce false and TurnOffAfter 5, a hit turns
    /// the switch on and locks it, and 5 s later SwitchOFF and activateSwitch run. If DoOnce is
    /// also set, its branch wins and no timer is scheduled.
    /// </summary>
    public void Switch()
    {
        if (CanSwitch)
        {
            if (isON)
            {
                SwitchOFF();
            }
            else
            {
                SwitchON();
            }
        }
        
        
        if(DoOnce && CanSwitch)
        {
            CanSwitch = false;
        }else if (TurnOffAfter != 0 && CanSwitch)
        {
            CanSwitch = false;
            Invoke(nameof(SwitchOFF), TurnOffAfter);
            Invoke(nameof(activateSwitch), TurnOffAfter);
        }

        SwitchDone();
    }

    public void SwitchON()
    {
        if (WIN_Object != null)
        {
            WIN_Object.SetActive(true);
        }
        if (LOOSE_Object != null)
        {
            LOOSE_Object.SetActive(false);
        }
        isON = true;
        OnSwitched?.Invoke(true);
        if (WinAction != null)
        {
            WinAction.OnUse();
        }

        

    }

    public void SwitchOFF()
    {
        if (WIN_Object != null)
        {
            WIN_Object.SetActive(false);
        }
        if (LOOSE_Object != null)
        {
            LOOSE_Object.SetActive(true);
        }
        isON = false;
        OnSwitched?.Invoke(false);
        if (LooseAction != null)
        {
            LooseAction.OnUse();
        }
    }

    /// <summary>
    /// Unlocks switching at the end of a timed switch.
    /// </summary>
    bool activateSwitch()
    {
        return CanSwitch = true;
    }

}
