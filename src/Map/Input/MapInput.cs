/*
 * Turns raw Unity input into map commands: a pan vector clamped to unit length, a scroll-wheel
 * zoom scaled by 5, and an interact press. The invert flags are read from the shared MapSettings
 * asset on every call.
 */
using Map.Utilities;
using UnityEngine;

namespace Map.Input
{
    [System.Serializable]
    public class MapInput
    {
        private MapSettings _settings;
        
        /// <summary>
        /// When this is false, GetPan returns zero. GetPan sets it back to true on any frame where
        /// both pan axes read zero.
        /// </summary>
        public bool canPan = false;
        public MapInput(MapSettings settings)
        {
            _settings = settings;
            canPan = true;
        }

        public Vector2 GetPan()
        {
            Vector2 pan;
            pan.x = -UnityEngine.Input.GetAxisRaw("Horizontal");
            pan.y = -UnityEngine.Input.GetAxisRaw("Vertical");

            if (pan.magnitude == 0f)
            {
                canPan = true;
            }

            if (_settings.InvertPan)
            {
                pan = -pan;
            }

            // Clamps diagonals. Both axes at full give squared length 2, so the vector becomes
            // about 0.707 per axis. Smaller analog input passes through unchanged.
            if (pan.sqrMagnitude > 1)
            {
                pan.Normalize();
            }

            if (!canPan)
            {
                pan = Vector2.zero;
            }

            return pan;
        }
        
        public float GetZoom()
        {
            var zoom = UnityEngine.Input.mouseScrollDelta.y * 5;

            if (_settings.InvertZoom)
            {
                zoom = -zoom;
            }

            return zoom;
        }

        public bool GetInteractDown()
        {
            return UnityEngine.Input.GetButtonDown("Jump");
        }
    }
}
