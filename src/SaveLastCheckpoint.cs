/*
 * On leaving a neighbourhood, records the checkpoint if one is set, tells zone-exit listeners,
 * saves, and then marks the player as between neighbourhoods.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SaveLastCheckpoint : MonoBehaviour
{
   public string checkpoint = "";

  public void OnExitNeighboorHood()
  {
    // An empty checkpoint keeps the one recorded before, and it is set before SaveData so the save
    // includes it.
    if(!string.IsNullOrEmpty(checkpoint))
        PlayerGlobalData.Instance.lastCheckpoint = checkpoint;

    PlayerGlobalData.Instance.OnZoneExit?.Invoke();
     
    PlayerGlobalData.Instance.SaveData();
    PlayerGlobalData.Instance.PLAYER.isBetweenNeibghs = true;
  }


    


}
