/*
 * Saves a summary of the player's progress as a Saver. RecordData takes zone, energy, happiness,
 * lightbulb count, checkpoint, play time, completion, start state and story flag from
 * PlayerGlobalData, plus the local save time. ApplyData restores only play time and the completion
 * flag, and empty or unreadable data changes neither.
 */
using System;
using PixelCrushers;
using UnityEngine;

public class GameSummarySaver  :Saver
{


    public override string RecordData()
    {
        Data d = new Data();

        d.currentZone = PlayerGlobalData.Instance.CurrentZone;
        d.energy = PlayerGlobalData.Instance.ENERGY;
        d.happiness = PlayerGlobalData.Instance.HAPPINESS;
        d.lightulb = PlayerGlobalData.Instance.LIGHTBULBS.TotalLightbulbsFound();
        // Stored as text in the current culture's default date and time format.
        d.saveTime = DateTime.Now.ToString();
        d.lastCheckpoint = PlayerGlobalData.Instance.lastCheckpoint;

         d.gameComplete = PlayerGlobalData.Instance.hasCompletedGame;
        d.playTime  = PlayerGlobalData.Instance.playTime;
        d.gameStarted = PlayerGlobalData.Instance.hasStarted;

        d.storyFlag = PlayerGlobalData.Instance.GetStoryFlag();

        return SaveSystem.Serialize(d);
    }


    public override void ApplyData(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return;
        }

        Data d = SaveSystem.Deserialize<Data>(s);

        if (d == null)
        {
            return;
        }

        // Only these two fields are read back; the others are written but not reapplied here.
        PlayerGlobalData.Instance.playTime = d.playTime;
        PlayerGlobalData.Instance.hasCompletedGame = d.gameComplete;

    }




    [Serializable]
    public class Data
    {
      public  string saveTime;
    public int energy;
    public   int happiness;
    public int lightulb;
    public TownZone currentZone;
        public string lastCheckpoint;
        public bool gameComplete;
        public float playTime;
        public bool gameStarted;
        public int storyFlag;

    }
}
