/*
 * Tracks eight integer game stats locally, mirrors them to the Galaxy stats service and unlocks
 * threshold achievements when a pushed value crosses a limit. IncrementIntStat and AddIntStat read
 * the local value and compute the new one. They push it online only when signed in and the online
 * value is lower, run CheckUnlockAchievementAfterStatUpdate on that pushed value, and then write
 * the local value in every case. Online Set calls only raise storeStatNextFrame, and Update issues
 * one store call on the next frame and then saves player data. Local values start from
 * RestoreStatsFromSave or SetDefaultStats, so increments build on whatever those set.
 */
using UnityEngine;
using Galaxy.Api;
using Sirenix.OdinInspector;
using PixelCrushers;
using PixelCrushers.DialogueSystem;

/// <summary>
/// Unity adds a GalaxyManager to this object if one is missing, but the code reaches it through
/// GalaxyManager.Instance rather than through this object.
/// </summary>
[RequireComponent(typeof(GalaxyManager))]
public class AchievementsManager : MonoBehaviour
{
	/// <summary>
	/// UnlockUniqueAchievement saves through this reference, while OnAchievementStoredOnlineSuccess
	/// saves through PlayerGlobalData.Instance.
	/// </summary>
	public PlayerGlobalData _playerGlobalData;
	
	/// <summary>
	/// Gates only the "already unlocked" log line in UnlockUniqueAchievement.
	/// </summary>
	[SerializeField]
	private bool showAchievementLog;

    /// <summary>
    /// While this is false, every online read, push, unlock and store is skipped, but local stat
    /// values still change.
    /// </summary>
    [FoldoutGroup("GOG")]
    public bool galaxyManagerActive;

	#region keys
	
	#region stats key
	
	/// <summary>
	/// Each stat key serves both as the lookup key in GetCurrentStatFromKey and UpdateCurrentStat
	/// and as the Galaxy stat name. The public string fields can be edited in the inspector, while
	/// the four direction keys are read-only properties.
	/// </summary>
	[FoldoutGroup("Stats key")]
	public string stat_energy = "energy"; 
	[FoldoutGroup("Stats key")]
	public string stat_lightulbs = "lightbulbs"; 
	private string gogStat_eastenergy = "eastenergy";
	[FoldoutGroup("Stats key")]
	public string stat_eastEnergy { get { return gogStat_eastenergy; } }
	
	private string gogStat_northenergy = "northenergy";
	[FoldoutGroup("Stats key")]
	public string stat_northEnergy { get { return gogStat_northenergy; } }
	
	private string gogStat_southenergy = "southenergy";
	[FoldoutGroup("Stats key")]
	public string stat_southEnergy { get { return gogStat_southenergy; } }
	
	private string gogStat_westenergy = "westenergy";
	[FoldoutGroup("Stats key")]
	public string stat_westEnergy { get { return gogStat_westenergy; } }
	
	[FoldoutGroup("Stats key")]
	public string stat_wireboxes = "wireboxes"; 
	[FoldoutGroup("Stats key")]
	public string stat_squeak = "squeak"; 
	
	#endregion
	
	#region achiev key

    /// <summary>
    /// These achievement IDs are fixed in code and exposed read-only through the properties below.
    /// </summary>
    private string gog_ach_lightbublsAll = "lightbulbsall";
    private string gog_ach_lightbulbsEast = "lightbulbseast";
    private string gog_ach_lightbulbsNorth = "lightbulbsnorth";
    private string gog_ach_lightbulbsWest = "lightbulbswest";
    private string gog_ach_lightbulbsSouth = "lightbulbssouth";
    private string gog_ach_shopGolden = "shopgolden";
    private string gog_ach_shopMaps = "shopmaps";
    private string gog_ach_shopPhoto = "shopphoto";
    private string gog_ach_shopTeleport = "shopteleport";
    private string gog_ach_kibblinboxAll = "kibblinboxall";
	
