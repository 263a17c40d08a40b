/*
 * Relays the LocalizationManager's OnLanguageChanged action to a UnityEvent wired in the
 * Inspector. Without delayed it subscribes in Awake. With delayed it waits delayTime seconds, then
 * waits frame by frame until PlayerGlobalData.Instance exists, and subscribes in Start. init
 * records a successful subscription, so OnDestroy unsubscribes only in that case.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class ListenForLanguageChange : MonoBehaviour
{

    LocalizationManager _loc;
    bool init = false;

    public UnityEvent OnLanguageChanged;
    public bool delayed;
    public float delayTime = 1f;
    void Awake()
    {
        if (delayed) return;
        if (_loc == null) _loc = PlayerGlobalData.Instance.LOCALIZATION;
        if (_loc != null)
        {
            _loc.OnLanguageChanged += refresh;
            init = true;
        }
    }

    private IEnumerator Start()
    {
        if (!init && delayed)
        {
            yield return new WaitForSeconds(delayTime);
            while (PlayerGlobalData.Instance == null)
            {
                yield return null;
            }
            if (_loc == null) _loc = PlayerGlobalData.Instance.LOCALIZATION;
            if (_loc != null && !init)
            {
                _loc.OnLanguageChanged += refresh;
                init = true;
            }
        }
    }

    void OnDestroy()
    {
        if (init) _loc.OnLanguageChanged -= refresh;
    }


    public void refresh()
    {
        OnLanguageChanged?.Invoke();
    }
}
