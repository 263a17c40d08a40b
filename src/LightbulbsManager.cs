/*
 * Tracks collectible lightbulbs in four town zones (North, East, West, South), keeping three
 * parallel arrays per zone: found flags, tracking flags that mark a lightbulb whose clue has been
 * revealed, and map pins. Restoring or initializing a save replaces or clears the flags;
 * RefreshPins then recomputes each zone's found counter and sets every pin's visibility.
 * Collecting a lightbulb updates the flags, the counter, Dialogue System Lua variables, the save
 * and achievements, in that order. The clue and auto-collect helpers scan zones in the fixed order
 * South, East, North, West.
 */
using Map.Pins;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;


/// <summary>
/// Per zone, the found, track and pins arrays are indexed together, so index i in each must refer
/// to the same lightbulb and the track and pins arrays must be at least as long as the found array.
/// </summary>
public class LightbulbsManager : MonoBehaviour
{

    /// <summary>
    /// Found flags for the East zone; the array length is the zone's lightbulb count used by the
    /// totals and achievement checks.
    /// </summary>
    [FoldoutGroup("east")]
    public bool[] LightbulbsEast;
    /// <summary>
    /// True for a lightbulb whose clue pin has been switched on and that has not been collected
    /// yet.
    /// </summary>
    [FoldoutGroup("east")]
    public bool[] LightbulbsEast_track;
    /// <summary>
    /// Map pins in the same order as the flag arrays; AlwaysHide on a pin excludes its lightbulb
    /// from clues.
    /// </summary>
    [FoldoutGroup("east")]
    public PinData[] LightbulbsEast_pins;
    /// <summary>
    /// Name of the Lua variable that receives east_found after each collection.
    /// </summary>
    [FoldoutGroup("east")]
    [VariablePopup]
    public string EastFound_Var;

    [FoldoutGroup("west")]
    public bool[] LightbulbsWest;
    [FoldoutGroup("west")]
    public bool[] LightbulbsWest_track;
    [FoldoutGroup("west")]
    public PinData[] LightbulbsWest_pins;
    [FoldoutGroup("west")]
    [VariablePopup]
    public string WestFound_Var;

    [FoldoutGroup("north")]
    public bool[] LightbulbsNorth;
    [FoldoutGroup("north")]
    public bool[] LightbulbsNorth_track;
    [FoldoutGroup("north")]
    public PinData[] LightbulbsNorth_pins;
    [FoldoutGroup("north")]
    [VariablePopup]
    public string NorthFound_Var;

    [FoldoutGroup("south")]
    public bool[] LightbulbsSouth;
    [FoldoutGroup("south")]
    public bool[] LightbulbsSouth_track;
    [FoldoutGroup("south")]
    public PinData[] LightbulbsSouth_pins;
    [FoldoutGroup("south")]
    [VariablePopup]
    public string SouthFound_Var;

    /// <summary>
    /// Cached found counts; they are only correct after RefreshPins or LightbulbCollected has
    /// updated them.
    /// </summary>
    [FoldoutGroup("nums")]
    public int east_found;
    [FoldoutGroup("nums")]
    public int west_found;
    [FoldoutGroup("nums")]
    public int north_found;
    [FoldoutGroup("nums")]
    public int south_found;

    public PlayerGlobalData _manager;
    public UI_Manager UIMANAGER;
    public PixelCrushers.LightbulbsSaver DataSaver;


    /// <summary>
    /// Names of Lua variables that receive the per-zone and total array lengths when the editor
    /// refresh button runs.
    /// </summary>
    [FoldoutGroup("vars"), VariablePopup]
    public string TotalLBs;
    [FoldoutGroup("vars"), VariablePopup]
    public string EastLBs;
    [FoldoutGroup("vars"), VariablePopup]
    public string NorthLBs;
    [FoldoutGroup("vars"), VariablePopup]
    public string SouthLBs;
    [FoldoutGroup("vars"), VariablePopup]
    public string WestLBs;
    #region Editor tools

