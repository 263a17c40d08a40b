/*
 * Relays the player's sewer enter and exit events to the scene's UnityEvents, subscribing in Start
 * and unsubscribing on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SewerEvent : MonoBehaviour
{
    public UnityEvent OnEnterSewer;
    public UnityEvent OnExitSewer;
    
    public IEnumerator Start()
    {
        // Events raised during this 3 s wait are not relayed.
        yield return new WaitForSeconds(3);
        PlayerGlobalData.Instance.PLAYER.OnEnterSewer += EnterSewer;
        PlayerGlobalData.Instance.PLAYER.OnExitSewer += ExitSewer;

    }

    public void OnDestroy()
    {
        PlayerGlobalData.Instance.PLAYER.OnEnterSewer -= EnterSewer;
        PlayerGlobalData.Instance.PLAYER.OnExitSewer -= ExitSewer;
    }

    public void EnterSewer()
    {
        OnEnterSewer?.Invoke();
    }

    public void ExitSewer()
    {
        OnExitSewer?.Invoke();
    }
}
