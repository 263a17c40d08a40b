/*
 * Keeps a screen-space marker pointing at a world target, either over the target or pinned to the
 * screen edge with an arrow when the target is off screen or behind the camera. CamUpdate runs on
 * Cinemachine's camera update event, so the position is computed from the camera after it has
 * moved. Pause and resume from the UI manager set a shared flag that stops CamUpdate and fades the
 * canvas. GetMarkerForQuestEntry picks the target: the entry's location when the player is in the
 * entry's zone, otherwise a waypoint from GetWayPointFromToZone leading toward that zone.
 */
using Cinemachine;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.UIElements;

public class UI_ObjectiveMarker : MonoBehaviour
{
    public float smooth = 10;
    public Vector2 MinMaxScale = Vector2.one;
    public float YRange = .45f;
    
    [ReadOnly]public bool isOnScreen;
    
    public Transform TargetWorldTransform;
    public Transform rotator;
    public Camera MainCam;
    public CanvasGroup targetCanvas;
    public TextMeshProUGUI TMP_distance;
    
    [ReadOnly]public Vector3 tarPos;
    private Vector3 targetPosition;
    private Vector3 screenPos;
    private Vector3 halfScreen;

    public Transform cam;
    [ReadOnly]public float currentDistance;
    [ReadOnly]public float currentLerp;
    public float MaxDistance;
    
    public float margin = 70;
    
    public Animator animator;
    public AnimationCurve scaleCurve;

    public PlayerGlobalData _playerGlobalData;

    private Vector3 screenPosNoZ;
    private Vector3 screenCenterPos;
    private Vector3 norSCP;
    private Vector3 xScreenCP;
    private Vector3 yScreenCP;
    bool _isInPause;

    public CanvasGroup overrideGroupAlpha;
    
    [FoldoutGroup("crossscenes markers")]
    public Transform southToWest;
    [FoldoutGroup("crossscenes markers")]
    public Transform southToEast;
    [FoldoutGroup("crossscenes markers")]
    public Transform eastToSouth;
    [FoldoutGroup("crossscenes markers")]
    public Transform eastToNorth;
    [FoldoutGroup("crossscenes markers")]
    public Transform northToEast;
    [FoldoutGroup("crossscenes markers")]
    public Transform northToWest;
    [FoldoutGroup("crossscenes markers")]
    public Transform westToSouth;
    [FoldoutGroup("crossscenes markers")]
    public Transform westToNorth;
    
    /// <summary>
    /// Returns the waypoint that leads from one town zone toward another. Null is treated as South.
    /// Opposite zones have no direct marker, so the route goes through a neighbour: South to North
    /// uses southToEast, East to West uses eastToSouth, North to South uses northToEast, West to
    /// East uses westToSouth. Any pair not handled, such as the same zone twice, falls back to
    /// southToEast.
    /// </summary>
    public Transform GetWayPointFromToZone(TownZone currentZone, TownZone targetZone)
    {
        if(currentZone == TownZone.Null)
        {
            currentZone = TownZone.South;
        }

        if(currentZone == TownZone.South)
        {
            if (targetZone == TownZone.East)
            {
                return southToEast;
            }
            if (targetZone == TownZone.West)
            {
                return southToWest;
            }
            if (targetZone == TownZone.North)
            {
                return southToEast;
            }
        }
        
        if(currentZone == TownZone.East)
        {
            if (targetZone == TownZone.South)
            {
                return eastToSouth;
            }
            if (targetZone == TownZone.North)
            {
                return eastToNorth;
            }
            if (targetZone == TownZone.West)
            {
                return eastToSouth;
            }
        }
        
        if(currentZone == TownZone.North)
        {
            if (targetZone == TownZone.East)
            {
                return northToEast;
            }
            if (targetZone == TownZone.West)
            {
                return northToWest;
            }
            if (targetZone == TownZone.South)
            {
                return northToEast;
            }
        }
        
        if(currentZone == TownZone.West)
        {
            if (targetZone == TownZone.South)
            {
                return westToSouth;
            }
            if (targetZone == TownZone.North)
            {
                return westToNorth;
            }
            if (targetZone == TownZone.East)
            {
                return westToSouth;
            }
        }

        return southToEast;
    }

