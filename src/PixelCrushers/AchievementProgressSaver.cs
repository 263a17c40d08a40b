/*
 * Bridges the save system and AchievementsManager. RecordData copies the manager's eight
 * current_stat counters into an achievementStatsData snapshot and serializes it, and ApplyData
 * turns a saved string back into that snapshot for RestoreStatsFromSave. When Deserialize returns
 * null, or when the game restarts, the manager falls back to SetDefaultStats, so both paths leave
 * the counters set.
 */
using System;
using UnityEngine;

namespace PixelCrushers
{
    public class AchievementProgressSaver : Saver
    {
        public PlayerGlobalData _playerGlobalData;

        public AchievementsManager manager;

        [Serializable]
        public class achievementStatsData
        {
            public int stat_energy;
            public int stat_lightulbs;

            public int stat_eastEnergy;
            public int stat_northEnergy;
            public int stat_westEnergy;
            public int stat_southEnergy;
            public int stat_wireboxes;
            public int stat_squeak;
        }

        public override string RecordData()
        {
            // Each field is read from its matching manager counter at the moment RecordData is
            // called.
            var data = new achievementStatsData
            {
                stat_energy = manager.current_stat_energy,
                stat_lightulbs = manager.current_stat_lightulbs,

                stat_eastEnergy = manager.current_stat_eastEnergy,
                stat_northEnergy = manager.current_stat_northEnergy,
                stat_westEnergy = manager.current_stat_westEnergy,
                stat_southEnergy = manager.current_stat_southEnergy,
                stat_wireboxes = manager.current_stat_wireboxes,
                stat_squeak = manager.current_stat_squeak,
            };
            return SaveSystem.Serialize(data);
        }

        public override void ApplyData(string s)
        {
            var data = SaveSystem.Deserialize<achievementStatsData>(s, null);
            if (data != null)
            {
                manager.RestoreStatsFromSave(data);
            }
            else
            {
                manager.SetDefaultStats();
            }
        }
        public override void OnRestartGame()
        {
            manager.SetDefaultStats();
        }
    }
}
