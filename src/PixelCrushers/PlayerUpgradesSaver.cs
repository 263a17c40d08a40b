/*
 * Saves per-upgrade flags from PlayerGlobalData.Instance.upgrades as three parallel bool arrays,
 * where entry i describes upgrades[i]. ApplyData writes them back, or resets every upgrade when
 * Deserialize returns null, and both paths end by calling OnUpgradeApplied. Upgrades whose
 * PriceLightbulb is zero are revealed whatever the save says.
 */
using System;
using UnityEngine;

namespace PixelCrushers
{
    public class PlayerUpgradesSaver : Saver
    {
        [Serializable]
        public class UpgradeData
        {
            public bool[] purchased;
            public bool[] equipped;
            public bool[] isRevealed;
        }

        public override string RecordData()
        {
            var d = new UpgradeData();

            // Example: with 3 upgrades, each array has 3 slots, and purchased[1] holds
            // upgrades[1].purchased.
            int size = PlayerGlobalData.Instance.upgrades.Length;

            d.purchased = new bool[size];
            d.equipped = new bool[size];
            d.isRevealed = new bool[size];

            for (int i = 0; i < PlayerGlobalData.Instance.upgrades.Length; i++)
            {
                d.purchased[i] = PlayerGlobalData.Instance.upgrades[i].purchased;
                d.equipped[i] = PlayerGlobalData.Instance.upgrades[i].equipped;
                d.isRevealed[i] = PlayerGlobalData.Instance.upgrades[i].isRevealed;
            }
            return SaveSystem.Serialize(d);
        }

        public override void ApplyData(string s)
        {
            var data = SaveSystem.Deserialize<UpgradeData>(s, null);
            if (data == null)
            {
                ResetUpgrades();
            }
            else
            {
                // The loop runs over the current upgrades, so each saved array must have at least
                // that many entries.
                for(int i = 0; i < PlayerGlobalData.Instance.upgrades.Length; i++)
                {
                    PlayerGlobalData.Instance.upgrades[i].purchased = data.purchased[i];
                    PlayerGlobalData.Instance.upgrades[i].equipped = data.equipped[i];
                    PlayerGlobalData.Instance.upgrades[i].isRevealed = data.isRevealed[i];

                    // Free upgrades override the saved value: an upgrade with PriceLightbulb 0 and
                    // a saved isRevealed of false still ends revealed.
                    if (PlayerGlobalData.Instance.upgrades[i].PriceLightbulb == 0)
                    {
                        PlayerGlobalData.Instance.upgrades[i].isRevealed = true;
                    }
                    else
                    {
                        PlayerGlobalData.Instance.upgrades[i].isRevealed = data.isRevealed[i];
                    }
                }
            }
            // Runs after either branch, once every upgrade has its restored or reset flags.
            PlayerGlobalData.Instance.OnUpgradeApplied();
        }

        public void ResetUpgrades()
        {
            Debug.Log("Reset upgrades");
            // A reset clears purchased and equipped for every upgrade and reveals only the free
            // ones.
            for (int i = 0; i < PlayerGlobalData.Instance.upgrades.Length; i++)
            {
                PlayerGlobalData.Instance.upgrades[i].purchased = false;
                PlayerGlobalData.Instance.upgrades[i].equipped = false;
                PlayerGlobalData.Instance.upgrades[i].isRevealed = false;

                if(PlayerGlobalData.Instance.upgrades[i].PriceLightbulb == 0)
                {
                    PlayerGlobalData.Instance.upgrades[i].isRevealed = true;
                }
                else
                {
                    PlayerGlobalData.Instance.upgrades[i].isRevealed = false;
                }

                // Clue upgrades are made visible again; hidden is left as it was for all others.
                if (PlayerGlobalData.Instance.upgrades[i].isClueUpgrade)
                {
                    PlayerGlobalData.Instance.upgrades[i].hidden = false;
                }

            }
            PlayerGlobalData.Instance.OnUpgradeApplied();
        }
        public override void OnRestartGame()
        {
            ResetUpgrades();
        }
    }
}
