/*
 * Scene component whose public methods change a referenced PinData asset. Each method applies the
 * pin state plus some of its selectable, interactable and notification flags as one preset, which
 * Pin.Refresh then reads.
 */
using UnityEngine;

namespace Map.Pins
{
    public class PinRef : MonoBehaviour
    {
        [SerializeField] private PinData _pinData;
        public PinData PinData => _pinData;

        public void SetInteractable(bool b) => _pinData.SetInteractable(b);
        public void SetSelectable(bool b) => _pinData.SetSelectable(b);
        public void DisplayNotification(bool b) => _pinData.DisplayNotification = b;

        /// <summary>
        /// Off and Locked also clear the selectable and interactable flags. SetOn and SetComplete
        /// change only the state and keep whatever flags were set earlier.
        /// </summary>
        public void SetOff()
        {
            _pinData.SetState(PinData.State.Off);
            _pinData.SetInteractable(false);
            _pinData.SetSelectable(false);
        }

        public void SetOn()
        {
            _pinData.SetState(PinData.State.On);
        }

        public void SetLocked()
        {
            _pinData.SetState(PinData.State.Locked);
            _pinData.SetSelectable(false);
            _pinData.SetInteractable(false);
        }

        public void SetComplete()
        {
            _pinData.SetState(PinData.State.Complete);
        }



        /// <summary>
        /// Each villager quest preset sets all four values, so its result does not depend on
        /// earlier calls. Only Grantable turns the notification on, and none of them makes the pin
        /// interactable.
        /// </summary>
        public void SetVillagerQuestUnassigned()
        {
            _pinData.SetState(PinData.State.Locked);
            _pinData.SetSelectable(false);
            _pinData.SetInteractable(false);
            _pinData.DisplayNotification = false;
        }

        public void SetVillagerQuestActive()
        {
            _pinData.SetState(PinData.State.On);
            _pinData.SetSelectable(true);
            _pinData.SetInteractable(false);
            _pinData.DisplayNotification = false;
        }

        public void SetVillagerQuestGrantable()
        {
            _pinData.SetState(PinData.State.On);
            _pinData.SetSelectable(true);
            _pinData.SetInteractable(false);
            _pinData.DisplayNotification = true;
        }

        public void SetVillagerQuestSuccess()
        {
            _pinData.SetState(PinData.State.Complete);
            _pinData.SetSelectable(true);
            _pinData.SetInteractable(false);
            _pinData.DisplayNotification = false;
        }
    }
    
    
    
    
}
