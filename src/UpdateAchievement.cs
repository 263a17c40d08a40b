/*
 * Unlocks the achievement whose key is passed in, through the global achievements object.
 */
using Dreamteck.Splines;
using UnityEngine;

public class UpdateAchievement : MonoBehaviour
{
    public void UnlockAchievement(string key)
    {
        PlayerGlobalData.Instance.ACHIEVEMENTS.UnlockUniqueAchievement(key);
    }
}
