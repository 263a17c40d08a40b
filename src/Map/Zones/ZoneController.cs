/*
 * Spawns a Zone for each database entry and, every frame, uses a UI raycast at the cursor to track
 * which zone lies under it, raising CurrentZoneUpdated when that changes. Refresh instead marks
 * the zone that matches the player's stored current zone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Map.Pins;

namespace Map.Zones
{
	public class ZoneController : MonoBehaviour
	{
		[SerializeField] private RectTransform _cursorRect;
		[SerializeField] private RectTransform _mapRect;
		[SerializeField] private Zone _zonePrefab;
		[SerializeField] private GraphicRaycaster _graphicRaycaster;

		private readonly List<Zone> _zones = new List<Zone>();
		private readonly List<RaycastResult> _raycastResults = new List<RaycastResult>();
		
		private Zone _currentZone;

		public event System.Action<Zone> CurrentZoneUpdated;

		public void Construct(MapDatabase database)
		{
			foreach (var d in database.Zones)
			{
				Zone z = Instantiate(_zonePrefab, _mapRect);
				z.Construct(d);
				_zones.Add(z);
			}
		}

		public void Refresh()
		{
			foreach (Zone b in _zones)
			{
				b.Refresh();

				// If several zones share the player's zone, each one raises the event and the last
				// one stays current.
				if (b.ZoneData.zone == PlayerGlobalData.Instance.CurrentZone)
				{
					_currentZone = b;
					b.OnSelected();
					CurrentZoneUpdated?.Invoke(_currentZone);
				}
				else
				{
					b.OnDeselected();
				}
			}
		}

		public void UpdateZones()
		{
			// By UI Raycast.
			_raycastResults.Clear();
			_graphicRaycaster.Raycast(new PointerEventData(EventSystem.current) { position = _cursorRect.position }, _raycastResults);
			// The first result that carries a Zone decides the outcome, and the method returns at
			// once.
			foreach (var r in _raycastResults)
			{
				Zone z = r.gameObject.GetComponent<Zone>();
				if (z != null)
				{
					if (_currentZone != z)
					{
						if (_currentZone != null)
						{
							_currentZone.OnDeselected();
						}

						_currentZone = z;
						_currentZone.OnSelected();
						CurrentZoneUpdated?.Invoke(_currentZone);
					}

					return;
				}
			}
			
			// With no zone under the cursor, the current zone is cleared and the event is raised
			// with null.
			if (_currentZone != null)
			{
				_currentZone.OnDeselected();
				_currentZone = null;
				CurrentZoneUpdated?.Invoke(_currentZone);
			}
		}
	}
}
