/*
 * Creates one Pin for each database entry under the map. After each pan or zoom it rescales the
 * pins and picks the visible, selectable pin closest to the cursor within the snap radius. A
 * change of pick deselects the old pin, selects the new one and raises PinSelectionChanged, which
 * MapController passes on. Refresh clears the pick and raises the event with null.
 */
using System.Collections.Generic;
using Map.Pins;
using Map.Utilities;
using UnityEngine;

namespace Map
{
	public class PinController : MonoBehaviour
	{
		[SerializeField] private RectTransform _cursorRect;
		[SerializeField] private RectTransform _mapRect;
		[SerializeField] private Pin _defaultPinPrefab;

		private readonly List<Pin> _pins = new List<Pin>();
		/// <summary>
		/// A duplicate data entry still gets a pin, but only the first one can be found here.
		/// </summary>
		private readonly Dictionary<PinData, Pin> _pinDictionary = new Dictionary<PinData, Pin>();
		private readonly List<Pin> _snapCandidates = new List<Pin>();

		private MapController _controller;
		private MapDatabase _database;
		private MapSettings _settings;

		/// <summary>
		/// Kept squared so distances compare without square roots.
		/// </summary>
		private float _snapRadiusSqr;
		public Pin _currentSnapTarget;
		
		public Pin CurrentSnapTarget
		{
			get { return _currentSnapTarget; }
		}

		public event System.Action<Pin> PinSelectionChanged;

		public Pin GetPin(PinData pinData)
		{
			if (!_pinDictionary.ContainsKey(pinData))
				return null;

			return _pinDictionary[pinData];
		}
		public void Construct(MapDatabase database, MapSettings settings, MapController controller)
		{
			_database = database;
			_settings = settings;
			_controller = controller;

			_snapRadiusSqr = _settings.SnapRadius * _settings.SnapRadius;

			GeneratePins();
		}

		private void GeneratePins()
		{
			foreach (var d in _database.Pins)
			{
				var prefab = d.PinType.PinPrefab;
				if (prefab == null)
				{
					prefab = _defaultPinPrefab;
				}

				var pin = Instantiate(prefab, _mapRect);
				pin.name = d.name;
				
				if (!_pinDictionary.ContainsKey(d))
				{
					_pinDictionary.Add(d , pin);
				}

				_pins.Add(pin);

				pin.Construct(d, _controller);
			}
		}

		public void Refresh()
		{
			_currentSnapTarget = null;
			PinSelectionChanged?.Invoke(null);
			
			foreach (Pin b in _pins)
			{
				b.Refresh(true);
			}
		}

		public void UpdatePins(bool didPan, bool didZoom, float currentZoom)
		{
			// With no pan or zoom, the cursor-to-pin distances have not moved, so the search is
			// skipped.
			if (!didPan && !didZoom)
				return;
			
			Vector3 scale = Vector3.one;
			if (didZoom)
			{
				// Inverse of zoom; for example, zoom 2 gives pins a scale of 0.5.
				scale = Vector3.one / currentZoom;
			}

			// Update Scale and Find a Selection Candidate.
			float closestDistanceSqr = float.MaxValue;
			Pin snapTarget = null;
			foreach (Pin b in _pins)
			{
				if (didZoom)
				{
					b.transform.localScale = scale;
				}

				float distanceSqr;
				if (CanSnapToPin(b, out distanceSqr))
				{
					// Only a strictly smaller distance replaces the pick, so on a tie the earlier
					// pin in list order wins.
					if (distanceSqr < closestDistanceSqr)
					{
						closestDistanceSqr = distanceSqr;
						snapTarget = b;
					}
				}
			}
			// Update Selection.
			if (snapTarget != _currentSnapTarget)
			{
				if (_currentSnapTarget != null)
				{
					_currentSnapTarget.SetSelected(false);
				}
				_currentSnapTarget = snapTarget;
				if (_currentSnapTarget != null)
				{
					_currentSnapTarget.SetSelected(true);
				}

				PinSelectionChanged?.Invoke(_currentSnapTarget);
			}

		}
		private bool CanSnapToPin(Pin pin, out float distanceSqr)
		{
			PinData pinData = pin.PinData;
			if (pinData.CurrentState == PinData.State.Off || !pinData.Selectable)
			{
				distanceSqr = float.MaxValue;
				return false;
			}

			var pinRect = pin.RectTransform;
			// Taking the pin into cursor space makes its length there the distance from the
			// cursor's pivot, in the cursor's local units.
			var pinPosition = _cursorRect.InverseTransformPoint(pinRect.position);
			
			distanceSqr = pinPosition.sqrMagnitude;
			return distanceSqr <= _snapRadiusSqr;
		}

	}
}