	[FoldoutGroup("achiev id")]
    public string ach_lightbulbsAll { get { return gog_ach_lightbublsAll; } }
	[FoldoutGroup("achiev id")]
    public string ach_lightbulbsEast { get { return gog_ach_lightbulbsEast; } }
	[FoldoutGroup("achiev id")]
    public string ach_lightbulbsNorth { get { return gog_ach_lightbulbsNorth; } }
	[FoldoutGroup("achiev id")]
    public string ach_lightbulbsWest { get { return gog_ach_lightbulbsWest; } }
	[FoldoutGroup("achiev id")]
    public string ach_lightbulbsSouth { get { return gog_ach_lightbulbsSouth; } }
	[FoldoutGroup("achiev id")]
    public string ach_shopGolden { get { return gog_ach_shopGolden; } }
	[FoldoutGroup("achiev id")]
    public string ach_shopMaps { get { return gog_ach_shopMaps; } }
	[FoldoutGroup("achiev id")]
    public string ach_shopPhoto { get { return gog_ach_shopPhoto; } }
	[FoldoutGroup("achiev id")]
    public string ach_shopTeleport { get { return gog_ach_shopTeleport; } }
	[FoldoutGroup("achiev id")]
    public string ach_kibblinboxAll { get { return gog_ach_kibblinboxAll; } }
	
	#endregion
	
	#region default 
	
    /// <summary>
    /// These are serialized public fields, so a value saved in the scene overrides the initializer
    /// shown here.
    /// </summary>
    [FoldoutGroup("achiev id")]
    public string ach_quest001 = "quest001";
    [FoldoutGroup("achiev id")]
    public string ach_quest002 = "quest002";
    [FoldoutGroup("achiev id")]
    public string ach_quest003 = "quest003";
    [FoldoutGroup("achiev id")]
    public string ach_quest004 = "quest004";
    [FoldoutGroup("achiev id")]
    public string ach_quest005 = "quest005";
    [FoldoutGroup("achiev id")]
    public string ach_quest006 = "quest006";
    [FoldoutGroup("achiev id")]
    public string ach_quest007 = "quest007";
    [FoldoutGroup("achiev id")]
    public string ach_quest008 = "quest008";
    [FoldoutGroup("achiev id")]
    public string ach_quest099 = "quest099";
    [FoldoutGroup("achiev id")]
    public string ach_BreakConv = "breakconv";
    [FoldoutGroup("achiev id")]
    public string ach_brokenBox = "brokenbox";
    [FoldoutGroup("achiev id")]
    public string ach_gadx = "gadx";
    [FoldoutGroup("achiev id")]
    public string ach_grilledMouse = "grilledmouse";
    [FoldoutGroup("achiev id")]
    public string ach_plush = "plush";
    [FoldoutGroup("achiev id")]
    public string ach_riddles = "riddles";
    [FoldoutGroup("achiev id")]
    public string ach_sleepKB = "sleepkb";
    [FoldoutGroup("achiev id")]
    public string ach_platinium = "platinium";
	
	/// <summary>
	/// These IDs are unlocked only by CheckUnlockAchievementAfterStatUpdate, once a pushed stat
	/// reaches its threshold.
	/// </summary>
	private string ach_stat_energy050 = "energy050";
	private string ach_stat_energy250 = "energy250";
	private string ach_stat_energy800 = "energy800";
	private string ach_stat_energy1500 = "energy1500";
	private string ach_stat_lightbulbs1 = "lightbulbs1";
	private string ach_stat_lightbulbs10 = "lightbulbs10";
	private string ach_stat_lightbulbs50 = "lightbulbs50";
	private string ach_stat_lightbulbs100 = "lightbulbs100";
	private string ach_stat_wireboxesall = "wireboxesall";
	private string ach_stat_squeak100 = "squeak100";
	private string ach_stat_neighenergynorth = "neighenergynorth";
	private string ach_stat_neighenergyeast = "neighenergyeast";
	private string ach_stat_neighenergywest = "neighenergywest";
	private string ach_stat_neighenergysouth = "neighenergysouth";
	
