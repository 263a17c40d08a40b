/*
 * Panel for the current zone. Given a Zone, it sets the canvas group's alpha to 1 and writes the
 * localized title and a found/total lightbulb line. Given null, it hides the panel by setting
 * alpha to 0. The panel also starts hidden in Awake.
 */
using DG.Tweening;
using PixelCrushers;
using TMPro;
using Map.Zones;
using UnityEngine;

namespace Map.Zones
{
    public class ZoneDetails : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private TextMeshProUGUI _zoneTitleText; 
        [SerializeField] private TextMeshProUGUI _zoneSubtitleText;

        [SerializeField]
        private TextTable table;

        private void Awake()
        {
            _canvasGroup.alpha = 0;
        }

        public void Construct()
        {
            
        }

        public void UpdateCurrentZone(Zone zone)
        {
            if (zone == null)
            {
                _canvasGroup.alpha = 0;
                return;
            }

            ZoneData data = zone.ZoneData;
            _canvasGroup.alpha = 1;
            _zoneTitleText.text = GetLocalizedTitle(data);
            RefreshLightbulbs(data);            
             
        }

        /// <summary>
        /// Virtual so a subclass can replace the lookup. By default it reads the zone's title key
        /// from the TextTable for the player's language ID.
        /// </summary>
        protected virtual string GetLocalizedTitle(ZoneData zoneData)
        {
            return table.GetField(zoneData.KeyTitle).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
        }



        public void RefreshLightbulbs(ZoneData data) {		


				// Both counts are zero-padded to two digits, so 7 found of 12 reads 07/12. Counts
				// of 100 or more are shown in full.
				int lightbulbZoneFound = PlayerGlobalData.Instance.LIGHTBULBS.GetLightbulbsFoundForZone(data.zone);
				string newLightbulbZoneFound = "";
				if (lightbulbZoneFound < 10){
					newLightbulbZoneFound = "0" + lightbulbZoneFound.ToString();
				} else {
					newLightbulbZoneFound = lightbulbZoneFound.ToString();
				}
				
				int lightbulbTotalZone = PlayerGlobalData.Instance.LIGHTBULBS.TotalLightbulbForZone(data.zone);
				string newLightbulbTotalZone = "";
				if (lightbulbTotalZone < 10){
					newLightbulbTotalZone = "0" + lightbulbTotalZone.ToString();
				} else {
					newLightbulbTotalZone = lightbulbTotalZone.ToString();
				}
				_zoneSubtitleText.text = string.Format("<sprite=4> {0}/{1}", newLightbulbZoneFound, newLightbulbTotalZone);

		}
        
    }
}