    /// <summary>
    /// Logs the array lengths and writes them into the Lua variables named above, so the totals
    /// count every entry, including pins marked AlwaysHide.
    /// </summary>
    [Button("Refresh Database")]
    public void TotalLBRefresh()
    {
        Debug.Log("TOTAL LIGHTBULBS = " + TotalGameLightbulbs());
        Debug.Log("EAST LIGHTBULBS = " + LightbulbsEast.Length);
        Debug.Log("NORTH LIGHTBULBS = " + LightbulbsNorth.Length);
        Debug.Log("WEST LIGHTBULBS = " + LightbulbsWest.Length);
        Debug.Log("SOUTH LIGHTBULBS = " + LightbulbsSouth.Length);
        DialogueLua.SetVariable(TotalLBs, TotalGameLightbulbs());
        DialogueLua.SetVariable(EastLBs, LightbulbsEast.Length);
        DialogueLua.SetVariable(NorthLBs, LightbulbsNorth.Length);
        DialogueLua.SetVariable(SouthLBs, LightbulbsSouth.Length);
        DialogueLua.SetVariable(WestLBs, LightbulbsWest.Length);
    }

    #endregion

    #region Utils

    /// <summary>
    /// Sums the cached counters rather than rescanning the arrays.
    /// </summary>
    public int TotalLightbulbsFound()
    {
        return east_found + west_found + north_found + south_found;
    }

    /// <summary>
    /// Counts array entries, not pins, so hidden lightbulbs are included in the game total.
    /// </summary>
    public int TotalGameLightbulbs()
    {
        return LightbulbsEast.Length + LightbulbsNorth.Length + LightbulbsSouth.Length + LightbulbsWest.Length;
    }

    /// <summary>
    /// Returns -1 for any zone value other than the four handled cases.
    /// </summary>
    public int TotalLightbulbForZone(TownZone zone)
    {
        switch (zone)
        {
            case TownZone.North:
                return LightbulbsNorth.Length;
            case TownZone.East:
                return LightbulbsEast.Length;
            case TownZone.West:
                return LightbulbsWest.Length;
            case TownZone.South:
                return LightbulbsSouth.Length;
        }

        return -1;
    }

    /// <summary>
    /// Counts lightbulbs eligible for a clue: not found, pin not AlwaysHide, and not already
    /// tracked. Example: South found [true,false,false], track [false,true,false], no hidden pins
    /// gives 1, only index 2 qualifies.
    /// </summary>
    public int GetRemainingClueNumber()
    {
        int cnt = 0;

        for (int i = 0; i < LightbulbsSouth.Length; i++)
        {
            if (!LightbulbsSouth[i] && !LightbulbsSouth_pins[i].AlwaysHide && !LightbulbsSouth_track[i])
                cnt++;
        }

        for (int i = 0; i < LightbulbsEast.Length; i++)
        {
            if (!LightbulbsEast[i] && !LightbulbsEast_pins[i].AlwaysHide && !LightbulbsEast_track[i])
                cnt++;
        }

        for (int i = 0; i < LightbulbsNorth.Length; i++)
        {
            if (!LightbulbsNorth[i] && !LightbulbsNorth_pins[i].AlwaysHide && !LightbulbsNorth_track[i])
                cnt++;
        }

        for (int i = 0; i < LightbulbsWest.Length; i++)
        {
            if (!LightbulbsWest[i] && !LightbulbsWest_pins[i].AlwaysHide && !LightbulbsWest_track[i])
                cnt++;
        }

        return cnt;
    }



    /// <summary>
    /// Returns the cached counter, or -1 for an unhandled zone.
    /// </summary>
    public int GetLightbulbsFoundForZone(TownZone zone)
    {
        switch (zone)
        {
            case TownZone.North:
                return north_found;
            case TownZone.East:
                return east_found;
            case TownZone.West:
                return west_found;
            case TownZone.South:
                return south_found;
        }

        return -1;
    }

