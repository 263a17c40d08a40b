/*
 * Holds the map zoom level, starting at the settings default. Each call adds input times ZoomSpeed
 * times unscaled frame time, clamps the result between MinZoom and MaxZoom and applies it as a
 * uniform scale. UpdateZoom returns false when the clamped value has not changed, for example when
 * input pushes past a limit, so callers skip pin rescaling.
 */
using Map.Utilities;
using UnityEngine;

namespace Map
{
	public class Zoom : MonoBehaviour
	{
		[SerializeField]
		private Transform _zoomTransform;

		private MapSettings _settings;

		private float _current = 1f;
		
		public float Current { get {return _current; }}

		public void Construct(MapSettings settings)
		{
			_settings = settings;
			
			_current = _settings.DefaultZoom;
			_zoomTransform.localScale = Vector3.one * _current;
		}

		public bool UpdateZoom(float zoomInput)
		{
			float value = _current + (zoomInput * _settings.ZoomSpeed * Time.unscaledDeltaTime);
			value = Mathf.Clamp(value, _settings.MinZoom, _settings.MaxZoom);
			
			if (Mathf.Approximately(value, _current))
			{
				return false;
			}
			
			_current = value;
			_zoomTransform.localScale = Vector3.one * _current;
			
			return true;
		}
	}
}
