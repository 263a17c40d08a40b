/*
 * Moves the map rect from pan input, clamped to the settings bounds, and uses a DOTween tween to
 * ease it onto the snap target pin when input is zero or slow. Manual panning kills any running
 * tween, and _isSnapping stops a new tween from starting every frame while one is running.
 */
using DG.Tweening;
 using Map.Pins;
 using Map.Utilities;
 using UnityEngine;

namespace Map
{
	public class Pan : MonoBehaviour
	{
		[SerializeField] private RectTransform _mapRect;

		private Pin _snapTarget;
		private bool _isSnapping = false;

		private MapSettings _settings;

		public Pin SnapTarget
		{
			get { return _snapTarget; }
			set { _snapTarget = value; }
		}

		public void Construct(MapSettings settings)
		{
			_settings = settings;
		}

		public void SetToTarget(Pin target)
		{
			// Negating the pin's position puts that pin at the parent's origin.
			if (target != null)
				_mapRect.anchoredPosition = -target.RectTransform.anchoredPosition;
		}
		public bool UpdatePan(Vector2 panInput, float currentZoom)
		{
			float sqrMagnitude = panInput.sqrMagnitude;

			// Check Snapping.
			if (Mathf.Approximately(sqrMagnitude, 0f))
			{
				if (_snapTarget != null && !_isSnapping)
				{
					SnapToTarget(_snapTarget);
				}
				
				return false;
			}
			// Slow input below the threshold is ignored, so the map keeps easing to the target.
			if (_snapTarget != null && sqrMagnitude < _settings.SnapSpeedThresholdSqr)
			{
				if (_snapTarget != null && !_isSnapping)
				{
					SnapToTarget(_snapTarget);
				}
				
				return false;
			}
			_mapRect.DOKill();
			_isSnapping = false;
			// Update Pan Speed Multiplier
			float currentPercent = Mathf.InverseLerp(_settings.MaxZoom, _settings.MinZoom, currentZoom);
			float multiplier = Mathf.Lerp(_settings.MinZoomPanMultiplier, _settings.MaxZoomPanMultiplier, currentPercent);
			Vector2 offset = panInput * (_settings.PanSpeed * Time.unscaledDeltaTime * multiplier);
			
			_mapRect.anchoredPosition = _settings.Bounds.ClosestPoint(_mapRect.anchoredPosition + offset);
			
			return true;
		}

		public void SnapToTarget(Pin snapTarget, bool immediate = false)
		{
			_isSnapping = true;
			// The tween is speed-based and set to run independent of time scale, so it keeps
			// moving while the game is paused; its completion clears the snapping flag.
			_mapRect.DOAnchorPos(-snapTarget.RectTransform.anchoredPosition, _settings.SnapSpeed).SetUpdate(true).SetSpeedBased(true).OnComplete(()=>{_isSnapping = false;});
		}
	}
}
