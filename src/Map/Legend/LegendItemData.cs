/*
 * Asset for one legend entry: the TextTable key for its title and the sprite shown beside it.
 */
using UnityEngine;

namespace Map.Legend
{
    [CreateAssetMenu(fileName = "legend_", menuName = "Map/LegendItemData", order = 0)]
    public class LegendItemData : ScriptableObject
    {
        [SerializeField] private string _keyTitle;
        [SerializeField] private Sprite _sprite;
        public string KeyTitle => _keyTitle;
        public Sprite Sprite => _sprite;
    }
}