    [FoldoutGroup("Quest Data")]
    public QuestMakers[] Quests;

    // Start is called before the first frame update
    public void Start()
    {
        // Subscribed here and removed in OnDestroy; the null check there covers the case where the
        // data or manager is gone first.
        _playerGlobalData.UIMANAGER.OnPause += OnGamePaused;
        _playerGlobalData.UIMANAGER.OnResume += OnGameResumed;
        
        CinemachineCore.CameraUpdatedEvent.AddListener(CamUpdate);
    }

    private void OnDestroy()
    {
        CinemachineCore.CameraUpdatedEvent.RemoveListener(CamUpdate);

        if (_playerGlobalData != null && _playerGlobalData.UIMANAGER != null)
        {
            _playerGlobalData.UIMANAGER.OnPause -= OnGamePaused;
            _playerGlobalData.UIMANAGER.OnResume -= OnGameResumed;
        }
    }

    public void OnGamePaused()
    {
        _isInPause = true;
        
        targetCanvas.DOComplete();
        // SetUpdate(true) runs the fade on unscaled time, so it still plays if the pause sets the
        // time scale to zero.
        targetCanvas.DOFade(0, 0.2f).SetUpdate(true);
    }
    
    public void ForceHide()
    {
        // Sets the pause flag too, so CamUpdate stops writing alpha and the canvas stays at zero
        // until ForceShow or a resume.
        _isInPause = true;
        
        targetCanvas.DOKill();
        targetCanvas.alpha = 0;
    } 
    
    public void OnGameResumed()
    {
        _isInPause = false;
        
        targetCanvas.DOComplete();
        targetCanvas.DOFade(GetAlpha(), 1f).SetUpdate(true);
    }

    public void CamUpdate(CinemachineBrain arg0)
    {
        if(_isInPause)
        {
            return;
        }
        
        if(TargetWorldTransform != null)
        {
            // The alpha is set again below with the distance factor; the later value is the one
            // kept.
            targetCanvas.alpha = GetAlpha();
            
            UpdateMarkerPos();
        
            // This is the squared distance from the camera, so the fade range is in squared units.
            currentDistance = Vector3.SqrMagnitude(TargetWorldTransform.position - cam.position);
            
            // Maps squared distance 0.5 to 0 and 2 to 1, so at 1.25 the marker is half visible and
            // it fades out as the camera gets very close.
            currentLerp = Mathf.InverseLerp(0.5f, 2, currentDistance);
        
            targetCanvas.alpha = (currentLerp * GetAlpha());
            
            UpdateDistanceText();
        }
        else
        {
            targetCanvas.alpha = 0f;
        }

        // This group is hidden during conversations or outside the Game state, separately from the
        // pause fade on targetCanvas.
        if (_playerGlobalData.PLAYER.currentPlayerState == MousePlayerController.PlayerState.inConversation ||
            _playerGlobalData.GAMESTATE != PlayerGlobalData.GameState.Game)
        {
            overrideGroupAlpha.alpha = 0;
        }
        else
        {
            overrideGroupAlpha.alpha = 1;
        }
    }

