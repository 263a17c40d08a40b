/*
 * Asset holding the map's pin types, pins, zones and legend items, plus two asset folder paths.
 * Other map code reads the lists through the properties, and pins and zones can be appended
 * without duplicates.
 */
using System.Collections.Generic;
using Map.Legend;
using Map.Zones;
using UnityEngine;

namespace Map.Pins
{
    /// <summary>
    /// map_database.asset
    /// </summary>
    [CreateAssetMenu(fileName = "pin_database", menuName = "Map/Pin Database", order = 0)]
    public class MapDatabase : ScriptableObject
    {
        public const string AssetName = "map_database";

        [Header("Paths")]
        [SerializeField] private string _pinDataPath = "Assets/Demo/Map/Pins";

        [SerializeField] private string _zoneDataPath = "Assets/Demo/Map/Zones";

        [Header("Data")]
        [SerializeField] private List<PinTypeData> _pinTypes;

        [SerializeField] private List<PinData> _pins;

        [SerializeField] private List<ZoneData> _zones;

        [SerializeField] private List<LegendItemData> _legendItems;

        public string PinDataPath => _pinDataPath;

        public string ZoneDataPath => _zoneDataPath;

        public List<PinTypeData> PinTypes => _pinTypes;

        public List<PinData> Pins => _pins;

        public List<ZoneData> Zones => _zones;

        public List<LegendItemData> LegendItems => _legendItems;

        /// <summary>
        /// Returns early for a pin already in the list, so adding the same PinData twice keeps a
        /// single entry. The list must already exist.
        /// </summary>
        public void AddPin(PinData pinData)
        {
            if (_pins.Contains(pinData)) { return; }
            _pins.Add(pinData);
        }

        /// <summary>
        /// Same duplicate check as AddPin, applied to the zones list.
        /// </summary>
        public void AddZone(ZoneData zoneData)
        {
            if (_zones.Contains(zoneData)) { return; }
            _zones.Add(zoneData);
        }
    }
}