    /// <summary>
    /// Same lookup as the overload above, but the zone comes from _manager.CurrentZone.
    /// </summary>
    public int GetLightbulbsFoundForZone()
    {
        switch (_manager.CurrentZone)
        {
            case TownZone.North:
                return north_found;
            case TownZone.East:
                return east_found;
            case TownZone.West:
                return west_found;
            case TownZone.South:
                return south_found;
        }

        return -1;
    }

    /// <summary>
    /// Builds new arrays sized to the given collectibles and installs them for the zone, so any
    /// previous progress for that zone is discarded and every pin is switched off.
    /// </summary>
    public void EditorRefreshLightbulbsForZone(TownZone zone, LightbulbCollectible[] _lightbulbs)
    {
        var _Found = new bool[_lightbulbs.Length];
        var _Track = new bool[_lightbulbs.Length];
        var _pins = new PinData[_lightbulbs.Length];

        for (int i = 0; i < _Found.Length; i++)
        {
            print($"{_lightbulbs[i].name}");
            _Found[i] = false;
            _Track[i] = false;
            // Pin order is taken from the collectibles array, which fixes the index used
            // everywhere else for this zone.
            _pins[i] = _lightbulbs[i].Pin.PinData;
            SetLightbulbPin(false, _pins[i]);
            print("good");
        }
        SetLightbulbs(zone, _Found);
        SetLightbulbsTrackings(zone, _Track);
        SetLightbulbsPins(zone, _pins);
    }

    #endregion


    public void Start()
    {
    }

    /// <summary>
    /// Saved arrays are assigned by reference and the pin arrays are kept, so the saved arrays must
    /// follow the same order and length as the existing pins.
    /// </summary>
    public void OnSavedRestored(bool[] East, bool[] EastTrack, bool[] North, bool[] NorthTrack,
        bool[] West, bool[] WestTrack, bool[] South, bool[] SouthTrack)
    {
        LightbulbsEast = East;
        LightbulbsEast_track = EastTrack;

        LightbulbsWest = West;
        LightbulbsWest_track = WestTrack;

        LightbulbsNorth = North;
        LightbulbsNorth_track = NorthTrack;

        LightbulbsSouth = South;
        LightbulbsSouth_track = SouthTrack;

        // Counters are rebuilt from the restored flags rather than read from the save.
        east_found = RefreshPins(LightbulbsEast, LightbulbsEast_track, LightbulbsEast_pins);
        west_found = RefreshPins(LightbulbsWest, LightbulbsWest_track, LightbulbsWest_pins);
        north_found = RefreshPins(LightbulbsNorth, LightbulbsNorth_track, LightbulbsNorth_pins);
        south_found = RefreshPins(LightbulbsSouth, LightbulbsSouth_track, LightbulbsSouth_pins);


        // The UI count is refreshed after the counters are rebuilt so it shows the restored
        // totals.
        UIMANAGER.gameView.Lightbulbs.RefreshLightbulbCount();
        // Only the current neighborhood's scene collectibles are marked found; if there is none,
        // counters and pins are still refreshed and only the log differs.
        if (_manager._neighborhoodManager != null)
        {
            var _n = _manager._neighborhoodManager;
            switch (_n.zone)
            {
                case TownZone.North:
                    RefreshNeighbLightbulbs(_n, LightbulbsNorth);
                    break;
                case TownZone.East:
                    RefreshNeighbLightbulbs(_n, LightbulbsEast);
                    break;
                case TownZone.West:
                    RefreshNeighbLightbulbs(_n, LightbulbsWest);
                    break;
                case TownZone.South:
                    RefreshNeighbLightbulbs(_n, LightbulbsSouth);
                    break;
            }

            Debug.Log($"Lightbulb Save restored. Total lightbulbs = {TotalLightbulbsFound()} | current Zone = {_n.zone}");

        }
        else
        {
            Debug.Log("Cant restore LIGHBULBS: NO NEIGHBMANAGER");
        }
    }


