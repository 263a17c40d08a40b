/*
 * Saves and restores hat state held on _playerGlobalData.HATS. RecordData serializes the live
 * currentHatData as it stands. ApplyData hands a saved HatData to RestoreHat only when its
 * Unlocked array exists and matches the number of hat prefabs; any other case, and a restart,
 * rebuilds a fresh HatData through ResetUpgrades.
 */
using System;
using UnityEngine;

namespace PixelCrushers
{
    public class HatsSaver : Saver
    {
        public PlayerGlobalData _playerGlobalData;

        [Serializable]
        public class HatData
        {
            public bool[] Unlocked;
            public bool[] TriedOn;
            public int currentEquipped;
        }

        public override string RecordData()
        {
            return SaveSystem.Serialize(_playerGlobalData.HATS.currentHatData);
        }

        public override void ApplyData(string s)
        {
            var data = SaveSystem.Deserialize<HatData>(s, null);
            if (data == null)
            {
                ResetUpgrades();
            }
            else
            {
                if(data.Unlocked == null)
                {
                    ResetUpgrades();
                    return;
                }

                Debug.Log("unlock length= " + data.Unlocked.Length + " prefabs length = " + _playerGlobalData.HATS.hatsPrefabs.Length);
                // Example: a save made with 8 hats, loaded where there are 10 prefabs, fails this
                // check and starts from the default hat set.
                if (data.Unlocked.Length != _playerGlobalData.HATS.hatsPrefabs.Length)
                {
                    //if size is different, reset all
                    ResetUpgrades();
                    return;
                }
                _playerGlobalData.HATS.RestoreHat(data);
            }
        }

        public void ResetUpgrades()
        {
            Debug.Log("Reset hats");
            HatData d = new HatData();
            // One slot per prefab; hatsPrefabs must hold at least one entry, because index 0 is
            // written below.
            int size = _playerGlobalData.HATS.hatsPrefabs.Length;

            d.Unlocked = new bool[size];
            d.TriedOn = new bool[size];
            d.currentEquipped = 0;

            for (int k = 0; k < size; k++)
            {
                d.Unlocked[k] = false;
                d.TriedOn[k] = false;
            }

            // Every hat index listed in initalUnlocks starts unlocked; each must be a valid prefab index.
            for (int j = 0; j < _playerGlobalData.HATS.initalUnlocks.Count; j++)
            {
                d.Unlocked[_playerGlobalData.HATS.initalUnlocks[j]] = true;
            }
            // Hat 0 is always unlocked, tried on and equipped after a reset, whatever
            // initalUnlocks contains.
            d.Unlocked[0] = true;
            d.TriedOn[0] = true;

            _playerGlobalData.HATS.currentHatData = d;
            _playerGlobalData.HATS.ClearHats();
        }
        public override void OnRestartGame()
        {
            ResetUpgrades();
        }
    }
}
