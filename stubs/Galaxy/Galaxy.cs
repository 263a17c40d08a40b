// Stand-in for the GOG Galaxy SDK (Galaxy.Api) and its GalaxyManager sample: plain stand-in, a sign-in service
// whose stats and achievements are kept in memory (nothing leaves the machine).
using System.Collections.Generic;
using Galaxy.Api;
using UnityEngine;

namespace Galaxy.Api
{
    public static class GalaxyInstance
    {
        static readonly IStats stats = new IStats();
        static GalaxyInstance() { Engine.OnReset += stats.Clear; }
        public static IStats Stats() => stats;
    }

    // Values set since the last store are pending; StoreStatsAndAchievements commits them to the Stored* tables.
    public class IStats
    {
        public readonly Dictionary<string, int> StatsInt = new Dictionary<string, int>();
        public readonly HashSet<string> Achievements = new HashSet<string>();
        public readonly Dictionary<string, int> StoredStatsInt = new Dictionary<string, int>();
        public readonly HashSet<string> StoredAchievements = new HashSet<string>();

        public void StoreStatsAndAchievements()
        {
            foreach (var kv in StatsInt) StoredStatsInt[kv.Key] = kv.Value;
            StoredAchievements.UnionWith(Achievements);
        }

        internal void Clear()
        {
            StatsInt.Clear(); Achievements.Clear(); StoredStatsInt.Clear(); StoredAchievements.Clear();
        }
    }
}

public class StatsAndAchievements
{
    public int GetStatInt(string name) => GalaxyInstance.Stats().StatsInt.TryGetValue(name, out var v) ? v : 0;
    public void SetStatInt(string name, int value) => GalaxyInstance.Stats().StatsInt[name] = value;
    public bool GetAchievement(string name) => GalaxyInstance.Stats().Achievements.Contains(name);
    public void SetAchievement(string name) => GalaxyInstance.Stats().Achievements.Add(name);
}

public class GalaxyManager : MonoBehaviour
{
    public static GalaxyManager Instance { get; private set; }
    // Whether the (absent) Galaxy client reports a signed-in user; the host sets it.
    public bool signedIn = true;
    public readonly StatsAndAchievements StatsAndAchievements = new StatsAndAchievements();

    static GalaxyManager() { Engine.OnReset += () => Instance = null; }
    void Awake() { if (Instance == null || Instance == this) Instance = this; }
    void OnDestroy() { if (Instance == this) Instance = null; }

    public bool IsSignedIn(bool silent = false) => signedIn;
    // The sign-in callback: once the client reports a signed-in user, the scripts beside it start using Galaxy.
    void Start() { if (signedIn) SendMessage("InitGOG", SendMessageOptions.DontRequireReceiver); }
}
