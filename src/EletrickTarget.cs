/*
 * Acts as the base for shockable targets. OnHit does nothing while on cooldown or while an
 * uninterruptible minigame blocks it; otherwise it raises OnShocked and onShocked, optionally
 * punches the scale, and with a positive cooldown disables shocking until Enableshock is invoked.
 * Subclasses override Start and OnHit.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

//main stuff with on hit, player controller to notify the target
public class EletrickTarget : MonoBehaviour
{
    [HideInInspector]
    public MousePlayerController player;
    /// <summary>
    /// False from DisableShock until Enableshock; subclasses read it to ignore hits.
    /// </summary>
    protected bool canShock = true;
    
    [FoldoutGroup("hoooks")]
    public UnityEvent OnShocked;
    [FoldoutGroup("hoooks")]
    public UnityEvent OnShockOff;
    [FoldoutGroup("hoooks")]
    public UnityEvent OnShockOn;

    public System.Action<EletrickTarget> onShocked;

    public bool ScaleOnShock;
    public float cooldown = 0;
    
    
    
    //disables if kibblin follows
    public bool DisableIfKibblinIsFollowing = false;


    public virtual void Start()
    {
        player = PlayerGlobalData.Instance.PLAYER;
    }

    [Button("set layer and tag")]
    public void SetLayerAndTag()
    {
        this.gameObject.tag = "Interactable";
        this.gameObject.layer = 25;
    }
    
    public virtual void OnHit()
    {
        if (!canShock) return;
        if (DisableIfKibblinIsFollowing && PlayerGlobalData.Instance.currentMinigame != null)
        {
            if (!PlayerGlobalData.Instance.currentMinigame.CanBeInterupted && PlayerGlobalData.Instance.currentMinigame.CanDisableElectrickTargets)
            {
                PlayerGlobalData.Instance.currentMinigame.ShowFollowingAlert();
                return;
            }
        }
        OnShocked?.Invoke();
        onShocked?.Invoke(this);
        if (ScaleOnShock)
        {
            // Completes any running punch first, so a second hit starts from the normal scale
            // instead of stacking offsets.
            transform.DOComplete();
            transform.DOPunchScale(Vector3.one*0.25f, 0.25f, 10, 0);
        }

        if (cooldown > 0)
        {
            DisableShock();
            // Invoked by string name, so renaming Enableshock would leave the target disabled.
            Invoke("Enableshock", cooldown);
        }
    }

    public void Enableshock()
    {
        OnShockOn?.Invoke();
        canShock = true;
    }

    public void DisableShock()
    {
        canShock = false;
        OnShockOff?.Invoke();
    } 
}
