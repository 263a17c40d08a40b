/*
 * Hides a sprite renderer, or the whole GameObject, while the UI manager is in photo mode, and
 * restores the previous state afterward. OnEnable subscribes to the photo events if the global
 * data object already exists. Otherwise Start retries after three seconds. The init flag keeps the
 * handlers from being added twice, and OnDestroy removes them only if they were added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HideInPhotoMode : MonoBehaviour
{
    bool init = false;

    /// <summary>
    /// Visibility remembered at photo entry and reapplied at photo exit.
    /// </summary>
    private bool prevState = true;
    public SpriteRenderer _renderer;

    public bool forceOn;

    public IEnumerator Start()
    {
        yield return new WaitForSeconds(3);

        // Covers objects that were enabled before PlayerGlobalData.Instance existed.
        if (!init)
        {
            PlayerGlobalData.Instance.UIMANAGER.OnPhotoEnter += OnPhotoEnter;
            PlayerGlobalData.Instance.UIMANAGER.OnPhotoExit += OnPhotoExit;
            init = true;
        }
    }

    private void OnEnable()
    {
        if (!init && PlayerGlobalData.Instance != null)
        {
            PlayerGlobalData.Instance.UIMANAGER.OnPhotoEnter += OnPhotoEnter;
            PlayerGlobalData.Instance.UIMANAGER.OnPhotoExit += OnPhotoExit;
            // Stays true after the object is deactivated in OnPhotoEnter, so reactivation does not
            // subscribe again. The subscription remains in place while the object is inactive,
            // which lets OnPhotoExit reactivate it.
            init = true;
        }
    }

    void OnDestroy()
    {
        if (init)
        {
            PlayerGlobalData.Instance.UIMANAGER.OnPhotoEnter -= OnPhotoEnter;
            PlayerGlobalData.Instance.UIMANAGER.OnPhotoExit -= OnPhotoExit;
        }
    }

    void OnPhotoEnter()
    {
        if (_renderer != null)
        {
            prevState = _renderer.enabled;
            _renderer.enabled = false;
        }
        else
        {
            // Without a renderer reference, the whole object is switched off.
            prevState = gameObject.activeSelf;
            gameObject.SetActive(false);
        }
    }

    void OnPhotoExit()
    {
        // forceOn makes the object visible after photo mode even if it was hidden on entry.
        if (forceOn)
            prevState = true;

        if (_renderer != null)
        {
            _renderer.enabled = prevState;
        }
        else
        {
            gameObject.SetActive(prevState);
        }
    }
}
