/*
 * Holds the player's hat save data and instantiates the equipped hat under HatRootPlayer. Index 0
 * in the Unlocked and TriedOn arrays means no hat: SpawnHat spawns nothing for it, and the unlock
 * routines force it to be unlocked and already tried on. NextHat cycles through unlocked indices
 * and calls SpawnHat. RestoreHat installs loaded data, and UnlockHats marks newly unlocked hats as
 * not yet tried, which drives IsNewHatAvailable. Unlocked, TriedOn and hatsPrefabs are indexed
 * with the same hat index, so their lengths need to agree.
 */
using DarkTonic.MasterAudio;
using PixelCrushers;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class HatsManager : MonoBehaviour
{
    public Transform HatRootPlayer;

    public GameObject currentSpawnedHat;

    public GameObject[] hatsPrefabs;
    public HatsSaver.HatData currentHatData;

    public List<int> initalUnlocks = new List<int> { 0, 1, 2, 3};

    /// <summary>
    /// The hat index whose selection turns DoReverb on.
    /// </summary>
    public int kidiveHat = 3;
    public bool DoReverb = false;

    public bool isShowingHat = true;

    [Button("Next Hat")]
    public void NextHat()
    {
        // Starts at the slot after the equipped hat and wraps to 0 at the end. With Unlocked
        // [T,F,T,F] and hat 2 equipped, slot 3 is locked, the search wraps to 0, and 0 is
        // unlocked, so the result is no hat.
        int NextHatTest = currentHatData.currentEquipped + 1;
        if (NextHatTest >= currentHatData.Unlocked.Length)
        {
            NextHatTest = 0;
        }

        // Checks at most one full lap. If no slot is unlocked, the index returns to its starting
        // slot and that slot is spawned anyway.
        for (int i = 0; i < currentHatData.Unlocked.Length; i++)
        {
            if (currentHatData.Unlocked[NextHatTest] == true)
                break;

            else
            {
                NextHatTest += 1;
                if (NextHatTest >= currentHatData.Unlocked.Length)
                {
                    NextHatTest = 0;
                }
            }
            
        }

        SpawnHat(NextHatTest, HatRootPlayer);
    }

    [Button("Unlock all")]
    public void UnlockAll()
    {
        for (int i = 0; i < currentHatData.Unlocked.Length; i++)
        {
            currentHatData.Unlocked[i] = true;
        }
    }

    [Button("Hide Hat")]
    public void HideHat()
    {
        isShowingHat = false;
        // Deactivates the root rather than destroying the hat, so UnhideHat shows the same
        // instance again.
        HatRootPlayer.gameObject.SetActive(false);
    }

    [Button("UnHide Hat")]
    public void UnhideHat()
    {
        isShowingHat = true;
        HatRootPlayer.gameObject.SetActive(true);
    }

    public void DestroyHat()
    {
        isShowingHat = false;
        // Destroys every child of the hat root but leaves currentSpawnedHat and currentEquipped
        // unchanged.
        foreach (Transform t in HatRootPlayer)
        {
            Destroy(t.gameObject);
        }
    }

    public bool IsNewHatAvailable()
    {
        for (int i = 0; i < currentHatData.Unlocked.Length; i++)
        {
            // True when any unlocked hat, index 0 included, has never been tried on.
            if (currentHatData.Unlocked[i] == true && currentHatData.TriedOn[i] == false)
            {
                return true;
            }
        }
        return false;
    }

    public bool ShowPin()
    {
        // Starts at 1, so wearing no hat never counts. Returns true once any real hat has been
        // tried on.
        for (int i = 1; i < currentHatData.TriedOn.Length; i++)
        {
            if (currentHatData.TriedOn[i] == true)
            {
                return true;
            }
        }
        return false;
    }

    public void UnlockHats(int[] hats)
    {
        for (int i = 0; i < hats.Length; i++)
        {
            // Hats that are already unlocked keep their TriedOn state. Only newly unlocked hats
            // are marked as new.
            if (!currentHatData.Unlocked[hats[i]])
            {
                currentHatData.Unlocked[hats[i]] = true;
                currentHatData.TriedOn[hats[i]] = false;
            }
        }
        currentHatData.Unlocked[0] = true;
        currentHatData.TriedOn[0] = true;
        // Saves once, after all indices in the batch have been applied.
        PlayerGlobalData.Instance.SaveData();
    }

    public void RestoreHat(HatsSaver.HatData data)
    {
        this.currentHatData = data;
        // When the saved choice is 0, nothing is spawned and the hat root's visibility is left as
        // it was.
        if(currentHatData.currentEquipped != 0)
        {
            UnhideHat();
            SpawnHat(currentHatData.currentEquipped, HatRootPlayer);
        }
            
    }


    public void ClearHats()
    {
        // Removes only the tracked instance. Other children of the hat root remain.
        if (currentSpawnedHat != null)
            Destroy(currentSpawnedHat);

        currentSpawnedHat = null;
        currentHatData.currentEquipped = 0;

        DoReverb = false;
    }

    public GameObject GetCurrentHatForCutscene()
    {
        if (!isShowingHat)
            return null;

        // Returns null when the hat is hidden, and also when index 0 is equipped, because then
        // currentSpawnedHat is either cleared or already destroyed.
        return currentSpawnedHat;
    }
    
    public void SpawnHat(int index, Transform parent)
    {
        currentHatData.currentEquipped = index;

        // Destroy is deferred to the end of the frame, so the old hat is still present alongside
        // the new one until then.
        foreach (Transform t in parent)
        {
            Destroy(t.gameObject);
        }

        if (index != 0)
        {
            // The new hat is parented and zeroed locally so that it sits exactly on the given
            // anchor.
            currentSpawnedHat = Instantiate(hatsPrefabs[index], parent);
            currentSpawnedHat.transform.localPosition = Vector3.zero;
            currentSpawnedHat.transform.localRotation = Quaternion.identity;
            // Putting on a hat clears its new status for IsNewHatAvailable.
            currentHatData.TriedOn[index] = true;
            isShowingHat = true;
        }
        else
        {
            isShowingHat = false;
        }

        if (index == kidiveHat)
            DoReverb = true;
        else
            DoReverb = false;
    }


    public void UnlockHatsFailSafe()
    {
        
    }
}
