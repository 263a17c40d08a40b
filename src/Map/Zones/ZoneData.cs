/*
 * Asset holding one zone's title key, sprite, position, scale and TownZone value. Zone uses the
 * position's z as its map y and divides the scale by a hundred. The setters let other code write
 * these values into the asset.
 */
using UnityEngine;

namespace Map.Zones
{
	[CreateAssetMenu(fileName = "zone_", menuName = "Map/ZoneData")]
	public class ZoneData : ScriptableObject
	{
		[SerializeField]
		private string _keyTitle = "zone_title";

		[SerializeField]
		private Sprite _sprite;
		
		[SerializeField]
		private Vector3 _position;

		[SerializeField]
		private Vector3 _scale;
		
		public string KeyTitle
		{
			get { return _keyTitle; }
		}
		
		public Sprite Sprite
		{
			get { return _sprite; }
		}

		public Vector3 Position
		{
			get { return _position; }
		}
		
		public Vector3 Scale
		{
			get {return _scale; }
		}

		public TownZone zone;
		
		public void SetPosition(Vector3 position)
		{
			_position = position;
		}

		public void SetScale(Vector3 scale)
		{
			_scale = scale;
		}

		public void SetSprite(Sprite sprite)
		{
			_sprite = sprite;
		}
	}
}
