/*
 * Saves LightbulbsManager's eight bulb arrays: a state array and a _track array for each of East,
 * West, North and South. RecordData serializes the manager's arrays in one snapshot. ApplyData
 * hands them back through OnSavedRestored, while a null snapshot or a restart calls
 * OnSaveInitialized instead.
 */
using System;
using UnityEngine;

namespace PixelCrushers
{
    public class LightbulbsSaver : Saver
    {
        public LightbulbsManager manager;
        public PlayerGlobalData _playerGlobalData;

        [Serializable]
        public class LightbulbsSaveData
        {
            public bool[] LightbulbsEast;
            public bool[] LightbulbsEast_track;
            public bool[] LightbulbsWest;
            public bool[] LightbulbsWest_track;
            public bool[] LightbulbsNorth;
            public bool[] LightbulbsNorth_track;
            public bool[] LightbulbsSouth;
            public bool[] LightbulbsSouth_track;
        }

        public override string RecordData()
        {
            // The arrays are serialized straight away, so the returned string reflects their
            // contents at this call.
            var data = new LightbulbsSaveData
            {
                LightbulbsEast = manager.LightbulbsEast,
                LightbulbsEast_track = manager.LightbulbsEast_track,
                LightbulbsWest = manager.LightbulbsWest,
                LightbulbsWest_track = manager.LightbulbsWest_track,
                LightbulbsNorth = manager.LightbulbsNorth,
                LightbulbsNorth_track = manager.LightbulbsNorth_track,
                LightbulbsSouth = manager.LightbulbsSouth,
                LightbulbsSouth_track = manager.LightbulbsSouth_track,
            };
            return SaveSystem.Serialize(data);
        }

        public override void ApplyData(string s)
        {
            var data = SaveSystem.Deserialize<LightbulbsSaveData>(s, null);
            if (data != null)
            {
                // Arguments go in East, North, West, South order, which differs from the field
                // order; any change here must match the parameter order of OnSavedRestored.
                manager.OnSavedRestored(data.LightbulbsEast, data.LightbulbsEast_track,
                    data.LightbulbsNorth, data.LightbulbsNorth_track,
                    data.LightbulbsWest, data.LightbulbsWest_track,
                    data.LightbulbsSouth, data.LightbulbsSouth_track
                    );
            }
            else
            {
                // Same initialization as a restart.
                manager.OnSaveInitialized();
            }
        }

        public override void OnRestartGame()
        {
            manager.OnSaveInitialized();
        }
    }
}