	#endregion
	
	#endregion
	
	/// <summary>
	/// This is the local copy that every increment builds on. It is updated even when nothing is
	/// pushed online.
	/// </summary>
	[FoldoutGroup("current values")]
	public int current_stat_energy;
	[FoldoutGroup("current values")]
	public int current_stat_lightulbs;
	[FoldoutGroup("current values")]
	public int current_stat_eastEnergy;
	[FoldoutGroup("current values")]
	public int current_stat_northEnergy;
	[FoldoutGroup("current values")]
	public int current_stat_westEnergy;
	[FoldoutGroup("current values")]
	public int current_stat_southEnergy;
	[FoldoutGroup("current values")]
	public int current_stat_wireboxes;
	[FoldoutGroup("current values")]
	public int current_stat_squeak;
	
	// used only for gog!
	private bool storeStatNextFrame;

    

    /// <summary>
    /// Raises the flag that gates all online calls, and nothing in this class clears it.
    /// </summary>
    public void InitGOG()
    {
        galaxyManagerActive = true;
    }       	
	
	#region get/set/add stats
	/// <summary>
	/// Keys are compared with ordinal, case-sensitive string equality, and the first match wins.
	/// The -1 return is the not-found marker that IncrementIntStat and AddIntStat test for.
	/// </summary>
	public int GetCurrentStatFromKey(string key)
	{
		if(key == stat_energy) { return current_stat_energy; }
		if(key == stat_lightulbs) { return current_stat_lightulbs; }
		if(key == stat_eastEnergy) { return current_stat_eastEnergy; }
		if(key == stat_northEnergy) { return current_stat_northEnergy; }
		if(key == stat_westEnergy) { return current_stat_westEnergy; }
		if(key == stat_southEnergy) { return current_stat_southEnergy; }
		if(key == stat_wireboxes) { return current_stat_wireboxes; }
		if(key == stat_squeak) { return current_stat_squeak; }
		
		return -1;
	}
		
	/// <summary>
	/// An unknown key changes nothing. Unlike the getter, every matching branch runs, so two stat
	/// keys edited to the same string would both receive the value.
	/// </summary>
	public void UpdateCurrentStat(string key, int val)
	{
		if(key == stat_energy) { current_stat_energy = val; }
		if(key == stat_lightulbs) { current_stat_lightulbs = val; }
		if(key == stat_eastEnergy) { current_stat_eastEnergy = val; }
		if(key == stat_northEnergy) { current_stat_northEnergy = val; }
		if(key == stat_westEnergy) { current_stat_westEnergy = val; }
		if(key == stat_southEnergy) { current_stat_southEnergy = val; }
		if(key == stat_wireboxes) { current_stat_wireboxes = val; }
		if(key == stat_squeak) { current_stat_squeak = val; }
	}
	
	/// <summary>
	/// Each threshold is tested on its own, so a single jump from 0 to 900 energy requests
	/// energy050, energy250 and energy800 in one call. UnlockUniqueAchievement then skips any
	/// achievement already held online.
	/// </summary>
	public void CheckUnlockAchievementAfterStatUpdate(string stat, int value)
	{
		if(stat == stat_energy)
		{
			if(value >= 50) { UnlockUniqueAchievement(ach_stat_energy050); }
			if(value >= 250) { UnlockUniqueAchievement(ach_stat_energy250); }
			if(value >= 800) { UnlockUniqueAchievement(ach_stat_energy800); }
			if(value >= 1500) { UnlockUniqueAchievement(ach_stat_energy1500); }
		}
		if(stat == stat_lightulbs)
		{
		    if(value >= 1) { UnlockUniqueAchievement(ach_stat_lightbulbs1); }
			if(value >= 10) { UnlockUniqueAchievement(ach_stat_lightbulbs10); }
			if(value >= 50) { UnlockUniqueAchievement(ach_stat_lightbulbs50); }
			if(value >= 100) { UnlockUniqueAchievement(ach_stat_lightbulbs100); }
		}
		if(stat == stat_wireboxes)
		{
			if(value >= 27) { UnlockUniqueAchievement(ach_stat_wireboxesall); }
		}
		if(stat == stat_squeak)
		{
			if(value >= 100) { UnlockUniqueAchievement(ach_stat_squeak100); }
		}
		if(stat == stat_northEnergy)
		{
			if(value >= 500) { UnlockUniqueAchievement(ach_stat_neighenergynorth); }
		}
		if(stat == stat_eastEnergy)
		{
			if(value >= 350) { UnlockUniqueAchievement(ach_stat_neighenergyeast); }
		}
		if(stat == stat_southEnergy)
		{
			if(value >= 200) { UnlockUniqueAchievement(ach_stat_neighenergysouth); }
		}
		if(stat == stat_westEnergy)
		{
			if(value >= 100) { UnlockUniqueAchievement(ach_stat_neighenergywest); }
		}
	}
	
