/*
 * Scene marker holding a ZoneData reference. It deactivates its own GameObject as soon as Awake
 * runs.
 */
using UnityEngine;

namespace Map.Zones
{
    [SelectionBase]
    public class ZoneRef : MonoBehaviour
    {
        [SerializeField] private ZoneData _zoneData;

        public ZoneData ZoneData => _zoneData;

        private void Awake()
        {
            gameObject.SetActive(false);
        }
    }
}
