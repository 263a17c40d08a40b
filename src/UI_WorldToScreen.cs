/*
 * Keeps a UI element over a world transform and updates it after each Cinemachine camera update.
 * The element shows only when the target is in front of the camera, inside the viewport, within
 * MaxDistance and not blocked on raycastLayers. When shown, it fades in and eases toward the
 * target's screen position, scaled by a distance curve; otherwise it fades out. The UI manager's
 * pause and resume events fade it and stop updates while paused. Initialize runs only once,
 * however often it is called.
 */
using Cinemachine;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class UI_WorldToScreen : MonoBehaviour
{
    [ReadOnly]
    public bool isOnScreen;
    public float smooth = 10f;
    public Transform TargetWorldTransform;
    Camera MainCam;
    public Vector2 MinMaxScale = Vector2.one;
    public CanvasGroup targetCanvas;

    [ReadOnly]
    public Vector3 tarPos;
    Transform _refTarget;
    [ReadOnly]
    public float currentDistance;
    public float MaxDistance;
    public Animator animator;
    public AnimationCurve scaleCurve;
    public TownZone showInZone;

    bool _isInPause;

    bool initialized;
    PlayerGlobalData _playerGlobalData => PlayerGlobalData.Instance;

    public CanvasGroup rootGroup;


    [BoxGroup("sphere cast")]
    public LayerMask raycastLayers;
    RaycastHit _hit;

    public void Start()
    {
        targetCanvas.alpha = 0;
        Initialize();
    }

    public void Initialize()
    {
        if (initialized) return;
        if (_playerGlobalData == null) return;

        MainCam = _playerGlobalData.cam;
        _playerGlobalData.UIMANAGER.OnPause += OnGamePaused;
        _playerGlobalData.UIMANAGER.OnResume += OnGameResumed;

        _refTarget = MainCam.transform;

        CinemachineCore.CameraUpdatedEvent.AddListener(CamUpdate);

        initialized = true;
    }

    public void OnDestroy()
    {
        _playerGlobalData.UIMANAGER.OnPause -= OnGamePaused;
        _playerGlobalData.UIMANAGER.OnResume -= OnGameResumed;

        CinemachineCore.CameraUpdatedEvent.RemoveListener(CamUpdate);
    }


    public void OnGamePaused()
    {
        _isInPause = true;
        // SetUpdate(true) runs the fade on unscaled time, so it still plays while the game is
        // paused.
        targetCanvas.DOComplete();
        targetCanvas.DOFade(0, 0.2f).SetUpdate(true);
    }
    public void ForceHide()
    {
        // Also sets the pause flag, so camera updates stay ignored until OnGameResumed.
        _isInPause = true;
        targetCanvas.DOKill();
        targetCanvas.alpha = 0;
    }

    public void OnGameResumed()
    {
        _isInPause = false;
        targetCanvas.DOComplete();
        // Alpha restarts at zero on resume and fades in over one second only if the target was
        // visible before the pause.
        targetCanvas.alpha = 0;
        if (isOnScreen)
            targetCanvas.DOFade(1, 1f).SetUpdate(true);
    }

    public void CamUpdate(CinemachineBrain arg0)
    {
        if (_isInPause) return;

        if (!initialized && _playerGlobalData != null)
        {
            Initialize();
            return;
        }

        if (TargetWorldTransform != null)
        {
            currentDistance = Vector3.SqrMagnitude(TargetWorldTransform.position - _refTarget.position);
            Vector3 aux = MainCam.WorldToViewportPoint(TargetWorldTransform.position);
            // The viewport bounds are strict: a target exactly on an edge, or behind the camera (z
            // not above zero), counts as off screen.
            if (aux.z > 0 &&
                aux.x > 0 && aux.x < 1 &&
                aux.y > 0 && aux.y < 1
                && currentDistance < MaxDistance)
            {
                if (!CheckOcclusion())
                {
                    Show();
                    // The lerp factor is smooth times deltaTime, clamped to 1. With smooth 10 at
                    // 60 fps, each update covers about a sixth of the remaining gap.
                    tarPos = Vector3.Lerp(tarPos, MainCam.WorldToScreenPoint(TargetWorldTransform.position, Camera.MonoOrStereoscopicEye.Mono), smooth * Time.deltaTime);
                }
                else
                {
                    Hide();  
                }
            }
            else
            {
                Hide();
            }
        }

        if (isOnScreen && TargetWorldTransform != null)
        {
            transform.position = tarPos;

            // The distance ratio is clamped to 0..1, shaped by the curve, then mapped between
            // MinMaxScale.x and y. With a squared distance of 25 and MaxDistance 100, the curve is
            // read at 0.25.
            transform.localScale = Vector3.one * Mathf.Lerp(MinMaxScale.x, MinMaxScale.y, scaleCurve.Evaluate(Mathf.Clamp01(currentDistance / MaxDistance)));
        }


        // The root group is set every update, even with no target: visible only in the Game state
        // and outside conversations.
        rootGroup.alpha = (_playerGlobalData.PLAYER.currentPlayerState != MousePlayerController.PlayerState.inConversation && _playerGlobalData.GAMESTATE == PlayerGlobalData.GameState.Game) ? 1 : 0;
    }

    private bool CheckOcclusion()
    {
        if (_isInPause) return false; ;
        Vector3 worldDir = MainCam.transform.position - TargetWorldTransform.position;
        // The ray runs from the target back toward the camera over the exact distance between
        // them, ignoring triggers. Any hit on raycastLayers counts as occluded.
        if (Physics.Raycast(new Ray(TargetWorldTransform.position, worldDir.normalized),
         out _hit, worldDir.magnitude, raycastLayers, QueryTriggerInteraction.Ignore))
        {
            return true;
        }
        return false;
    }


    void Show()
    {
        if (_isInPause) return;
        targetCanvas.DOComplete();
        targetCanvas.DOFade(1, 1f).SetUpdate(true);

        // The appear animation plays only on the change from hidden to shown, not on every update
        // while visible.
        if (!isOnScreen && animator != null)
            animator.Play("UI_SpeechBubble_Appear");
        isOnScreen = true;
    }

    void Hide()
    {
        isOnScreen = false;
        targetCanvas.DOComplete();
        targetCanvas.DOFade(0, 0.5f).SetUpdate(true);
    }
}