    /// <summary>
    /// Clears flags in place, so array lengths stay as they are and the pin arrays keep their
    /// indexes.
    /// </summary>
    public void OnSaveInitialized()
    {
        Debug.Log("Lightbulb Save Initialized");

        for (int i = 0; i < LightbulbsEast.Length; i++)
        {
            LightbulbsEast[i] = false;
            LightbulbsEast_track[i] = false;
        }
        for (int i = 0; i < LightbulbsWest.Length; i++)
        {
            LightbulbsWest[i] = false;
            LightbulbsWest_track[i] = false;
        }
        for (int i = 0; i < LightbulbsNorth.Length; i++)
        {
            LightbulbsNorth[i] = false;
            LightbulbsNorth_track[i] = false;
        }
        for (int i = 0; i < LightbulbsSouth.Length; i++)
        {
            LightbulbsSouth[i] = false;
            LightbulbsSouth_track[i] = false;
        }

        // With all flags cleared each counter comes back 0 and every pin is switched off.
        east_found = RefreshPins(LightbulbsEast, LightbulbsEast_track, LightbulbsEast_pins);
        west_found = RefreshPins(LightbulbsWest, LightbulbsWest_track, LightbulbsWest_pins);
        north_found = RefreshPins(LightbulbsNorth, LightbulbsNorth_track, LightbulbsNorth_pins);
        south_found = RefreshPins(LightbulbsSouth, LightbulbsSouth_track, LightbulbsSouth_pins);

        UIMANAGER.gameView.Lightbulbs.RefreshLightbulbCount();
    }

    /// <summary>
    /// Returns the number of true entries in the found array; a pin is turned on only when its
    /// lightbulb is unfound and tracked, otherwise off. Example: found [true,false,false], track
    /// [false,true,false] returns 1 and turns on only the pin at index 1.
    /// </summary>
    public int RefreshPins(bool[] lightbubs, bool[] track, PinData[] pins)
    {
        int _found = 0;
        for (int i = 0; i < lightbubs.Length; i++)
        {
            if (lightbubs[i])
            {
                _found++;
                SetLightbulbPin(false, pins[i]);
            }
            else
            {
                if (track[i]) 
                    SetLightbulbPin(true, pins[i]);
                else
                    SetLightbulbPin(false, pins[i]);

            }
        }

        return _found;
    }

    /// <summary>
    /// Marks the lightbulb found, clears its tracking and turns its pin off before counting it. No
    /// check is made for an index already found, so a repeat call increments the counter again.
    /// </summary>
    public void LightbulbCollected(int index, TownZone z)
    {
        SetLightbulbs(z, index, true);
        SetLightbulbsTrackings(z, index, false);
        SetLightbulbPin(z, false, index);

        switch (z)
        {
            case TownZone.North:
                north_found++;

                break;
            case TownZone.East:
                east_found++;

                break;
            case TownZone.West:
                west_found++;

                break;
            case TownZone.South:
                south_found++;

                break;
        }

        // The UI is notified before the Lua variables are updated.
        UIMANAGER.gameView.Lightbulbs.GetLightbulb();
        // The literal variable name "Lightbulbs" receives the total across all zones.
        DialogueLua.SetVariable("Lightbulbs", TotalLightbulbsFound());
        DialogueLua.SetVariable(EastFound_Var, east_found);
        DialogueLua.SetVariable(WestFound_Var, west_found);
        DialogueLua.SetVariable(NorthFound_Var, north_found);
        DialogueLua.SetVariable(SouthFound_Var, south_found);

        RefreshLightbulbUpgradeNotif();

        // Saving happens after flags and counters change, so the save includes this collection.
        SaveData();

        _manager.ACHIEVEMENTS.IncrementIntStat(_manager.ACHIEVEMENTS.stat_lightulbs);
        // The comparison is >=, so a zone with an empty array passes this check on any collection.
        if (east_found >= LightbulbsEast.Length)
        {
            _manager.ACHIEVEMENTS.UnlockUniqueAchievement(_manager.ACHIEVEMENTS.ach_lightbulbsEast);
        }
        if (west_found >= LightbulbsWest.Length)
        {
            _manager.ACHIEVEMENTS.UnlockUniqueAchievement(_manager.ACHIEVEMENTS.ach_lightbulbsWest);
        }
        if (north_found >= LightbulbsNorth.Length)
        {
            _manager.ACHIEVEMENTS.UnlockUniqueAchievement(_manager.ACHIEVEMENTS.ach_lightbulbsNorth);
        }
        if (south_found >= LightbulbsSouth.Length)
        {
            _manager.ACHIEVEMENTS.UnlockUniqueAchievement(_manager.ACHIEVEMENTS.ach_lightbulbsSouth);
        }

        if (TotalLightbulbsFound() >= TotalGameLightbulbs())
        {
            _manager.ACHIEVEMENTS.UnlockUniqueAchievement(_manager.ACHIEVEMENTS.ach_lightbulbsAll);
        }
    }

