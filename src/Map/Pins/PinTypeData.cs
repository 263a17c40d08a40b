/*
 * Asset describing one kind of pin: its state sprites, display name, prefab, interaction type and
 * interaction key. PinSprites groups the sprites that Pin.Refresh chooses between.
 */
using System;
using Map.Utilities;
using UnityEngine;

namespace Map.Pins
{
    [CreateAssetMenu(fileName = "pin_type_", menuName = "Map/Pin Type", order = 0)]
    public class PinTypeData : ScriptableObject
    {
        [SerializeField] private PinSprites _sprites;
        [SerializeField] private string _displayName = "";
        [SerializeField] private Pin _pinPrefab;
        [SerializeField] private PinInteractionType _interactionType;
        [SerializeField] private string _keyInteraction = "INTERACT";
        public bool canSelect = true;

        public PinSprites Sprites => _sprites;

        /// <summary>
        /// An empty or null display name falls back to the asset's own name.
        /// </summary>
        public string DisplayName => !string.IsNullOrEmpty(_displayName) ? _displayName : name;

        public Pin PinPrefab => _pinPrefab;
        public PinInteractionType InteractionType => _interactionType;

        public string KeyInteraction => _keyInteraction;
    }

    [Serializable]
    public class PinSprites
    {
        [SerializeField] private Sprite _on;
        [SerializeField] private Sprite _locked;
        [SerializeField] private Sprite _complete;
        
        public Sprite On => _on;
        /// <summary>
        /// The Off state has no sprite, so this always yields null. Pin hides pins in the Off state
        /// instead of drawing them.
        /// </summary>
        public Sprite Off => null;
        public Sprite Locked => _locked;
        public Sprite Complete => _complete;
    }
}
