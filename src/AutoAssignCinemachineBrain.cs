/*
 * Binds a camera brain to the first Cinemachine track of a timeline when that track has none bound
 * yet. Start runs as a coroutine. It may wait some frames, then takes the brain from the global
 * player data or, when that is absent, the first brain found in the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;


public class AutoAssignCinemachineBrain : MonoBehaviour
{
    [SerializeField]
    PlayableDirector director;
    [SerializeField] bool doInstant = true;
    CinemachineBrain brain;

    IEnumerator Start()
    {
        if (!doInstant)
        {
            // Integer Range excludes its maximum, so the wait is 5 to 59 end-of-frame yields, one
            // frame each.
            int wait = UnityEngine.Random.Range(5, 60);
            for (int i = 0; i <  wait; i++)
            {
                yield return new WaitForEndOfFrame();
            }

        }
      
        if (PlayerGlobalData.Instance != null)
        {
            brain = PlayerGlobalData.Instance.PLAYER.cinemachineBrain;
            
        }
        else
        {
            brain = FindObjectOfType<CinemachineBrain>();
        }

       

        if(  (director.playableAsset as TimelineAsset)  != null)
        {
            foreach (TrackAsset trackAsset in (director.playableAsset as TimelineAsset).GetOutputTracks())
            {
                if(trackAsset is CinemachineTrack)
                {
                    // Only the first Cinemachine track is looked at; a brain already bound to it
                    // is left as it is.
                    if((director.GetGenericBinding((UnityEngine.Object)trackAsset) as CinemachineBrain) == null)
                    {                        
                        director.SetGenericBinding((UnityEngine.Object)trackAsset, brain);
                        break;
                    }
                    else
                    {
                        break;
                    }
                   
                    
                }
            }
        }

    }
}