    /// <summary>
    /// Update calls this right after issuing StoreStatsAndAchievements, and it then saves local
    /// player data.
    /// </summary>
    public void OnAchievementStoredOnlineSuccess()
    {
        Debug.Log("**Achievement succesffuly updated online!**");
		
		//save local
		PlayerGlobalData.Instance.SaveData();
    }

	#endregion
	
	#region Unlock achievement
	
	/// <summary>
	/// This works like AddIntStat with an amount of 1. For example, with local 9 and online 9, the
	/// new value is 10, so online is set to 10, a store is flagged and lightbulbs10 is checked. If
	/// online were already 12, nothing would be pushed or checked, but the local value would still
	/// become 10.
	/// </summary>
	public void IncrementIntStat(string key)
	{		
		int currentVal = GetCurrentStatFromKey(key);
		if(currentVal == -1)
		{
            Debug.LogError("stat: " + key + " cannot be found. [STEAMWORKS]");
			return;
		}		
		
        int newVal = currentVal;

        newVal += 1;

        // Online work needs both the active flag and a signed-in session.
        if (galaxyManagerActive && (GalaxyManager.Instance.IsSignedIn(false)))
        {
            int val = GalaxyManager.Instance.StatsAndAchievements.GetStatInt(key);

            Debug.Log("gogVal for " + key + " = " + val + " currentplayer stat = " + newVal);

            // A push happens only when the online value is lower, so this code never lowers an
            // online stat. Achievement checks also run only on a push.
            if (val < newVal)
            {
                GalaxyManager.Instance.StatsAndAchievements.SetStatInt(key, newVal);
                // next frame
                storeStatNextFrame = true;

                CheckUnlockAchievementAfterStatUpdate(key, newVal);
            }
        }
        else
        {
            Debug.Log("Galaxy manager not initialized, skipping achievement update...");
        }

        // The local value is written whatever happened online.
        UpdateCurrentStat(key, newVal);
	}
	
    /// <summary>
    /// Re-runs the wire threshold from the local value without touching the online stat. For
    /// example, a local value of 27 requests wireboxesall.
    /// </summary>
    public void ForceCheckWireAchievement()
    { 
        CheckUnlockAchievementAfterStatUpdate(stat_wireboxes, GetCurrentStatFromKey(stat_wireboxes));

        Debug.Log("wire achievement stat = " + GetCurrentStatFromKey(stat_wireboxes));
    }

