using System;
using UnityEngine;

namespace PixelCrushers
{
    public class EnergyChestSaver : Saver
    {
        /// <summary>
        /// Register from button instead of relying on "on trigger"
        /// </summary>
        public void OnCollectEnergyBall()
        {
            m_data.wasCollected = true;
            RecordData();
        }

        /// <summary>
        /// Save data (called by Save System)
        /// </summary>
        public override string RecordData()
        {
            return SaveSystem.Serialize(m_data);
        }

        [Serializable]
        public class Data
        {
            public bool wasCollected;
        }

        // Custom data:
        private Data m_data = new Data();

        // Restore data (called by Save System):
        public override void ApplyData(string s)
        {
            // With no saved entry, the current data is returned, so the chest keeps its present
            // state.
            Data data = SaveSystem.Deserialize(s, m_data);
            if (data == null) return;
            m_data = data;
            // A collected chest hides its shock target. An uncollected one shows it again.
            if (m_data.wasCollected)
            {
                ShockTarget.SetActive(false);
            }
            else
            {
                ShockTarget.SetActive(true);
            }
        }

        public GameObject ShockTarget;
    }
}
