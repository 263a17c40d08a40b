/*
 * Holds the scene's neighborhood references and registers itself with PlayerGlobalData. Awake
 * fades in from an overlay. Start waits four frames, disables the zone exit colliders and calls
 * EnterScene, which resumes kibblin tracking and subscribes to pause. EnterSceneLoadDone, called
 * later, plays the zone-name intro when its Lua variable is true and sets a default checkpoint. It
 * also hides the track visual after a delay, hides and restores zone lightbulbs, and measures the
 * distance to the nearest lightbulb.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Map.Pins;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using UnityEngine;


//This class stores important references to the neighborhood, and serves as an ID for things such as the save load system
public class NeighborhoodManager : MonoBehaviour
{
    public string NeighboorhoodName;
    public KibblinSlot TrackedSlot;
    public GameObject TrackVisualPrefab;

    public EnergyCollectibleSpawner EnergySpawner;

    public CollisionEventsListener[] ZoneExitColliders;

    public Transform Checkpoint_default;

    [FoldoutGroup("Music")]
    public bool doMusicHeightVariation = true;

    [FoldoutGroup("Music")]
    public float musicYTreshold = 1.5f;

    public TownZone zone;
    [VariablePopup(false)] public string zoneRevealvar;

    [FoldoutGroup("Lightbulbs")]
    public LightbulbCollectible[] zoneLightbulbs;

    [FoldoutGroup("VFX tracking")]
    public Animator lineAnim;

    [FoldoutGroup("VFX tracking")]
    public ParticleSystem particles;

    public bool AutoStartMusic = true;

    /// <summary>
    /// Collects every LightbulbCollectible in the loaded scenes, inactive ones included, and
    /// numbers them in the order found, so those indices change if that order changes.
    /// </summary>
    [Button("REFRESH LIGHTBULBS")]
    private void refreshLightbulbs()
    {
        zoneLightbulbs = FindObjectsOfType<LightbulbCollectible>(true);
        for (int i = 0; i < zoneLightbulbs.Length; i++)
        {
            zoneLightbulbs[i].INDEX = i;
            zoneLightbulbs[i].Pin = zoneLightbulbs[i].GetComponent<PinRef>();
        }
        LightbulbsManager manager = FindObjectOfType<LightbulbsManager>();
        if (manager != null)
        {
            manager.EditorRefreshLightbulbsForZone(zone, zoneLightbulbs);
        }
    }

    [FoldoutGroup("fade")]
    public GameObject fadeRoot;
    [FoldoutGroup("fade")]
    public bool doFade = true;
    [FoldoutGroup("fade")]
    public CanvasGroup fadeGroup;
    [FoldoutGroup("fade")]
    public float fadeTime = 0.25f;

    [FoldoutGroup("ZoneEnterUI")]
    public CanvasGroup zoneEnterCanvas;
    private bool isZoneNameShowing;
    private Coroutine zoneEnterAnim;

    void Awake()
    {
        if (doFade)
        {
            fadeRoot.gameObject.SetActive(true);
            fadeGroup.alpha = 1;
            // SetUpdate(true) runs the fade on unscaled time, so it still plays while timeScale is
            // 0.
            fadeGroup.DOFade(0, fadeTime).SetUpdate(true).OnComplete(() => { fadeRoot.SetActive(false); });
        }
        else
        {
            fadeRoot.gameObject.SetActive(false);
        }

    }

    //called after all the neighborhood components are loaded
    public IEnumerator Start()
    {
        // EnterScene therefore runs no sooner than four frames after the scene starts.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // Make sure exit colliders are disabled first
        foreach (CollisionEventsListener t in ZoneExitColliders)
        {
            t.gameObject.SetActive(false);
        }
    
        EnterScene();
    }
    
    public void EnterScene()
    {
        //start tracking if tracking was happening in the previous scene
        if (TrackedSlot != null)
        {
            Track(TrackedSlot);
        }
        else
        {
            HideTrackVisual();
        }
        PlayerGlobalData.Instance._neighborhoodManager = this;
        PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.UpdateObjectiveMarkerLoc();
        // Removed again in OnDestroy; each extra EnterScene call adds another subscription.
        PlayerGlobalData.Instance.UIMANAGER.OnPause += OnPauseEnter;
    }
    
    //Called by PlayerGlobalData, this is done to intialize persistent objects consistently upon entering a new scene
    public void EnterSceneLoadDone()
    {
        Debug.Log("enter load");
        // When the reveal variable is true, the intro plays and sets neighbIntroDone at its end;
        // otherwise the flag is reset and the canvas hidden.
        if (DialogueLua.GetVariable(zoneRevealvar).AsBool == true)
        {
            zoneEnterAnim = StartCoroutine(ZoneEnterAnim());
        }
        else
        {
            PlayerGlobalData.Instance.PLAYER.neighbIntroDone = false;
            zoneEnterCanvas.gameObject.SetActive(false);
            PlayerGlobalData.Instance.LIGHTBULBS.RefreshLightbulbUpgradeNotif();
        }
        
        // Only fills in a checkpoint when none is stored, so one already saved is kept.
        if(String.IsNullOrEmpty(PlayerGlobalData.Instance.lastCheckpoint))
        {
            PlayerGlobalData.Instance.lastCheckpoint = Checkpoint_default.gameObject.name;
            Debug.Log("Set checkpoints to" + Checkpoint_default.gameObject.name);
        }
        PlayerGlobalData.Instance.PLAYER.isBetweenNeibghs = false;
    }



    public void TurnOffZoneLightbulbs()
    {
        for (int i = 0; i < zoneLightbulbs.Length; i++)
        {
            // wasVisible lets RestoreZoneLightbulbsOn reactivate only the bulbs that were active;
            // a second call before a restore records false for bulbs already hidden.
            zoneLightbulbs[i].wasVisible = zoneLightbulbs[i].gameObject.activeInHierarchy;
            if (zoneLightbulbs[i].wasVisible)
            {
                zoneLightbulbs[i].gameObject.SetActive(false);
            }
        }
    }

    public void RestoreZoneLightbulbsOn()
    {
        for (int i = 0; i < zoneLightbulbs.Length; i++)
        {
            if (zoneLightbulbs[i].wasVisible)
            {
                zoneLightbulbs[i].gameObject.SetActive(true);
            }
        }
    }

    void OnDestroy()
    {
        PlayerGlobalData.Instance.UIMANAGER.OnPause -= OnPauseEnter;
    }

    /// <summary>
    /// Timeline: 0.5 s wait, fade in over 1.5 s within a 3 s hold, DOComplete forcing full alpha, 1
    /// s fade out, then hide, for 4.5 s in all.
    /// </summary>
    public IEnumerator ZoneEnterAnim()
    {
        isZoneNameShowing = true;
        yield return new WaitForSeconds(0.5f);
        zoneEnterCanvas.alpha = 0;
        zoneEnterCanvas.gameObject.SetActive(true);
        zoneEnterCanvas.DOFade(1, 1.5f);
        yield return new WaitForSeconds(3);
        zoneEnterCanvas.DOComplete();
        zoneEnterCanvas.DOFade(0, 1);
        yield return new WaitForSeconds(1);
        zoneEnterCanvas.gameObject.SetActive(false);
        isZoneNameShowing = false;
        PlayerGlobalData.Instance.PLAYER.neighbIntroDone = true;
    }

    /// <summary>
    /// Cutting the intro short leaves isZoneNameShowing true and neighbIntroDone unset.
    /// </summary>
    public void OnPauseEnter()
    {
        if (isZoneNameShowing)
        {
            zoneEnterCanvas.DOKill();
            StopCoroutine(zoneEnterAnim);
            zoneEnterCanvas.gameObject.SetActive(false);
        }
    }
    
    //called before leaving a scene, and before saving the game
    public void ExitScene()
    {
        HideTrackVisual();
    }

    
    //Followers
    public void Track(KibblinSlot target)
    {
        // The visual's position is copied once here; target and its LinkedKibblin must be
        // non-null.
        TrackedSlot = target;
        TrackVisualPrefab.transform.position = target.LinkedKibblin.transform.position;
        ShowTrackVisual();
    }

    public void Untrack()
    {
        if (TrackedSlot != null)
        {
            // Unlike TrackSlotFound, this also tells the slot to stop tracking.
            TrackedSlot.Untrack();
        }
        TrackedSlot = null;
        HideTrackVisual();
    }

    public void TrackSlotFound()
    {
        TrackedSlot = null;
        HideTrackVisual();
    }


    public void HideTrackVisual()
    {
        particles.Stop();
        lineAnim.Play("Stop");
        // The 3.5 s delay leaves time for the line's "Stop" animation before the object is hidden;
        // a ShowTrackVisual within that window cancels it.
        Invoke("DelayedDisable", 3.5f);
    }

    void DelayedDisable()
    {
        TrackVisualPrefab.gameObject.SetActive(false);
    }
    

    public void ShowTrackVisual()
    {
        CancelInvoke("DelayedDisable");
        // Stopping before Play restarts the particles from the beginning.
        particles.Stop();
        TrackVisualPrefab.gameObject.SetActive(true);
        particles.Play();
        lineAnim.Play("Start");
    }
    
    #region Localization

    public string GetLocalizedName()
    {
        return NeighboorhoodName;
    }

    #endregion

    /// <summary>
    /// Returns a squared distance, for example 9 for a bulb 3 units away, or Mathf.Infinity when no
    /// bulb qualifies. A bulb counts only if it is not found and is either not hidden or in a pot.
    /// </summary>
    public float GetClosestLightbulbDistance()
    {
        float shortestDist = Mathf.Infinity;
        for (int i = 0; i < zoneLightbulbs.Length; i++)
        {
            if (!zoneLightbulbs[i].hasBeenFound)
            {
                if (!zoneLightbulbs[i].isHidden || zoneLightbulbs[i].isInPot)
                {
                    float dist = Vector3.SqrMagnitude(zoneLightbulbs[i].transform.position - PlayerGlobalData.Instance.PLAYER.transform.position);
                    if (dist < shortestDist)
                    {
                        shortestDist = dist;
                    }
                }
            }
        }
        return shortestDist;
    }
}
