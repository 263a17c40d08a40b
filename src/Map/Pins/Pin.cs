/*
 * Drives one pin's UI from its PinData. Refresh shows or hides the pin, picks the sprite for its
 * state and places it. Clicks go to the MapController and make this pin the pin controller's
 * current snap target. Construct must run first, because it supplies the data, the controller and
 * the RectTransform that the other methods use.
 */
using System;
using System.Collections;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace Map.Pins
{
    public class Pin : MonoBehaviour
    {        
        [SerializeField] private Image _icon;
        [SerializeField] private GameObject _notification;
        private PinData _pinData;
        private RectTransform _rectTransform;
        
        public MapController _mapController;
        public RectTransform RectTransform => _rectTransform;
        public PinData PinData => _pinData;


        /// <summary>
        /// Clicks on unselectable pins are ignored. Otherwise the previous snap target is
        /// deselected before this pin takes its place.
        /// </summary>
        public void OnMouseClicked()
        {
            if (!PinData.Selectable) { return;}
            _mapController.OnPinClickedMouse(this);
            
            
            if(_mapController._pinController._currentSnapTarget != null)
            {
                _mapController._pinController._currentSnapTarget.SetSelected(false);
            }
            
            
            _mapController._pinController._currentSnapTarget = this;
            SetSelected(true);
        }

        public void Construct(PinData pinData, MapController _controller)
        {   
            _mapController = _controller;
            _rectTransform = GetComponent<RectTransform>();
            _pinData = pinData;
            Refresh(forceTransformRefresh: true);
        }

        /// <summary>
        /// Finishes any running icon tween and resets the scale, so a pin disabled mid-tween comes
        /// back at normal size.
        /// </summary>
        private void OnDisable()
        {
            _icon.rectTransform.DOComplete();
            _icon.rectTransform.localScale = Vector3.one;
        }

        public void Refresh(bool forceTransformRefresh)
        {
            // Off hides the whole GameObject. The switch below leaves the sprite unchanged for
            // Off, and any other value throws.
            gameObject.SetActive(_pinData.CurrentState != PinData.State.Off);

            if (_notification != null)
            {
                _notification.SetActive(_pinData.DisplayNotification);                
            }
            
            switch (_pinData.CurrentState)
            {
                case PinData.State.On:
                    _icon.sprite = _pinData.PinType.Sprites.On;
                    break;
                case PinData.State.Locked:
                    _icon.sprite = _pinData.PinType.Sprites.Locked;
                    break;
                case PinData.State.Complete:
                    _icon.sprite =_pinData.PinType.Sprites.Complete;
                    break;
                case PinData.State.Off:
                    break; 
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Static pins are placed only when forced, as Construct does. Dynamic pins are moved
            // and rotated on every refresh.
            if (_pinData.IsDynamic || forceTransformRefresh)
            {
                
                var position = GetMapLocation(_pinData);
                transform.localPosition = position;
                
                if (_pinData.IsDynamic)
                {                            
                    transform.rotation = Quaternion.Euler(Vector3.forward * _pinData.Angle);
                }
            }
            
        }
        
        public void SetSelected(bool isSelected)
        {
            
            _icon.rectTransform.DOComplete();
            
            if (isSelected)
            {
                // Selecting jumps the icon straight to 2.4x scale. Deselecting tweens it back to 1
                // over 0.2 s on unscaled time, so the tween still runs when timeScale is 0.
                _icon.rectTransform.localScale = Vector3.one * 2.4f;
                StartCoroutine(SetParent(_icon.rectTransform));
            }
            else
            {                
                _icon.rectTransform.DOComplete();
                _icon.rectTransform.DOScale(1, 0.2f).SetUpdate(true);
            }

            Refresh(false);
        }
    
        /// <summary>
        /// Waits one frame, then moves the icon to the end of its parent's children so it draws
        /// above its siblings.
        /// </summary>
        IEnumerator SetParent(RectTransform r)
        {
            yield return 0;
            r.SetAsLastSibling();
        }

        /// <summary>
        /// World z becomes map y and z is zeroed, so a location of (10, 3, -4) gives (10, -4, 0).
        /// </summary>
        public static Vector3 GetMapLocation(PinData pinData)
        {
            var location = pinData.Location;
            location.y = location.z;
            location.z = 0;
            return location;
        }
    }
}
