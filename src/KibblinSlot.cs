/*
 * Tracks one SpiritFragment through the Off, On (found), Lost (activated but not tracked) and
 * Tracked states, firing a UnityEvent hook at each change. Start links the fragment back to this
 * slot and turns its map pin off. Track goes through the global neighborhood manager, which holds
 * one tracked slot, so tracking a new slot untracks the old one first. Found adds to the parent
 * box's count and clears tracking if this slot was the tracked one. RestoreFromSave replays a
 * state stored as an int.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using Map.Pins;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// RestoreFromSave casts saved ints to this enum, so the order matters: Off is 0, On 1, Lost 2 and
/// Tracked 3.
/// </summary>
public enum KibblinSlotState
{
    Off,
    On,
    Lost,
    Tracked
}
public class KibblinSlot : MonoBehaviour
{
    public SpiritFragment LinkedKibblin;


    public Animator KibbulbAnimator;
    
    [FoldoutGroup("hooks")]
    public UnityEvent OnSelected;
    [FoldoutGroup("hooks")]
    public UnityEvent OnDeselected;
    [FoldoutGroup("hooks")]
    public UnityEvent OnPressed;
    [FoldoutGroup("hooks")]
    public UnityEvent OnTrack;
    [FoldoutGroup("hooks")]
    public UnityEvent OnUntrack;
    [FoldoutGroup("hooks")]
    public UnityEvent OnFound;

    [FoldoutGroup("hooks")]
    public UnityEvent OnActivated;
    [ReadOnly]
    public string _actorName;
    public KibblinSlotState currentState = KibblinSlotState.Off;
    public KibblinTrackingView _trackViewManager;

    /// <summary>
    /// Start needs a DialogueActor on LinkedKibblin, since it calls GetActorName on whatever
    /// GetComponent returns.
    /// </summary>
    [Button("test")]
    private void Start()
    {
        currentState = KibblinSlotState.Off;
        var actor = LinkedKibblin.GetComponent<DialogueActor>();
        _actorName = actor.GetActorName();

        LinkedKibblin.linkedSlot = this;

        LinkedKibblin.pinref.SetOff();

    }

    public void RestoreFromSave(int s)
    {
        // Ints outside 0 to 3 match no case and change nothing. Off leaves currentState as it is.
        // On fires OnFound but, unlike Found, adds nothing to the count and shows no notification.
        // Tracked goes through Track, so it also untracks whatever slot the manager holds.
        var savedState = (KibblinSlotState)s;
        switch (savedState)
        {
            case KibblinSlotState.Off:
                LinkedKibblin.pinref.SetOff();
                break;
            case KibblinSlotState.On:
                OnFound?.Invoke();
                currentState = KibblinSlotState.On;
                LinkedKibblin.pinref.SetOff();
                _trackViewManager.bulbLight.gameObject.SetActive(true);
                break;
            case KibblinSlotState.Lost:
                OnActivated?.Invoke();
                currentState = KibblinSlotState.Lost;
                LinkedKibblin.pinref.SetOff();
                break;
            case KibblinSlotState.Tracked:

                OnActivated?.Invoke();

                Track(); 
                break;
        }
    }



    public void Select()
    {
        OnSelected?.Invoke();
    }

    public void Deselect()
    {
        OnDeselected?.Invoke();
    }

    public void Track()
    {//setting him on the neighborhood manager
        // If this slot is already the tracked one, it first runs its own Untrack (state Lost,
        // OnUntrack fired) and then becomes Tracked again.
        if(PlayerGlobalData.Instance._neighborhoodManager.TrackedSlot!=null)
        {
            PlayerGlobalData.Instance._neighborhoodManager.TrackedSlot.Untrack();
        }
        PlayerGlobalData.Instance._neighborhoodManager.Track(this);
        currentState = KibblinSlotState.Tracked;
        OnTrack?.Invoke();
        LinkedKibblin.pinref.SetOn();
        LinkedKibblin.pinref.SetSelectable(true);
        LinkedKibblin.pinref.SetInteractable(false);
    }

    /// <summary>
    /// Untracking sets Lost, not Off, so the slot stays activated and can be tracked again. The
    /// manager's TrackedSlot is not cleared here.
    /// </summary>
    public void Untrack()
    {
        LinkedKibblin.pinref.SetOff();
        currentState = KibblinSlotState.Lost;
        OnUntrack?.Invoke();
    }

    public void Found()
    {
        currentState = KibblinSlotState.On;
        // No state check happens here, so each call adds one more to the parent box's count.
        LinkedKibblin._parentSpiritBox.AddKibblinCount();
        OnFound?.Invoke();
        LinkedKibblin.pinref.SetOff();

        _trackViewManager.bulbLight.gameObject.SetActive(true);

        PlayerGlobalData.Instance.UIMANAGER.showQuestNotification();

        //if you had him tracked before halping him find the place
        if (PlayerGlobalData.Instance._neighborhoodManager.TrackedSlot == this)
        {
            PlayerGlobalData.Instance._neighborhoodManager.TrackSlotFound();
            OnUntrack?.Invoke();
        }
    }
}
