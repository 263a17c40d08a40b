/*
 * Fills its own RectTransform with one LegendItem instance per entry in the database's legend
 * list, in list order, and hands each instance the shared TextTable.
 */
using Map.Pins;
using PixelCrushers;
using UnityEngine;

namespace Map.Legend
{
    public class LegendController : MonoBehaviour
    {
        [SerializeField] private LegendItem _legendItemPrefab;
        [SerializeField]
        private TextTable table;
        
        public void Construct(MapDatabase database)
        {
            var parent = GetComponent<RectTransform>();

            foreach (var legendItemData in database.LegendItems)
            {
                var instance = Instantiate(_legendItemPrefab , parent);
                instance.Construct(legendItemData, table);
            }
        }
    }
}
