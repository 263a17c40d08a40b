/*
 * Serves as the single debug options container for SRDebugger, handing its shared instance to
 * SRDebugger's internal options registry when Unity starts the game. Its public methods are debug
 * actions that write to the PlayerGlobalData singleton, act on SpiritBox and WireAnchor objects
 * found in the loaded scenes, or change the Dialogue System Lua variable StoryFlag.
 * Property-change notification goes out through two events: one typed to SROptions and one for
 * INotifyPropertyChanged. The nested attribute classes wrap SRDebugger and ComponentModel
 * attributes under this class's scope.
 */
using System.ComponentModel;
using PixelCrushers.DialogueSystem;
using SRDebugger;
using UnityEngine;

public delegate void SROptionsPropertyChanged(SROptions sender, string propertyName);

public class SROptions : INotifyPropertyChanged
{
    /// <summary>
    /// Static field initializers run before the first static member access, so this never returns
    /// null, even inside OnStartup.
    /// </summary>
    public static SROptions Current
    {
        get { return _current; }
    }

    /// <summary>
    /// Unity calls this automatically at startup, with no scene object needed, so the options are
    /// registered before any debug panel is opened.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    public static void OnStartup()
    {
        SRF.Service.SRServiceManager.GetService<SRDebugger.Internal.InternalOptionsRegistry>().AddOptionContainer(Current);
    }

    private static readonly SROptions _current = new SROptions();


    public event SROptionsPropertyChanged PropertyChanged;

