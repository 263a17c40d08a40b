/*
 * Builds one map zone image from its ZoneData, taking sprite, position and scale from the data.
 * Its colour shows whether the zone is unlocked and whether it is the current one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Map.Zones
{
	public class Zone : MonoBehaviour
	{
		[SerializeField] private RectTransform _rectTransform;
		[SerializeField] private Image _image;

		public ZoneData ZoneData { get; private set; }

		public void Construct(ZoneData zoneData)
		{
			ZoneData = zoneData;

			_image.sprite = zoneData.Sprite;
			// ZoneController's raycast then hits only pixels that are at least half opaque.
			_image.alphaHitTestMinimumThreshold = 0.5f;
			_image.useSpriteMesh = false;
			_image.SetNativeSize();

			// Stored scale is in hundredths, so a value of 100 gives 1.
			_rectTransform.localScale = ZoneData.Scale *0.01f;

			// Data Z is up but anchoredPosition is a Vector2.
			Vector3 position = ZoneData.Position;
			position.y = position.z;
			position.z = 0f;
			_rectTransform.anchoredPosition = position;

			Refresh();
		}

		public void Refresh()
		{
			OnDeselected();
		}

		public void OnSelected()
		{
			// Red marks selection and green marks the unlocked state: selected and unlocked is
			// yellow, selected and locked is red, deselected and unlocked is green, and deselected
			// and locked is black.
			_image.color = new Color(1f,GetUnlockedState() ? 1:0, 0f);
		}

		public void OnDeselected()
		{
			_image.color = new Color(0f, GetUnlockedState() ? 1 : 0, 0f);
		}

		public bool GetUnlockedState()
		{
			switch (ZoneData.zone) {
				case TownZone.North:
					return PlayerGlobalData.Instance.upg_mapNorth.purchased;
				case TownZone.East:
					return PlayerGlobalData.Instance.upg_mapEast.purchased;
				case TownZone.West:
					return PlayerGlobalData.Instance.upg_mapWest.purchased;
				case TownZone.South:
					return PlayerGlobalData.Instance.upg_mapSouth.purchased;
				default:
					Debug.LogWarning("Wrong zone in Zone data:"+ ZoneData.zone.ToString());
					return false;
			}
		}
	}
}
