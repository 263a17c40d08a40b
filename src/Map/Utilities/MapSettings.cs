/*
 * Asset of map tuning values, all exposed read-only: pan speed and its two multipliers, invert
 * flags, a Bounds value, zoom speed, zoom range and default, and the snapping radius, threshold
 * and speed.
 */
using UnityEngine;

namespace Map.Utilities 
{
    [CreateAssetMenu(fileName = "map_settings", menuName = "Map/Map Settings", order = 0)]
    public class MapSettings : ScriptableObject
    {
        [SerializeField] private float _panSpeed = 300;

        [Tooltip("Pan Speed multiplier when fully zoomed in")]
        [SerializeField] private float _minZoomPanMultiplier = 1;

        [Tooltip("Pan Speed multiplier when fully zoomed out")]
        [SerializeField] private float _maxZoomPanMultiplier = 3;
        [Header("Panning")]
        [SerializeField] private bool _invertPan = false;

        [SerializeField] private Bounds _bounds;

        [SerializeField] private float _zoomSpeed = 5;        
        [SerializeField] private float _minZoom = 2.5f;        
        /// <summary>
        /// The defaults keep DefaultZoom 4 inside the 2.5 to 7.5 range. Nothing here enforces the
        /// order, so edited values should keep min ≤ default ≤ max.
        /// </summary>
        [SerializeField] private float _maxZoom = 7.5f;
        [SerializeField] private float _defaultZoom = 4;
        [Header("Zoom")]
        [SerializeField] private bool _invertZoom = false;

        [Header("Snapping")]
        [SerializeField] private float _snapRadius = 75;
        /// <summary>
        /// Named as a squared value. When compared against a squared magnitude, the default 0.25
        /// matches a plain speed of 0.5.
        /// </summary>
        [SerializeField] private float _snapSpeedThresholdSqr = 0.25f;

        [SerializeField] private float _snapSpeed = 120;
        
        /// <summary>
        /// MapInput reads the two invert flags on every GetPan and GetZoom call, so changing them
        /// in the asset takes effect on the next call.
        /// </summary>
        public bool InvertPan => _invertPan;
        public bool InvertZoom => _invertZoom;
        public float PanSpeed => _panSpeed;
        public Bounds Bounds => _bounds;
        public float ZoomSpeed => _zoomSpeed;
        public float MinZoom => _minZoom;
        public float MaxZoom => _maxZoom;
        public float DefaultZoom => _defaultZoom;
        public float MinZoomPanMultiplier => _minZoomPanMultiplier;
        public float MaxZoomPanMultiplier => _maxZoomPanMultiplier;
        public float SnapRadius => _snapRadius;
        public float SnapSpeedThresholdSqr => _snapSpeedThresholdSqr;
        public float SnapSpeed => _snapSpeed;
    }
}