    void UpdateMarkerPos()
    {
        targetPosition = TargetWorldTransform.position;
        screenPos = MainCam.WorldToScreenPoint(targetPosition);
        
        // A point on the camera plane has no usable projection, so the marker keeps its last
        // position.
        if (Mathf.Approximately(screenPos.z, 0))
        {
            // on the camera plane!
            return;
        }
        
        halfScreen = new Vector3(Screen.width, Screen.height) / 2;
        
        screenPosNoZ = screenPos;
        screenPosNoZ.z = 0;
        screenCenterPos = screenPosNoZ - halfScreen;


        // Behind the camera the projection is mirrored, so the vector is flipped to make the arrow
        // point toward the target's real side.
        if (screenPos.z < 0)
            screenCenterPos *= -1;
        
        
        if (screenPos.z < 0
            || screenPos.x > Screen.width
            || screenPos.x < 0
            || screenPos.y > Screen.height
            || screenPos.y < 0)
        {
            // off screen - calculate the angle
            rotator.gameObject.SetActive(true);
            rotator.rotation = Quaternion.FromToRotation(Vector3.up, screenCenterPos);
            
            norSCP = screenCenterPos.normalized;
            
            // A zero component would make the divisions below divide by zero, so it is replaced
            // with a small value.
            if(norSCP.x == 0)
                norSCP.x = .01f;
            
            if(norSCP.y == 0)
                norSCP.y = .01f;

            // Scales the direction until it meets the vertical edge and the horizontal edge; the
            // shorter one is where the ray leaves the screen. Example: half screen (960,540) and
            // direction (0.6,0.8) give (960,1280) and (405,540), so the second is used and the
            // point is (1365,1080).
            xScreenCP = norSCP * (halfScreen.x / Mathf.Abs(norSCP.x));
            yScreenCP = norSCP * (halfScreen.y / Mathf.Abs(norSCP.y));

            if (xScreenCP.sqrMagnitude < yScreenCP.sqrMagnitude)
            {
                screenPos = halfScreen + xScreenCP;
            }
            else
            {
                screenPos = halfScreen + yScreenCP;
            }
        }
        else
        {
            
            rotator.gameObject.SetActive(false);
            // on screen
        }

        screenPos.z = 0;
    
        // Keeps the marker margin pixels inside the screen, so the example point becomes
        // (1365,1010) with margin 70.
        screenPos.x = Mathf.Clamp(screenPos.x,  (margin), Screen.width - (margin));
        screenPos.y = Mathf.Clamp(screenPos.y, (margin) , Screen.height - (margin));
        
        transform.position = screenPos;
    }

    public Transform GetMarkerForQuestEntry(string quest, int entry, TownZone currentZone)
    {
        // An entry of -1 means no marker.
        if(entry == -1)
        {
            return null;
        }
        
        // Used when no quest name matches; with several matches the last one wins.
        QuestEntryObjectiveMarkers RightEntryObjectiveMarkers = Quests[0].entriesMarkers[0];
        
        
        
        foreach (var v in Quests)
        {
            if(string.Equals(v.quest, quest))
            {
                // Entry 99 stands for the last entry; entries are otherwise counted from 1, so
                // entry 1 reads index 0.
                if (entry == 99)
                {
                    entry = v.entriesMarkers.Length;
                }
                RightEntryObjectiveMarkers = v.entriesMarkers[entry - 1];
            }
        }

        if (RightEntryObjectiveMarkers.zone == TownZone.Null)
        {
            return null;
        }
        
        if(currentZone == RightEntryObjectiveMarkers.zone)
        {
            if(RightEntryObjectiveMarkers.hideInZone)
            {
                return null;
            }
            return RightEntryObjectiveMarkers.loc;
        }

        return GetWayPointFromToZone(currentZone, RightEntryObjectiveMarkers.zone);
    }

    public void UpdateDistanceText()
    {
        float distance = Vector3.SqrMagnitude(TargetWorldTransform.position - _playerGlobalData.PLAYER.transform.position);
        
        // Shows twice the squared distance to the player, rounded: squared distance 12.3 is shown
        // as 25.
        distance *= 2;

        TMP_distance.text = Mathf.RoundToInt(distance).ToString();
    }

    public void Show()
    {
        // Ignored while paused, unlike ForceShow, which clears the pause flag first.
        if(_isInPause)
        {
            return;
        }
        
        targetCanvas.DOComplete();
        targetCanvas.DOFade(GetAlpha(), 1f).SetUpdate(true);
    }
    public void ForceShow()
    {
        _isInPause = false;
        
        targetCanvas.DOComplete();
        targetCanvas.DOFade(GetAlpha(), 1f).SetUpdate(true);
    }

    void Hide()
    {
        targetCanvas.DOComplete();
        targetCanvas.DOFade(0, .5f).SetUpdate(true);
    }

    float GetAlpha()
    {
        // The marker is hidden while the UI manager asks for it or while any minigame is running.
        if(_playerGlobalData.UIMANAGER.hideObjectiveMarker || _playerGlobalData.currentMinigame != null)
        {
            return 0;
        }

        return 1;
    }
}

/// <summary>
/// Links a quest name to its per-entry markers, where array index i holds entry i+1.
/// </summary>
[System.Serializable]
public class QuestMakers
{
    public string quest;
    public QuestEntryObjectiveMarkers[] entriesMarkers;
}