    /// <summary>
    /// Delegates to the global data manager's forced save.
    /// </summary>
    public void SaveData()
    {
        _manager.FORCESave();
    }

    /// <summary>
    /// Uses the same index into zoneLightbulbs as into the flag array, so that list must be in the
    /// same order and at least as long. Unfound entries are left untouched.
    /// </summary>
    void RefreshNeighbLightbulbs(NeighborhoodManager _neighManager, bool[] lightbubs)
    {
        for (int i = 0; i < lightbubs.Length; i++)
        {
            if (lightbubs[i])
            {
                _neighManager.zoneLightbulbs[i].SetFound();
            }
        }

        Debug.Log($"Refreshing {_neighManager.zone.ToString()} Lightbulbs: [{GetLightbulbsFoundForZone(_neighManager.zone)}] / [{TotalLightbulbForZone(_neighManager.zone)}] found");
    }

    /// <summary>
    /// Same eligibility test as GetRemainingClueNumber, stopping at the first match; true exactly
    /// when that count would be above 0.
    /// </summary>
    public bool  CheckIfCluePossible()
    {
       

        for (int i = 0; i < LightbulbsSouth.Length; i++)
        {
            if (!LightbulbsSouth[i] && !LightbulbsSouth_pins[i].AlwaysHide && !LightbulbsSouth_track[i])
                return true;
        }

        for (int i = 0; i < LightbulbsEast.Length; i++)
        {
            if (!LightbulbsEast[i] && !LightbulbsEast_pins[i].AlwaysHide && !LightbulbsEast_track[i])
                return true;
        }

        for (int i = 0; i < LightbulbsNorth.Length; i++)
        {
            if (!LightbulbsNorth[i] && !LightbulbsNorth_pins[i].AlwaysHide && !LightbulbsNorth_track[i])
                return true;
        }

        for (int i = 0; i < LightbulbsWest.Length; i++)
        {
            if (!LightbulbsWest[i] && !LightbulbsWest_pins[i].AlwaysHide && !LightbulbsWest_track[i])
                return true;
        }
        return false;
    }


