/*
 * Shows one legend entry: an icon sprite and a title looked up in a TextTable by key for the
 * player's current language ID.
 */
using PixelCrushers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Map.Legend
{
    public class LegendItem : MonoBehaviour
    {
        [SerializeField] private TMPro.TextMeshProUGUI _text;
        [SerializeField] private Image _icon;
        public TextMeshProUGUI Text => _text;
        public Image Icon => _icon;
        private TextTable tab;
        private string key;

        public void Construct(LegendItemData legendItemData, TextTable table)
        {
            tab = table;
            key = legendItemData.KeyTitle;
            _text.text = table.GetField(key).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
            _icon.sprite = legendItemData.Sprite;
        }

        /// <summary>
        /// Re-reads the title on every enable so that a language change shows up. Before Construct
        /// runs, the table is null and the text is left as it is.
        /// </summary>
        public void OnEnable()
        {
            if (tab == null) { return; }
            _text.text = tab.GetField(key).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
        }
    }
}
