using PixelCrushers;
using UnityEngine;

namespace Map.Pins
{
    /// <summary>
    /// One map pin's data asset: its type, place, state and flags. Scene objects change the shared
    /// asset and the map reads it back when it refreshes its pins.
    /// </summary>
    [CreateAssetMenu(fileName = "pin_", menuName = "Map/Pin", order = 0)]
    public class PinData : ScriptableObject
    {
        /// <summary>
        /// The states PinSprites draws; Off hides the pin.
        /// </summary>
        public enum State
        {
            Off,
            On,
            Locked,
            Complete
        }

        [SerializeField] private PinTypeData _pinType;
        [SerializeField] private State _state = State.On;
        [SerializeField] private bool _selectable = true;
        [SerializeField] private bool _interactable;
        [SerializeField] private bool _isDynamic;
        [SerializeField] private Vector3 _location;
        [SerializeField] private float _angle;
        [SerializeField] private TextTable _textTable;
        [SerializeField] private string _keyTitle = "pin_title";
        [SerializeField] private string _keySubtitle;

        public bool DisplayNotification;

        /// <summary>
        /// A bulb pin that the bulb clues never hint at.
        /// </summary>
        public bool AlwaysHide;

        /// <summary>
        /// Lowest main story flag at which an unassigned villager quest shows its pin.
        /// </summary>
        public int minStoryFlag;

        public TownZone Teleport_Zone;
        public string Teleport_SpawnPoint;

        public PinTypeData PinType => _pinType;
        public State CurrentState => _state;
        public bool IsDynamic => _isDynamic;
        public Vector3 Location => _location;
        public float Angle => _angle;

        /// <summary>
        /// Both this pin and its type must allow selection.
        /// </summary>
        public bool Selectable => _selectable && (_pinType == null || _pinType.canSelect);

        public void SetState(State state) => _state = state;
        public void SetSelectable(bool selectable) => _selectable = selectable;
        public void SetInteractable(bool interactable) => _interactable = interactable;
        public void SetLocation(Vector3 location) => _location = location;
        public void SetAngle(float angle) => _angle = angle;

        /// <summary>
        /// A hidden pin cannot be used, whatever its flag says.
        /// </summary>
        public bool Interactable() => _interactable && _state != State.Off;

        /// <summary>
        /// Using the pin answers its notification; the map then raises PinInteraction.
        /// </summary>
        public void TriggerInteraction()
        {
            DisplayNotification = false;
        }

        public string KeyTitle() => Localize(_keyTitle);

        public string KeySubtitle() => Localize(_keySubtitle);

        /// <summary>
        /// Reads the key from the pin's text table in the player's language; without a table, or
        /// for an empty key, the key itself is returned.
        /// </summary>
        private string Localize(string key)
        {
            if (_textTable == null || string.IsNullOrEmpty(key)) { return key; }
            return _textTable.GetField(key).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
        }
    }
}