    /// <summary>
    /// Reveals one clue: the first eligible lightbulb in South, East, North, West order gets its
    /// pin on and its tracking set. If none is eligible it does nothing, so UnlockClue checks
    /// CheckIfCluePossible first.
    /// </summary>
    public void DisplayNextClue()
    {
        PlayerGlobalData.Instance.GetStoryFlag();

        for (int i = 0; i < LightbulbsSouth.Length; i++)
        {
            if (!LightbulbsSouth[i] && !LightbulbsSouth_pins[i].AlwaysHide && !LightbulbsSouth_track[i])
            {
                SetLightbulbPin(true, LightbulbsSouth_pins[i]);
                // Setting tracking keeps this pin on through later RefreshPins calls and excludes
                // it from the next clue search.
                LightbulbsSouth_track[i] = true;
                Debug.Log($"Tracking Lightbulb:{LightbulbsSouth_pins[i].name}");
                return;
            }
        }
        for (int i = 0; i < LightbulbsEast.Length; i++)
        {
            if (!LightbulbsEast[i] && !LightbulbsEast_pins[i].AlwaysHide && !LightbulbsEast_track[i])
            {
                SetLightbulbPin(true, LightbulbsEast_pins[i]);
                LightbulbsEast_track[i] = true;
                Debug.Log($"Tracking Lightbulb:{LightbulbsEast_pins[i].name}");
                return;
            }
        }
        for (int i = 0; i < LightbulbsNorth.Length; i++)
        {
            if (!LightbulbsNorth[i] && !LightbulbsNorth_pins[i].AlwaysHide && !LightbulbsNorth_track[i])
            {
                SetLightbulbPin(true, LightbulbsNorth_pins[i]);
                LightbulbsNorth_track[i] = true;
                Debug.Log($"Tracking Lightbulb:{LightbulbsNorth_pins[i].name}");
                return;
            }
        }
        for (int i = 0; i < LightbulbsWest.Length; i++)
        {
            if (!LightbulbsWest[i] && !LightbulbsWest_pins[i].AlwaysHide && !LightbulbsWest_track[i])
            {
                SetLightbulbPin(true, LightbulbsWest_pins[i]);
                LightbulbsWest_track[i] = true;
                Debug.Log($"Tracking Lightbulb:{LightbulbsWest_pins[i].name}");
                return;
            }
        }
    }

    

    /// <summary>
    /// The quest state is set to Success before any search, whether or not an unfound lightbulb
    /// remains.
    /// </summary>
    public void CollectNextAvailableLightbulb()
    {
        QuestLog.SetQuestState("099.lightbulbs", QuestState.Success);

        // Picks the first unfound lightbulb in South, East, North, West order, ignoring AlwaysHide
        // and tracking, and runs the full collection path for it.
        for (int i = 0; i < LightbulbsSouth.Length; i++)
        {
            if (!LightbulbsSouth[i])
            {
                LightbulbCollected(i, TownZone.South);

                return;
            }
        }
        for (int i = 0; i < LightbulbsEast.Length; i++)
        {
            if (!LightbulbsEast[i])
            {
                LightbulbCollected(i, TownZone.East);
                return;
            }
        }
        for (int i = 0; i < LightbulbsNorth.Length; i++)
        {
            if (!LightbulbsNorth[i])
            {
                LightbulbCollected(i, TownZone.North);
                return;
            }
        }
        for (int i = 0; i < LightbulbsWest.Length; i++)
        {
            if (!LightbulbsWest[i])
            {
                LightbulbCollected(i, TownZone.West);
                return;
            }
        }
    }

    /// <summary>
    /// Sets the pin on or off; lightbulb pins are always made non-interactable and non-selectable.
    /// </summary>
    void SetLightbulbPin(bool onoff, PinData _pinData)
    {
        _pinData.SetState(onoff ? PinData.State.On : PinData.State.Off);
        _pinData.SetInteractable(false);
        _pinData.SetSelectable(false);
    }

    /// <summary>
    /// Looks up the pin by zone and index; an unhandled zone leaves it null and nothing changes.
    /// </summary>
    void SetLightbulbPin(TownZone zone, bool onoff, int index)
    {
        PinData __p = null;

        switch (zone)
        {
            case TownZone.North:
                __p = LightbulbsNorth_pins[index];
                break;
            case TownZone.East:
                __p = LightbulbsEast_pins[index];
                break;
            case TownZone.West:
                __p = LightbulbsWest_pins[index];
                break;
            case TownZone.South:
                __p = LightbulbsSouth_pins[index];
                break;
        }

        if (__p != null)
        {
            __p.SetState(onoff ? PinData.State.On : PinData.State.Off);
            __p.SetInteractable(false);
            __p.SetSelectable(false);
        }
    }

    #region Setters

    /// <summary>
    /// Replaces the zone's array reference; the caller must keep it matched to that zone's track
    /// and pin arrays.
    /// </summary>
    public void SetLightbulbs(TownZone zone, bool[] _lightbulbs)
    {
        switch (zone)
        {
            case TownZone.North:
                LightbulbsNorth = _lightbulbs;
                break;
            case TownZone.East:
                LightbulbsEast = _lightbulbs;
                break;
            case TownZone.West:
                LightbulbsWest = _lightbulbs;
                break;
            case TownZone.South:
                LightbulbsSouth = _lightbulbs;
                break;
        }
    }