    /// <summary>
    /// Follows the same flow as IncrementIntStat with any amount. For example, energy at 40 locally
    /// and online plus 15 gives 55, which is pushed and requests energy050. A negative amount
    /// lowers only the local value, because the online value is then not lower than the new one.
    /// </summary>
    public void AddIntStat(string key, int add)
    {
		int currentVal = GetCurrentStatFromKey(key);
		if(currentVal == -1)
		{
            Debug.LogError("stat: "+key+" cannot be found. [STEAMWORKS]");
			return;
		}
		
		int newVal = currentVal;
		newVal += add;

		if(galaxyManagerActive && (GalaxyManager.Instance.IsSignedIn(false)))
		{
			int val = GalaxyManager.Instance.StatsAndAchievements.GetStatInt(key);	
	
			Debug.Log("gogval for " + key + " = " + val + " currentplayer stat = "+newVal);
			
			if(val < newVal)
			{
				GalaxyManager.Instance.StatsAndAchievements.SetStatInt(key, newVal);
				// next frame
				storeStatNextFrame =  true;
				
				CheckUnlockAchievementAfterStatUpdate(key, newVal);
			}
		}
		else
		{
			Debug.Log("Galaxy manager not initialized, skipping achievement update...");
		}
		
		UpdateCurrentStat(key, newVal);
    }

    /// <summary>
    /// Reads the online unlock state and sets the achievement only when it is not yet held. It
    /// saves local data at once, while the online store waits for the next Update.
    /// </summary>
    public void UnlockUniqueAchievement(string key)
    {
        //this achiv has been deprecated
        if (key == "kibblinbox.all")
        {
            // The dotted key is mapped to the current ID before any online call uses it.
            key = gog_ach_kibblinboxAll;
        }

        if (galaxyManagerActive && (GalaxyManager.Instance.IsSignedIn(false)))
        {
            bool isAchi = GalaxyManager.Instance.StatsAndAchievements.GetAchievement(key);
            if (isAchi == false)
            {
                GalaxyManager.Instance.StatsAndAchievements.SetAchievement(key);
                // next frame
                storeStatNextFrame = true;
                _playerGlobalData.SaveData();

                Debug.Log("Achievement " + key + " UNLOCKED!");
            }
            else
            {
                if (showAchievementLog)
                {
                    Debug.Log("Achievement " + key + " already unlocked");
                }
            }
        }
        else
        {
            Debug.Log("Galaxy manager not initialized, skipping achievement update...");
        }
    }
    #endregion

    #region stats save/load
    /// <summary>
    /// Copies all eight saved stats into the local fields without contacting the service. Online
    /// values catch up only on the next push where they are lower.
    /// </summary>
    public void RestoreStatsFromSave(AchievementProgressSaver.achievementStatsData data)
	{
		//get achievement progress save data

		//eneryg
		current_stat_energy = data.stat_energy;
		
		//lightulbs
		current_stat_lightulbs = data.stat_lightulbs;
		
		//eastEnergy
		current_stat_eastEnergy = data.stat_eastEnergy;

        //northEnergy
        current_stat_northEnergy = data.stat_northEnergy;

        //westEnergy
        current_stat_westEnergy = data.stat_westEnergy;

        //southEnergy
        current_stat_southEnergy = data.stat_southEnergy;

		//wireboxes
		current_stat_wireboxes = data.stat_wireboxes;
		
		//squeak
		current_stat_squeak = data.stat_squeak;
	}
	
    /// <summary>
    /// Zeroes all eight local stats, and leaves online values untouched.
    /// </summary>
    public void SetDefaultStats()
    {
		//eneryg
		current_stat_energy = 0;
		
		//lightulbs
		current_stat_lightulbs = 0;
		
		//eastEnergy
		current_stat_eastEnergy = 0;

        //northEnergy
        current_stat_northEnergy = 0;

        //westEnergy
        current_stat_westEnergy = 0;

        //southEnergy
        current_stat_southEnergy = 0;

		//wireboxes
		current_stat_wireboxes = 0;
		
		//squeak
		current_stat_squeak = 0;
    }

	#endregion   

    /// <summary>
    /// Several Set calls in one frame raise the flag only once, so they share a single store call.
    /// The flag is cleared after the call is issued.
    /// </summary>
    public void Update()
    {
        // cannot be done in fixed update
        if (storeStatNextFrame && galaxyManagerActive)
        {
            GalaxyInstance.Stats().StoreStatsAndAchievements();
            OnAchievementStoredOnlineSuccess();

            storeStatNextFrame = false;
        }
    }
}