    /// <summary>
    /// Both events get the same name. Each delegate is copied to a local before the null check, so
    /// a handler that unsubscribes between the check and the call cannot cause a null invocation.
    /// </summary>
    public void OnPropertyChanged(string propertyName)
    {
        var changedEvent = PropertyChanged;

        if (changedEvent != null)
        {
            changedEvent(this, propertyName);
        }

        var interfaceChangedEvent = InterfacePropertyChangedEventHandler;

        if (interfaceChangedEvent != null)
        {
            interfaceChangedEvent(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// This private backing event lets the interface event be implemented explicitly, since the
    /// public PropertyChanged already uses a different delegate type.
    /// </summary>
    event PropertyChangedEventHandler InterfacePropertyChangedEventHandler;

    event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
    {
        add { InterfacePropertyChangedEventHandler += value; }
        remove { InterfacePropertyChangedEventHandler -= value; }
    }

    #region Options

    /// <summary>
    /// The Category attribute is attached to this method only.
    /// </summary>
    [Category("Player Powers")]
    public void unlockAllPowers()
    {
        PlayerGlobalData.Instance.upg_mapEast.purchased = true;
        PlayerGlobalData.Instance.upg_mapNorth.purchased = true;
        PlayerGlobalData.Instance.upg_mapWest.purchased = true;
        PlayerGlobalData.Instance.upg_mapSouth.purchased = true;
        PlayerGlobalData.Instance.upg_clue.purchased = true;
        PlayerGlobalData.Instance.upg_photo.purchased = true;
        PlayerGlobalData.Instance.upg_stamps.purchased = true;
        PlayerGlobalData.Instance.upg_radar.purchased = true;
        PlayerGlobalData.Instance.upg_teleport1.purchased = true;
        PlayerGlobalData.Instance.upg_teleport2.purchased = true;
        PlayerGlobalData.Instance.upg_sprint.purchased = true;
        PlayerGlobalData.Instance.upg_golden.purchased = true;
        PlayerGlobalData.Instance.pwr_ElectrickMode = true;
        PlayerGlobalData.Instance.pwr_ElectrickShock = true;
        Debug.Log("Unlock all powers");
    }

    public void unlockAllWires()
    {
        // FindObjectsOfType only returns active objects in loaded scenes, so inactive wires stay
        // locked.
        foreach(WireAnchor wire in GameObject.FindObjectsOfType<WireAnchor>())
        {
            wire.UnlockWire();
        }
    }

    public void unlockAllBoxes()
    {
        foreach (SpiritBox spiritbox in GameObject.FindObjectsOfType<SpiritBox>())
        {
            // The flag is set before the sequence starts so that the sequence sees it.
            spiritbox.debug_instantSpawn = true;
            spiritbox.StartActivationSequence();
        }
    }

    public void WinCurrentMinigame()
    {
       if (PlayerGlobalData.Instance.currentMinigame != null)
        {
            PlayerGlobalData.Instance.currentMinigame.WinMinigame();
        }
    }

    public void MaxEnergy()
    {
        // This goes through CollectEnergy like normal pickups; any upper cap is applied there, not
        // here.
        PlayerGlobalData.Instance.CollectEnergy(999);
    }

    public void Add100Energy()
    {
        PlayerGlobalData.Instance.CollectEnergy(100);
    }


    public void ResetEnergy()
    {
        // A very large negative amount goes through CollectEnergy instead of assigning energy
        // directly.
        PlayerGlobalData.Instance.CollectEnergy(-9999999);
    }


    public void AddLightbulbs()
    {
        PlayerGlobalData.Instance.LIGHTBULBS.CollectNextAvailableLightbulb();
    }

    /// <summary>
    /// A count of zero or less collects nothing; a count of 3 calls the collector three times.
    /// </summary>
    public void AddLightbulbs(int count)
    {
        for (int i = 0; i < count; i++)
        {
            PlayerGlobalData.Instance.LIGHTBULBS.CollectNextAvailableLightbulb();
        }
    }

    public void ProgressStoryFlag()
    {
        // The value is read as an int, changed by one and written back. For example, 4 becomes 5
        // and the log shows "STORY FLAG = [5]".
        int storyFlag = DialogueLua.GetVariable("StoryFlag").AsInt;
        storyFlag += 1;
        DialogueLua.SetVariable("StoryFlag", storyFlag);

        Debug.Log("STORY FLAG = [" + storyFlag.ToString() + "]");
    }

    public void DecrementStoryFlag()
    {
        int storyFlag = DialogueLua.GetVariable("StoryFlag").AsInt;
        // There is no lower bound here, so a value of 0 becomes -1.
        storyFlag -= 1;
        DialogueLua.SetVariable("StoryFlag", storyFlag);

        Debug.Log("STORY FLAG = [" + storyFlag.ToString() + "]");
    }

    /// <summary>
    /// This picks the box with the smallest straight-line distance to the player. Because the
    /// comparison is strict, the earliest box in the array wins a tie, and when no box exists
    /// nothing changes.
    /// </summary>
    public void CompleteKiblins()
    {
        SpiritBox[] spiritBoxes = GameObject.FindObjectsOfType<SpiritBox>();
        float closestDistance = Mathf.Infinity;
        SpiritBox nearestBox = null;

        for (int i = 0; i < spiritBoxes.Length; i++)
        {
            float distanceToPlayer = Vector3.Distance(PlayerGlobalData.Instance.PLAYER.transform.position, spiritBoxes[i].transform.position);
            if (distanceToPlayer < closestDistance)
            {
                closestDistance = distanceToPlayer;
                nearestBox = spiritBoxes[i];
            }
        }
        if (nearestBox != null)
        {
            for (int i = 0; i < nearestBox.linkedSpirits.Length; i++)
            {
                if (nearestBox.linkedSpirits[i].spiritIsComplete == false)
                {
                    nearestBox.linkedSpirits[i].spiritIsComplete = true;
                    nearestBox.linkedSpirits[i]._spiritState = SpiritFragment.SpiritState.Completed;
                    nearestBox.linkedSpirits[i].alreadyTalkedOnce = true;
                    nearestBox.linkedSpirits[i].linkedSlot.Found();
                    nearestBox.linkedSpirits[i].DisableKibblin();
                    // This is called once for each spirit completed, so three incomplete spirits
                    // mean three validations.
                    nearestBox.ValidateSpirit();
                }
            }
        }

    }

    #endregion

    /// <summary>
    /// Nested types take precedence over namespace imports, so [DisplayName] inside SROptions
    /// resolves here rather than to the ComponentModel type.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Method)]
    public sealed class DisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
    {
        public DisplayNameAttribute(string displayName) : base(displayName)
        {
        }
    }

    /// <summary>
    /// The step value is passed unchanged to SRDebugger, and the attribute is limited to
    /// properties.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public sealed class IncrementAttribute : SRDebugger.IncrementAttribute
    {
        public IncrementAttribute(double increment) : base(increment)
        {
        }
    }

    /// <summary>
    /// The min and max bounds are forwarded unchanged to SRDebugger's range attribute.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public sealed class NumberRangeAttribute : SRDebugger.NumberRangeAttribute
    {
        public NumberRangeAttribute(double min, double max) : base(min, max)
        {
        }
    }

    /// <summary>
    /// The priority is forwarded to SRDebugger's ordering, for use on both properties and methods.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Method)]
    public sealed class SortAttribute : SRDebugger.SortAttribute
    {
        public SortAttribute(int priority) : base(priority)
        {
        }
    }
}