    /// <summary>
    /// Writes one flag in place; an index past the array end throws IndexOutOfRangeException.
    /// </summary>
    public void SetLightbulbs(TownZone zone, int index, bool state)
    {
        switch (zone)
        {
            case TownZone.North:
                LightbulbsNorth[index] = state;
                break;
            case TownZone.East:
                LightbulbsEast[index] = state;
                break;
            case TownZone.West:
                LightbulbsWest[index] = state;
                break;
            case TownZone.South:
                LightbulbsSouth[index] = state;
                break;
        }
    }

    /// <summary>
    /// Replaces the zone's tracking array reference, as SetLightbulbs does for found flags.
    /// </summary>
    public void SetLightbulbsTrackings(TownZone zone, bool[] _tracking)
    {
         switch (zone)
        {
            case TownZone.North:
                LightbulbsNorth_track = _tracking;
                break;
            case TownZone.East:
                LightbulbsEast_track = _tracking;
                break;
            case TownZone.West:
                LightbulbsWest_track = _tracking;
                break;
            case TownZone.South:
                LightbulbsSouth_track = _tracking;
                break;
        }
    }
    /// <summary>
    /// Writes one tracking flag in place for the zone.
    /// </summary>
    public void SetLightbulbsTrackings(TownZone zone, int index, bool state)
    {
         switch (zone)
        {
            case TownZone.North:
                LightbulbsNorth_track[index] = state;
                break;
            case TownZone.East:
                LightbulbsEast_track[index] = state;
                break;
            case TownZone.West:
                LightbulbsWest_track[index] = state;
                break;
            case TownZone.South:
                LightbulbsSouth_track[index] = state;
                break;
        }
    }

    /// <summary>
    /// Replaces the zone's pin array, which defines the index order for its found and track arrays.
    /// </summary>
    public void SetLightbulbsPins(TownZone zone, PinData[] pins)
    {
         switch (zone)
        {
            case TownZone.North:
                LightbulbsNorth_pins = pins;
                break;
            case TownZone.East:
                LightbulbsEast_pins = pins;
                break;
            case TownZone.West:
                LightbulbsWest_pins = pins;
                break;
            case TownZone.South:
                LightbulbsSouth_pins = pins;
                break;
        }
    } 

    #endregion

    #region Debug
    /// <summary>
    /// Recomputes counters and pin visibility only; it does not refresh the UI count or write Lua
    /// variables.
    /// </summary>
    [Button("Debug - Force Refresh Pins")]
    public void RefreshPins()
    {
        east_found = RefreshPins(LightbulbsEast, LightbulbsEast_track, LightbulbsEast_pins);
        west_found = RefreshPins(LightbulbsWest, LightbulbsWest_track, LightbulbsWest_pins);
        north_found = RefreshPins(LightbulbsNorth, LightbulbsNorth_track, LightbulbsNorth_pins);
        south_found = RefreshPins(LightbulbsSouth, LightbulbsSouth_track, LightbulbsSouth_pins);
    }


    /// <summary>
    /// Reveals the next clue when one is eligible, otherwise only logs.
    /// </summary>
    [Button("Debug - Unlock clue")]
    public void UnlockClue()
    {
        if (CheckIfCluePossible())
        {
            DisplayNextClue();
        }
        else
        {
            Debug.Log($"NO MORE CLUES DISPO");
        }
    }

    #endregion

    /// <summary>
    /// Shows the upgrade notification when an upgrade is available; nothing here hides it when none
    /// is.
    /// </summary>
    public void RefreshLightbulbUpgradeNotif()
    {
        if(_manager.isUpgradeAvailable())
        {
            UIMANAGER.gameView.lightbulbUpgradeNotification.Show();
        }
    }
}
