/*
 * Drives the player mouse on top of BasicWalkerController. Each frame Update reads input through
 * Inputs, steers the camera, advances the wire ride and times electric mode. The base mover asks
 * CalculateMovementDirection for a direction, and that call also runs MouseUpdate's ground probes
 * for ledges, trellises and footstep material. currentPlayerState (Normal, inWire, inConversation,
 * hanging) and OVERRIDEMOVEMENT gate almost every action; BLOCKCONTROLS sets OVERRIDEMOVEMENT and
 * makes the rigidbody kinematic until RETURNCONTROLS or RETURNCONTROLSDIALOGUE runs. Ledge climbs,
 * quick jumps, trellis steps and fall catches are coroutines or snaps that move the transform
 * directly. Wire travel hands the position to a spline follower whose end events start the exit
 * path, and tagged trigger colliders feed prompts, camera zones and the usable selector.
 */
using System;
using System.Collections;
using Cinemachine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using Dreamteck.Splines;
using InControl;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
public class MousePlayerController : BasicWalkerController
{
    //components
    MouseCameraController cameraControls;
    
    /// <summary>
    /// Movement vector rebuilt on every CalculateMovementDirection call and zeroed by
    /// BLOCKCONTROLS. It is kept at length at most 1 before the mover scales it by speed.
    /// </summary>
    Vector3 _direction;
    /// <summary>
    /// Camera-relative input direction, copied before a wall climb replaces _direction with the
    /// climb result.
    /// </summary>
    public Vector3 _inputDirection;
    /// <summary>
    /// Stick input after the deadzone and after the halving applied while climbing. Its magnitude
    /// gates the quick-jump push timer, the vine push timer and camera recentering.
    /// </summary>
    Vector2 _inputScreenDirection;

    /// <summary>
    /// Visual root rotated on its own, apart from the physics transform. Ledge, wall and fall-catch
    /// probes all aim along its forward and right axes.
    /// </summary>
    public Transform modelRoot;
    public TurnTowardControllerVelocity ForwardHelper;
    public TurnTowardControllerVelocity _VelocityTurner;

    public Transform zoneDetectionObject;

    /// <summary>
    /// Shared game-wide data: game state, UI manager, upgrades, powers, current neighborhood and
    /// vibration helpers.
    /// </summary>
    [SerializeField]private PlayerGlobalData _playerGlobalData;
    Rigidbody rigibody;

    #region States


    /// <summary>
    /// High-level mode. Normal allows walking, climbing and powers, inWire hands movement to the
    /// spline follower, inConversation returns a zero direction, and hanging is the ledge hold
    /// after a fall catch.
    /// </summary>
    public enum PlayerState
    {
        Normal,
        inWire,
        inConversation,
        hanging
    }

    public PlayerState currentPlayerState;

    /// <summary>
    /// Extra factor included in every movementSpeed recompute. For example, with initSpeed 1 and a
    /// value of 0.5, walking speed becomes 0.5.
    /// </summary>
    public float MinigameOverrideSpeed = 1f;



    [Title("Shock Powers")]
    [FoldoutGroup("shock power")]public bool canShock = true;
    [FoldoutGroup("shock power")]public float ShockMeleeCooldown = 0.1f;
    [FoldoutGroup("shock power")]public LayerMask ShockablePropsLayers;
    [FoldoutGroup("shock power")]public float ShockMeleeRadius;
    
    [FoldoutGroup("electrick mode")]public bool ElectrickMode;
    [FoldoutGroup("electrick mode")]public bool Layer;
    /// <summary>
    /// Layer index toggled against layer 11 and against the mover's ground sensor mask when
    /// electric mode starts and ends.
    /// </summary>
    [FoldoutGroup("electrick mode")]private int eletrickWallsCollisionLayers = 7;
    /// <summary>
    /// Electric mode lasts elecModeTime seconds, or elecModeTimeUpgraded seconds once upg_sprint is
    /// purchased. Update compares _currentElecModeTime against the right limit.
    /// </summary>
    [FoldoutGroup("electrick mode")] public float elecModeTime = 1.5f;
    [FoldoutGroup("electrick mode")] public float elecModeTimeUpgraded = 4f;
    /// <summary>
    /// Reloaded into currentElecModeCooldown on entry to electric mode, but only counted down while
    /// the mode is off. A new entry is therefore allowed elecModeCooldown seconds after the exit.
    /// </summary>
    [FoldoutGroup("electrick mode")] private float elecModeCooldown = 2.5f;
    [FoldoutGroup("electrick mode")] private float _currentElecModeTime;
    [FoldoutGroup("electrick mode")] private float currentElecModeCooldown;
    [FoldoutGroup("electrick mode")] public AnimationCurve curve_ExitElecMode;
    [FoldoutGroup("electrick mode")] public AnimationCurve curve_PowerCooldownUp;

    [FoldoutGroup("Sprint")] public bool isInBoost = false;
    [FoldoutGroup("Sprint")] public GameObject VFX_PrefabAutoshock;
    [FoldoutGroup("Sprint")] public float SprintSpeedMultiplier = 1.5f;
    /// <summary>
    /// Speed factor applied while boosting without the sprint upgrade; SprintSpeedMultiplier
    /// applies once it is purchased.
    /// </summary>
    private float DefaultSprintMultiplier = 1.1f;
    [FoldoutGroup("Sprint")] public float SprintTime = 1.5f;
    [FoldoutGroup("Sprint")] public float SprintShockRadius = 2f;
    /// <summary>
    /// Bounds in seconds, x as minimum and y as maximum, of the random wait between auto-shock
    /// pulses during a sprint.
    /// </summary>
    [FoldoutGroup("Sprint")] public Vector2 SprintShockFrequency = new Vector2(.1f, .5f);
    /// <summary>
    /// Current sprint speed factor: 1 normally, and set by StartSprint and EndSprint. Every speed
    /// recompute multiplies by it.
    /// </summary>
    private float _currentSprintSpeedMult = 1f;

    [HideInInspector]public WireMeshEffect _nearestWireMesh;

    [FoldoutGroup("Navigation")] public bool AutoClimbMode;
    [FoldoutGroup("Navigation")] public float fallHeight = 4f;
    [FoldoutGroup("Navigation")] public float smallFallHeight = 0.3f;
    [FoldoutGroup("Navigation")] public float fallStopTime = 0.5f;
    [FoldoutGroup("Navigation")] public AnimationCurve fallImpactCamCurve;

    //NAV  
    [FoldoutGroup("Navigation")]public float MaxLedgeAngle = 10f;
    [FoldoutGroup("Navigation")]public Vector2 AutoJumpRayStartOffset = new Vector2(0f, 0f);
    
    [FoldoutGroup("Navigation")]public bool canClimbLedges;
    [FoldoutGroup("Navigation")]public bool isLedgeFound = false;
    [FoldoutGroup("Navigation")]Vector3 targetLedge;
    [FoldoutGroup("Navigation")]float groundHeight;
    [FoldoutGroup("Navigation")]public bool isCrouching;
    [FoldoutGroup("Navigation")]public LayerMask PlayerLayer;
    [FoldoutGroup("Navigation")]public float initSpeed;
    [FoldoutGroup("Navigation")]public float crouchSpeed;
    private float sewerSpeed = .45f;
    public bool isInSewers = false;
    
    
    
    [FoldoutGroup("FallCatch")]public LayerMask FallDetectionLayers;
    
    /// <summary>
    /// Scratch outputs filled when the gizmo drawer runs the fall-catch cast in the editor.
    /// </summary>
    private Vector3 _newLedgePos = Vector3.zero;
    private Vector3 _newLedgeNm = Vector3.zero;
    [FoldoutGroup("FallCatch")]public Vector3 FallCatchClimbOffset;
    [FoldoutGroup("FallCatch")]public float FallCatchHeight = 1f;
    [FoldoutGroup("FallCatch")][SerializeField]private bool ShowFallCatchGizmos;
    /// <summary>
    /// Forward shift of the fall-catch capsule, so the cast starts just past the model's front
    /// edge.
    /// </summary>
    private float fallCatchOffset = 0.035f;
    [FoldoutGroup("FallCatch")]public float fallCatchGrabOffset = 0.0139f;
    /// <summary>
    /// One-slot buffer for the drop probe below a caught ledge; RaycastNonAlloc writes at most one
    /// hit into it.
    /// </summary>
    RaycastHit[] _fallDistHit = new RaycastHit[1];

    /// <summary>
    /// Cleared while hanging, in electric mode and for short delays after drops or trellis exits,
    /// so the ground-lost event does not start a catch then.
    /// </summary>
    private bool _canDetectFall = true;


    [FoldoutGroup("WallClimb")]RaycastHit WallClimbHit;
    
    [FoldoutGroup("WallClimb")]RaycastHit WallClimbPredictionHit;
    [FoldoutGroup("WallClimb")]RaycastHit[] _wallExitHits;
    [FoldoutGroup("WallClimb")]public LayerMask ClimbingLayer;
    [Title("Wall Climb")]
    [FoldoutGroup("WallClimb")]public float WallClimbTime = 1f;
    [FoldoutGroup("WallClimb")]public bool WallClimbFound = true;
    [FoldoutGroup("WallClimb")]public float WallClimbDetection = .1f;
    /// <summary>
    /// Seconds the player must push into a trellis in AutoClimbMode before a climb starts without
    /// pressing Interact.
    /// </summary>
    private float vineClimbTimeToPush = .33f;
    [FoldoutGroup("WallClimb")]public float VineClimbOffset = 0.04f;
    [FoldoutGroup("WallClimb")]public float VineClimbOffsetY = 0.5f;
    /// <summary>
    /// One trellis step moves trellisTravelDist in trellisTravelTime seconds, and the blocking
    /// probe looks twice that distance ahead.
    /// </summary>
    [FoldoutGroup("WallClimb")]public float trellisTravelDist = .05f;
    [FoldoutGroup("WallClimb")]public float trellisTravelTime = .3f;
    Vector3 trellisTarget;
    [FoldoutGroup("WallClimb")]public float VineClimbStartOffset;
    [FoldoutGroup("WallClimb")]public float WallClimbExitTopOffset;
    public bool canMoveTrellis = true;

    
    [Title("Wire")]
    [FoldoutGroup("Wire")]public bool isInWire;

    /// <summary>
    /// True between the exit box animation starting and ExitWireSucess. While set, Update stops
    /// steering the follower and OnWireEndReached ignores repeat calls.
    /// </summary>
    [FoldoutGroup("Wire")] private bool isInExitSequence;
    
    [FoldoutGroup("Wire")]public WireAnchor currentWireAnchor;
    [FoldoutGroup("Wire")]public WireAnchor TargetWireAnchor;
    [FoldoutGroup("Wire")]public SplineComputer currentWire;
    [FoldoutGroup("Wire")]public float WireStartPercent = 0;

    /// <summary>
    /// Follower position on the wire as a 0..1 fraction, copied from the follower each frame while
    /// riding.
    /// </summary>
    [FoldoutGroup("Wire")]public float WireCurrentPercent;
    [FoldoutGroup("Wire")]public float WireMoveSpeed;
    [HideInInspector] public SplineFollower EletrikSplineFollower;
    
    [FoldoutGroup("Wire")]public ShaderSetGlobals_WirePosition shaderWirePos;

    //UI
    [Title("UI")]UI_Manager _uiManager;
    /// <summary>
    /// Last distance reported by the neighborhood manager; 2 or less lights the radar indicator.
    /// </summary>
    [FoldoutGroup("Visuals")][ReadOnly]public float closestLightbulbDist = float.PositiveInfinity;
  
    //visual
    [Title("Misc")]
    [FoldoutGroup("Visuals")]public Transform BONE_Head;
    [FoldoutGroup("Visuals")]Material MAT_main;
    [FoldoutGroup("Visuals")]Material MAT_furA;
    [FoldoutGroup("Visuals")]Material MAT_furB;
    [FoldoutGroup("Visuals")]Material MAT_furC;

    [FoldoutGroup("Visuals")]public GameObject VIZ_Electrik;
    [FoldoutGroup("Visuals")]public GameObject VIZ_ShockSingle;
    [FoldoutGroup("Visuals")]public GameObject VIZ_ShockCharged;
    [FoldoutGroup("Visuals")]public GameObject VIZ_RunStop;
    [FoldoutGroup("Visuals")]public GameObject VIZ_AutoShockFX;
    [FoldoutGroup("Visuals")]public GameObject VIZ_EnterWireFx;
    [FoldoutGroup("Visuals")]public GameObject VIZ_EnterWireAttractor;
    [FoldoutGroup("Visuals")]public GameObject[] VIZ_Whiskers;
    /// <summary>
    /// Cached property ID for _HitGlow, so CollectEnergy does not look the name up on every tween.
    /// </summary>
    [FoldoutGroup("Visuals")]int shader_HitGlow;
    
    [FoldoutGroup("Visuals")]public SkinnedMeshRenderer MouseSkinnedMesh;
    [FoldoutGroup("Visuals")]public SkinnedMeshRenderer MouseFurA;
    [FoldoutGroup("Visuals")]public SkinnedMeshRenderer MouseFurB;
    [FoldoutGroup("Visuals")]public SkinnedMeshRenderer MouseFurC;
    [FoldoutGroup("Visuals")]public Light VIZ_mouseLight;

    [FoldoutGroup("Visuals")]public GameObject VIZ_LumionCallFx;
    
    
    [HideInInspector]public bool isWaitingForLumionAnswer;

    
    [FoldoutGroup("Visuals")]public Texture2D TEX_mousePower;
    [FoldoutGroup("Visuals")]public Texture2D TEX_mouseNoPowers;
    
    [FoldoutGroup("Visuals")]public GameObject VIZ_lightbulbtrackFX;
    [FoldoutGroup("Visuals")]public PlayableDirector TL_teleport;
    [FoldoutGroup("Visuals")]public PlayableDirector TL_teleportDone;
    
    [FoldoutGroup("Visuals")]public GameObject FX_PowerCooldown;
    
    [FoldoutGroup("Visuals")]
    [ColorUsage(true,true)]public Color MouseElectrickColor;
    [FoldoutGroup("Visuals")]
    [ColorUsage(true,true)]public Color WhiskerColor_Power;
    [FoldoutGroup("Visuals")]
    [ColorUsage(true,true)]public Color MouseGuardianColor;
    [FoldoutGroup("Visuals")]
    [ColorUsage(true,true)]public Color WhiskerColor_Guardian;
    public Cinemachine.CinemachineBrain cinemachineBrain;

    //ElecPowerViz
    [FoldoutGroup("ElecPowerViz")]public Material[] Mat_Body;
    [FoldoutGroup("ElecPowerViz")]public Material Mat_Fur;
    [FoldoutGroup("ElecPowerViz")]public Material[] Mat_Pwr_Body;
    [FoldoutGroup("ElecPowerViz")]public Material Mat_Pwr_Fur;

    
    [FoldoutGroup("ElecPowerViz")]public ParticleSystem VIZ_Pwr_Fx;
    [FoldoutGroup("ElecPowerViz")]public TrailRenderer VIZ_Pwr_Trail;

    [PixelCrushers.DialogueSystem.VariablePopup] public string KibblinFollowingVar;

    /// <summary>
    /// Scale of the wire effect saved in Setup and restored on each EnterWire.
    /// </summary>
    private Vector3 VIZ_ElectrikInitScale;
    [HideInInspector] public float ModelPlayerAngleDiff;

    public PixelCrushers.DialogueSystem.ProximitySelector selector;

    //cameras
    [HideInInspector] public CinemachineFreeLook CurrentCam;
    [HideInInspector] public Transform _camera;
    [FoldoutGroup("Cameras")] public CinemachineFreeLook playerCam;
    [FoldoutGroup("Cameras")] public CinemachineFreeLook crouchCam;
    [FoldoutGroup("Cameras")] public CinemachineFreeLook tunnelCam;
    [FoldoutGroup("Cameras")] public CinemachineFreeLook vineClimbCam;
    [FoldoutGroup("Cameras")] public CinemachineFreeLook defaultDialogueCam;
    [FoldoutGroup("Cameras")] public CinemachineFreeLook sewerCam;
    [FoldoutGroup("Cameras")] public Transform CamLookUp;
    /// <summary>
    /// Value of the previous frame's strong-stick test, so recentering only toggles after two
    /// frames agree.
    /// </summary>
    private bool _autoRencenterCam;
    /// <summary>
    /// Camera of the zone the player is currently inside. It is hidden when another zone is entered
    /// or when the zone is left.
    /// </summary>
    private AutoAssignCameraPlayerTarget zoneCamera;
    private Transform defaultLookAtTarget;

    public GameObject BlobShadow;

    [Title("Interactables")] public EletrickTarget nearestInteractable;

    [Title("Spirit Help")]
    [FoldoutGroup("Spirit Help")][ConversationPopup] public string LumionHelp_dialogue;
    [FoldoutGroup("Spirit Help")] public Transform LumionHelp_actor;
    [FoldoutGroup("Spirit Help")] public SceneFogAnim sceneFog;
    [FoldoutGroup("Spirit Help")] public CinemachineVirtualCamera LumionCam;
    [FoldoutGroup("Spirit Help")][ConversationPopup] public string Narrator_dialogue;

    /// <summary>
    /// Gravity captured in Setup. DropFallCatch raises gravity to 1.5 times this value, and
    /// OnMouseLanded restores it.
    /// </summary>
    private float initGravity;
    public TextMeshProUGUI debug_txt_coords;
    public AudioSource eletrickSource;

    private int currentTP;
    public Vector3 _lastDirection;
    public bool isBetweenNeibghs;
    private Tween speedTween;
    public bool isInTeleportSequence;
    private bool isPlayerModelHiddenFromCutscene;
    private bool currentModelIsNoPower;

    #endregion

    
    #region Inputs
    [Title("Input")]
    float _horizontalInput;
    float _verticalInput;
    /// <summary>
    /// Camera axis input saved by OnPause and written back by OnResume.
    /// </summary>
    Vector2 InputBeforePause = Vector2.zero;
    
    /// <summary>
    /// Threshold used for both the move stick (weighted sum) and the horizontal look axis.
    /// </summary>
    [RangeAttribute(0f,1f)]public float deadzone = 0.25f;
    
    [HideInInspector]public CharacterActionsSet PlayerInputs;
    [HideInInspector]public CheatsActionsSet CheatsInputs;

    /// <summary>
    /// True while RecenterSeq runs and for one frame after it, so Inputs does not toggle automatic
    /// recentering meanwhile.
    /// </summary>
    private bool IsInPlayerTriggeredRecentering;
    public float timeSinceLastInput;
    /// <summary>
    /// An Interact press is remembered for climbInputBufferTime (0.3 s), so a press just before a
    /// ledge is found still starts the climb.
    /// </summary>
    private bool climbInputBuffered;
    private float current_climbInputBufferTime;
    private float climbInputBufferTime = 0.3f;
    private float current_vineClimb_pushTime;
    /// <summary>
    /// False from the start of a trellis climb until Crouch or Interact is released, so the press
    /// that began the climb cannot also end it.
    /// </summary>
    private bool hasReleasedTreillisInput = true;
    /// <summary>
    /// Cleared during the trellis climb start and during RecenterSeq; UpdateCamera ignores look
    /// input while it is false.
    /// </summary>
    private bool canMoveCamera = true;


    #endregion

    #region private functions
    /// <summary>
    /// Creates the InControl action sets, turns off layer 11 collisions with layer 13 (crouching
    /// turns them back on) and clears the global guardian flag. It also subscribes to the zone
    /// enter and exit events.
    /// </summary>
    public void Start()
    {
        PlayerInputs = new CharacterActionsSet();
        CheatsInputs = new CheatsActionsSet();
        DisableFallColliders();
        shader_HitGlow = Shader.PropertyToID("_HitGlow");
        Shader.SetGlobalFloat("GUARDIAN_MODE",0);
        
        Application.targetFrameRate = 60;
        ElectrickMode = false;
        // Electric walls start out solid: collisions with layer 11 stay on and the layer is added
        // to the ground sensor mask. EnterElectricMode reverses both.
        Physics.IgnoreLayerCollision(11, eletrickWallsCollisionLayers, false);
        mover.sensor.layermask |= (1 << eletrickWallsCollisionLayers);
        StartCoroutine(ElectrickSplineFollowerInit());
        _playerGlobalData.OnZoneExit += OnNeighborhoodExit;
        _playerGlobalData.OnZoneEntered += OnNeighborhoodEnter;
        isWaitingForLumionAnswer = false;
    }

    /// <summary>
    /// Switches the spline follower object off, on and off again across three end-of-frame waits,
    /// with the electric audio source disabled throughout. It ends with the follower inactive and
    /// the source enabled.
    /// </summary>
    private IEnumerator ElectrickSplineFollowerInit()
    {
        eletrickSource.enabled = false;
        yield return new WaitForEndOfFrame();
        EletrikSplineFollower.gameObject.SetActive(false);
        yield return new WaitForEndOfFrame();
        EletrikSplineFollower.gameObject.SetActive(true);
        yield return new WaitForEndOfFrame();
        EletrikSplineFollower.gameObject.SetActive(false);
        eletrickSource.enabled = true;
    }

    /// <summary>
    /// Cleared by BLOCKCONTROLS, BLOCKCONTROLSDialogue, the fall catch and the climb coroutines,
    /// and set again by RETURNCONTROLS, FallCatchClimb and DropFallCatch.
    /// </summary>
    public bool canPopCorn = true;

    /// <summary>
    /// Caches components and base values that later code restores: initGravity from gravity and
    /// initSpeed from movementSpeed. Every later speed recompute starts from the movementSpeed
    /// present at this point. It also hooks landing, ground loss, wire end, pause and selector
    /// events.
    /// </summary>
    protected override void Setup()
    {
        rigibody = GetComponent<Rigidbody>();
        initGravity = gravity;
        cameraControls = GetComponentInChildren<MouseCameraController>();
        EletrikSplineFollower = VIZ_Electrik.GetComponent<SplineFollower>();
        VIZ_ElectrikInitScale = VIZ_Electrik.transform.localScale;
        _camera = Camera.main.transform;
        
        CurrentCam = playerCam;
        GetMatRefs();
        OnLand += OnMouseLanded;
        OnGroundLost += OnGroundLostEv;
        canClimbLedges = true;
        // Baseline for fall distance: OnMouseLanded subtracts the landing height from it.
        groundHeight = transform.position.y;
        initSpeed = movementSpeed;
        SetPlayerShaderEletrik(false, "setup");

        // Both ends of the spline route to the same handler, because a ride can start from either
        // end.
        EletrikSplineFollower.onEndReached += OnWireEndReached;
        EletrikSplineFollower.onBeginningReached += OnWireEndReached;
        _uiManager = _playerGlobalData.UIMANAGER;
        _uiManager.OnPause += OnPause;
        _uiManager.OnResume += OnResume;
        selector.SelectedUsableObject += Selector_SelectedUsableObject;
        selector.DeselectedUsableObject += Selector_DeselectedUsableObject;
        defaultLookAtTarget = playerCam.m_LookAt;
        // Upgrade equip events drive the skin texture and radar state; both handlers need the UI
        // manager and material references set just above.
        _playerGlobalData.upg_golden.OnEquippedStateChanged += OnGoldenSkinEquipped;
        _playerGlobalData.upg_radar.OnEquippedStateChanged += OnRadarEquipped;
        UpdateKibblinFollowingVar(false);

    }

    /// <summary>
    /// Writes the flag into the Dialogue System Lua variable whose name is held in
    /// KibblinFollowingVar. Setup, zone enter and zone exit all reset it to false.
    /// </summary>
    public void UpdateKibblinFollowingVar(bool b)
    {
        DialogueLua.SetVariable(KibblinFollowingVar, b);
    }
    

    /// <summary>
    /// Equipping the golden upgrade puts TEX_mouseNoPowers on all four material instances, and
    /// unequipping puts TEX_mousePower back. The instances must already have been fetched by
    /// GetMatRefs.
    /// </summary>
    public void OnGoldenSkinEquipped(bool b)
    {
        int matTexSID = Shader.PropertyToID("_MainTexture");
        MAT_main.SetTexture(matTexSID,  b ? TEX_mouseNoPowers : TEX_mousePower);
        MAT_furA.SetTexture(matTexSID,  b ? TEX_mouseNoPowers : TEX_mousePower);
        MAT_furB.SetTexture(matTexSID,  b ? TEX_mouseNoPowers : TEX_mousePower);
        MAT_furC.SetTexture(matTexSID,  b ? TEX_mouseNoPowers : TEX_mousePower);
    }
    /// <summary>
    /// Mirrors the radar upgrade into the HUD icon and starts or cancels the periodic lightbulb
    /// check.
    /// </summary>
    public void OnRadarEquipped(bool b)
    {
        
        if (b)
        {
            Debug.Log("equip radar");
            _uiManager.gameView.ShowRadarEquipped(true);
            StartLightbulbDetection();
        }
        else
        {
            Debug.Log("desequip radar");
            _uiManager.gameView.ShowRadarEquipped(false);
            EndLightbulbDetection();
        }
        
    }

    /// <summary>
    /// Restarts the lightbulb check after a conversation, but only if the radar upgrade is still
    /// equipped.
    /// </summary>
    public void ResumeRadarDetection()
    {
        if (_playerGlobalData.upg_radar.equipped)
        {
            StartLightbulbDetection();
        }
    }
    /// <summary>
    /// Renderer.material hands back a per-renderer material instance, so later SetFloat or
    /// SetTexture calls change only this mouse and not the shared asset.
    /// </summary>
    public void GetMatRefs()
    {
        MAT_main = MouseSkinnedMesh.material;
        MAT_furA = MouseFurA.material;
        MAT_furB = MouseFurB.material;
        MAT_furC = MouseFurC.material;
    }

    /// <summary>
    /// Only usables that carry an EletrickTarget are forwarded; other selections are left to the
    /// selector's own handling.
    /// </summary>
    private void Selector_SelectedUsableObject(Usable usable)
    {
        if (usable.gameObject.GetComponent<EletrickTarget>())
        {
            GetNearEletrickTarget(usable.gameObject);
        }
       
    }

    
    /// <summary>
    /// Any deselection clears nearestInteractable and hides the interact prompt, whatever was
    /// deselected.
    /// </summary>
    private void Selector_DeselectedUsableObject(Usable usable)
    {
        GetFarElectrikTarget();
    }

    /// <summary>
    /// Saves and zeroes the current camera's axis input, so the free-look camera does not keep
    /// turning from a held value while paused.
    /// </summary>
    void OnPause()
    {
        InputBeforePause.x = CurrentCam.m_XAxis.m_InputAxisValue;
        InputBeforePause.y = CurrentCam.m_YAxis.m_InputAxisValue;
        CurrentCam.m_XAxis.m_InputAxisValue = 0f;
        CurrentCam.m_YAxis.m_InputAxisValue = 0f;
    }
    /// <summary>
    /// Writes the saved input to CurrentCam as it is now; if the camera changed during the pause,
    /// the new camera receives the values.
    /// </summary>
    void OnResume()
    {
    
        CurrentCam.m_XAxis.m_InputAxisValue = InputBeforePause.x;
        CurrentCam.m_YAxis.m_InputAxisValue = InputBeforePause.y;
    }

    
    /// <summary>
    /// Editor-only drawing: the ledge-grab result, the last fall-catch point and, on request, a
    /// live rerun of the fall-catch cast showing its capsule ends and direction.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (showLedgeGrabGizmo)
        { autoClimbLedgeGizmos(); }
        
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(_fallCatchPos ,0.01f);

        if (ShowFallCatchGizmos)
        {
            if (FallCatchDetection(out _newLedgePos, out _newLedgeNm))
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawSphere(_newLedgePos, 0.01f);
                Gizmos.DrawLine(_newLedgePos, _newLedgePos + _newLedgeNm.normalized * 0.3f);
            }
            // Top of the cast sits one capsule height plus one diameter above the feet. For
            // example, height 0.1 and radius 0.02 put it 0.14 above the feet.
            var topCapsuleCenter = transform.position + (capsuleCollider.height + capsuleCollider.radius * 2f) * Vector3.up;
            var bottomCapsuleCenter = topCapsuleCenter - Vector3.up * capsuleCollider.radius * 2f;
            
            // (down minus forward) over 2 points diagonally down and back toward the body, at 45
            // degrees below horizontal.
            var rayDir = (Vector3.down - modelRoot.forward) / 2f;
            
            var frontCapsuleCenter = bottomCapsuleCenter + modelRoot.forward * capsuleCollider.radius * 2f;
        
            topCapsuleCenter += modelRoot.forward * (fallCatchOffset);
            var frontTopCapsuleCenter = frontCapsuleCenter + modelRoot.forward * fallCatchOffset;
        


            Gizmos.DrawWireSphere(topCapsuleCenter, capsuleCollider.radius);
            Gizmos.DrawWireSphere(frontTopCapsuleCenter, capsuleCollider.radius);
            Gizmos.DrawLine(topCapsuleCenter, topCapsuleCenter + rayDir.normalized * 0.3f);
           Gizmos.DrawLine(frontTopCapsuleCenter, frontTopCapsuleCenter + rayDir.normalized * 0.3f);

            
        }
       

    }

    /// <summary>
    /// Both overloads pass straight to the forward helper, which TeleportPlayerAfterWire and
    /// StartWallClimbing also drive.
    /// </summary>
    public void UpdateForwardHelperRotation(Vector3 rot)
    {
        ForwardHelper.ForceRotation(rot);
    }
    public void UpdateForwardHelperRotation(Quaternion rot)
    {
        ForwardHelper.ForceRotation(rot);
    }

    private Vector3 _fallCatchNormal;
    private Vector3 _fallCatchPos;
    private float _timeSinceCatch = 0;
    /// <summary>
    /// Runs when the mover loses ground. A catch is only attempted in Normal state, outside climb
    /// and quick-jump animations, and while _canDetectFall allows it. StandWall is cleared first so
    /// the wall-lean pose ends as the mouse drops.
    /// </summary>
    public void OnGroundLostEv()
    {
        
        animControllerTEMP.animator.SetBool("StandWall",false);
        if (!isInAutoClimbAnim && !isInQuickJumpAnim && _canDetectFall && currentPlayerState == PlayerState.Normal)
        { DetectFallCatch(); }
    }

    /// <summary>
    /// Fills the outputs with safe defaults first: the current position and the flattened backward
    /// direction. Callers therefore always receive defined values even when no ledge is found.
    /// </summary>
    private bool FallCatchDetection(out Vector3 ledgePoint, out Vector3 ledgeNormal)
    {
        ledgePoint = transform.position;
        ledgeNormal = -modelRoot.forward;
        ledgeNormal.y = 0f;
        ledgeNormal = ledgeNormal.normalized;
        //auto climb
        var topCapsuleCenter = transform.position + (capsuleCollider.height + capsuleCollider.radius * 2f) * Vector3.up;
        var bottomCapsuleCenter = topCapsuleCenter - Vector3.up * capsuleCollider.radius * 2f;
        bottomCapsuleCenter += modelRoot.forward * capsuleCollider.radius * 2f;
        
        var rayDir = (Vector3.down - modelRoot.forward) / 2f;
        
        var frontCapsuleCenter = topCapsuleCenter + modelRoot.forward * fallCatchOffset;
        bottomCapsuleCenter += modelRoot.forward * (fallCatchOffset);
        
        if (Physics.CapsuleCast(frontCapsuleCenter, bottomCapsuleCenter,capsuleCollider.radius, rayDir, out RaycastHit hit, capsuleCastCheckDistance, FallDetectionLayers.value, QueryTriggerInteraction.Ignore))
        {
            if (ledgePoint.y > transform.position.y)
            {
                Debug.Log("fallcatch failed (ledge found is too high)");
                return false;
            }
            // On a hit, the ledge is the contact point and the surface normal there;
            // DetectFallCatch later flattens that normal.
            ledgePoint = hit.point;
            ledgeNormal = hit.normal;
            return true;
        }
        Debug.Log("Capsule hit failed");
        return false;



    }
    

    /// <summary>
    /// Catches only while the controller reports Falling. After a ledge is found, a downward probe
    /// starts 0.03 out from the wall and 0.1 above the ledge and reaches FallCatchHeight, to judge
    /// whether the drop is worth catching.
    /// </summary>
    public void DetectFallCatch()
    {
        if (currentControllerState == ControllerState.Falling)
        {

            if (FallCatchDetection(out _fallCatchPos, out _fallCatchNormal))
            {
                _fallCatchNormal.y = 0f;
                _fallCatchNormal = _fallCatchNormal.normalized;

                
                 // With FallCatchHeight 1 and a ledge at y 2.0, the probe covers y 2.1 down to 1.1
                 // just outside the wall face.
                 var hitSomething = Physics.RaycastNonAlloc(_fallCatchPos + _fallCatchNormal.normalized * 0.03f + new Vector3(0,0.1f,0), Vector3.down, _fallDistHit,
                    FallCatchHeight, FallDetectionLayers.value, QueryTriggerInteraction.Ignore);
                // First case: nothing below within reach, and the player is within 0.05 of the
                // ledge height. For example, a player at y 1.97 against a ledge at 2.0 (difference
                // 0.03) is caught.
                if (hitSomething == 0 //if has hit nothing just the distance
                    && Mathf.Abs(transform.position.y - _fallCatchPos.y) < 0.05f)// the player is too low
                    
                {
                    performFallCatch();
                    if (ShowFallCatchGizmos)
                    { Debug.DrawLine(_fallCatchPos + _fallCatchNormal.normalized * 0.03f,
                        _fallCatchPos + _fallCatchNormal.normalized * 0.03f + Vector3.down * FallCatchHeight, Color.red, 1f); }
                }
                else//checks if the hit pos is way lower than the player
                 if (_fallDistHit[0].point.y < transform.position.y && Mathf.Abs(_fallDistHit[0].point.y - transform.position.y)>=FallCatchHeight)
                 {
                     if (ShowFallCatchGizmos)
                     {
                         Debug.DrawLine(_fallCatchPos+ _fallCatchNormal.normalized * 0.03f, _fallDistHit[0].point, Color.yellow, 1f);
                     }
                     performFallCatch();
                 }
                 else
                 {
                     if (ShowFallCatchGizmos)
                     { Debug.DrawLine(_fallCatchPos + _fallCatchNormal.normalized * 0.03f, _fallDistHit[0].point, Color.green, 1f); }
                 }
            }
        } 
        
    }

    /// <summary>
    /// Enters the hanging hold. It blocks controls, snaps the transform to the ledge point pushed
    /// fallCatchGrabOffset out from the wall, turns the model to face the wall and shows the climb
    /// or fall prompt. Resetting _timeSinceCatch makes Inputs ignore both choices for 0.5 s.
    /// </summary>
    public void performFallCatch()
    {
        
        canPopCorn = false;
        _timeSinceCatch = 0;
        currentPlayerState = PlayerState.hanging;
        _canDetectFall = false;
        BLOCKCONTROLS("fall catch");
        modelRoot.transform.localRotation = Quaternion.identity;
        OnFallCatchStart.Invoke();
        // _fallCatchPos is modified in place, so DropFallCatch's nudge and FallCatchClimb's
        // offsets are measured from this grabbed position.
        _fallCatchPos = _fallCatchPos + _fallCatchNormal.normalized * fallCatchGrabOffset;
        transform.position = _fallCatchPos;
         
        modelRoot.transform.rotation = Quaternion.LookRotation(-_fallCatchNormal);
        _uiManager.gameView.ShowDoubleInteractButton("climb","fall");
    }
    
    /// <summary>
    /// Climbs up from the hold by teleporting along the wall normal by FallCatchClimbOffset.z and
    /// up by FallCatchClimbOffset.y. Controls stay blocked, isInAutoClimbAnim stays true and the
    /// state stays hanging until EndAutoClimbAnim runs; only fall detection and canPopCorn come
    /// back here.
    /// </summary>
    void FallCatchClimb()
    {
        
        BLOCKCONTROLS("Catch fall climb");
        ResetVelocity();
        isClimbing = false;
        canClimbLedges = true;
        NormalCamera();

        StartCoroutine(RecenterCamYSeq());
        _uiManager.gameView.HideInteractButton();
        DisableSelector();
        BlobShadow.SetActive(false);
        
        isInAutoClimbAnim = true;
        OnAutoClimb?.Invoke();
                    var tarPos = _fallCatchPos + _fallCatchNormal.normalized * FallCatchClimbOffset.z;

       var  newHeightOffset = new Vector3(0, FallCatchClimbOffset.y, 0);
        tarPos.y += newHeightOffset.y;

        OnFallCatchClimb.Invoke();

        transform.position = tarPos;
        BlobShadow.SetActive(true);
        _uiManager.gameView.HideInteractButton();
        _canDetectFall = true;
        canPopCorn = true;
        
        
    }

    /// <summary>
    /// Lets go of the ledge. The player is nudged 0.02 away from the wall so the catch capsule
    /// doesn't hit the same edge. Gravity rises to 1.5× its initial value until the player lands,
    /// and catching stays disabled for 0.5 s.
    /// </summary>
    void DropFallCatch()
    {
        canPopCorn = true;
        transform.position += _fallCatchNormal * 0.02f;
        _canDetectFall = false;
        isClimbing = false;
        canClimbLedges = true;
        isInAutoClimbAnim = false;
       EnableSelector();
        ResetVelocity();
        gravity = initGravity * 1.5f;
        currentPlayerState = PlayerState.Normal;
       
        RETURNCONTROLS();
        _uiManager.gameView.HideInteractButton();
        // Invoke looks the method up by its name string, so renaming EnableFallCatchDetection
        // would stop the delayed re-enable with no compile error.
        Invoke("EnableFallCatchDetection", .5f);
        // Forces the animator into its fall pose, since the kinematic hold left no real fall for
        // it to detect.
        animControllerTEMP.ForceFall();
    }

    void EnableFallCatchDetection()
    {
        _canDetectFall = true;
    }

    /// <summary>
    /// Layer 11 collisions with layer 13 are turned on only while crouched (StartCrouch) and off
    /// otherwise (Start, StopCrouch).
    /// </summary>
    void EnableFallColliders()
    {
        Physics.IgnoreLayerCollision(11,13,false);
    }

    void DisableFallColliders()
    {
        Physics.IgnoreLayerCollision(11,13,true);
    }

    /// <summary>
    /// Called from CalculateMovementDirection on every movement step, and only acts in Normal state
    /// without an override. When grounded it probes ledges and the footstep surface, unless a climb
    /// or jump is in progress, and probes for trellises. It also brings the selector back once a
    /// trellis is no longer near and over 1 s has passed since a conversation ended.
    /// </summary>
    public void MouseUpdate()
      {
      
            if (currentPlayerState == PlayerState.Normal && !OVERRIDEMOVEMENT)
            {
                if (currentControllerState == ControllerState.Grounded)
                { 
                    if (canClimbLedges &&  !isClimbing && !isInAutoClimbAnim && !isInQuickJumpAnim)
                    {
                        DoLedgeCheck();
                        DetectCurrentGroundType();
                    }
                }
                
              
                if (currentControllerState == ControllerState.Grounded)
                {
                    if (!isClimbing)
                    {
                        DetectWallClimb();
                    }
                    if (WallClimbFound && _nearestTreillis == null && !selector.enabled && !waitingUsableActivationAfterConv && conEndTime + 1f < Time.time)
                    {
                        EnableSelector();
                    }
                }
            }
            
        }
    

    /// <summary>
    /// Writes the zone tag and the position to two decimals, coloured per axis with TextMeshPro
    /// rich text. Hub and South both print [S].
    /// </summary>
    private void DebugCoords()
    {
        var txt = "";
       

        switch (_playerGlobalData.CurrentZone)
        {
            case TownZone.Hub:
                txt += "[S]";
                break;
            case TownZone.North:
                txt += "[N]";
                break;
            case TownZone.East:
                txt += "[E]";
                break;
            case TownZone.West:
                txt += "[W]";
                break;
            case TownZone.South:
                txt += "[S]";
                break;
            default:
                txt += "[NULL]";
                break;
        }

        txt += " x:<color=#FF5543>" + transform.position.x.ToString("F2") +"</color> y:<color=#8FFF42>"+transform.position.y.ToString("F2")+"</color>  z:<color=#42A3FF>"+transform.position.z.ToString("F2") +"</color> ";
              

        debug_txt_coords.text = txt;
    }
    
    /// <summary>
    /// Nothing runs while loading. In Game state it handles the camera, then input (unless in a
    /// conversation, teleport or respawn), then the wire or hanging bookkeeping, then the electric
    /// mode timer. The fall-out-of-world respawn check runs last, in any game state except
    /// cutscene.
    /// </summary>
    public void Update()
    {
        if (_playerGlobalData.isInLoading){return;}
        if (_playerGlobalData.hasStarted)
        {
           _playerGlobalData.playTime += Time.deltaTime;
        }
        
        
        if (_playerGlobalData.GAMESTATE == PlayerGlobalData.GameState.Game)
        {
            // During a conversation with the cursor shown, camera input is zeroed instead of read,
            // so mouse movement over dialogue choices does not turn the camera.
            if (currentPlayerState == PlayerState.inConversation &&
                _uiManager.allowCursor)
            {
                StopCameraMovement();
            }
            else
            {
                UpdateCamera();
            }

            if (currentPlayerState != PlayerState.inConversation && !isInTeleportSequence && !isInReplacingSequence)
            {
                Inputs();
            }

            if (currentPlayerState == PlayerState.inWire)
            {
                // A ride without an anchor returns here, which also skips the electric timer and
                // respawn check for that frame.
                if (currentWireAnchor == null)
                {
                    return;
                }
                    
                if (!isInExitSequence)
                {
                    WireCurrentPercent = (float)EletrikSplineFollower.result.percent;
                    currentWireAnchor.UpdateCamera(WireCurrentPercent);

                    // The travel direction is reasserted every frame from the entry end, so a
                    // Beginning anchor always moves forward and an End anchor always moves
                    // backward along the spline.
                    if (currentWireAnchor.Position == WireAnchor.WireAnchorMode.Beginning)
                    {
                        EletrikSplineFollower.direction = Spline.Direction.Forward;
                    }

                    if (currentWireAnchor.Position == WireAnchor.WireAnchorMode.End)
                    {
                        EletrikSplineFollower.direction = Spline.Direction.Backward;
                    }
                }
                
            }
            else
            { 
                
                if (currentPlayerState == PlayerState.hanging)
                {
                   

                    Debug.DrawLine(transform.position, transform.position + (_fallCatchNormal).normalized * .1f, Color.cyan, 0.1f);
                    _timeSinceCatch += Time.deltaTime;
                }
                
            }
            
            
            // Electric mode is timed every frame. With elecModeTime 1.5 it ends after 1.5 s, or
            // after 4 s with the sprint upgrade. While active, speed is recomputed from the base;
            // for example initSpeed 1 with multiplier 1.5 gives 1.5.
            if (PlayerGlobalData.Instance.pwr_ElectrickMode)
            {
                if (ElectrickMode)
                {
                    _currentElecModeTime += Time.deltaTime;
                    if (_playerGlobalData.upg_sprint.purchased)
                    {
                        if (_currentElecModeTime >= elecModeTimeUpgraded)                         
                        { ExitEletricMode(); }
                    }else if (_currentElecModeTime >= elecModeTime)                         
                    { ExitEletricMode(); }
                   

                    if (isInSewers)
                    { movementSpeed = sewerSpeed * MinigameOverrideSpeed* _currentSprintSpeedMult; }
                    else
                    { movementSpeed = initSpeed * MinigameOverrideSpeed* _currentSprintSpeedMult; }
                }
                else
                {
                    // The cooldown runs only after the mode ends. Entering at t = 0 with a 1.5 s
                    // mode and a 2.5 s cooldown makes the power ready again at t = 4.0, when
                    // VIZ_PowerUp plays.
                    if (currentElecModeCooldown > 0)
                    {
                        currentElecModeCooldown -= Time.deltaTime;
                        if (currentElecModeCooldown <= 0)
                        {
                            StartCoroutine(VIZ_PowerUp());
                        }
                    }
                }
            }
        }

        if (_playerGlobalData._neighborhoodManager != null)
        {
            // Falling below y = -2.9 inside a neighborhood starts a respawn. The coroutine sets
            // isInReplacingSequence before its first yield, so following frames do not start a
            // second one.
            if (transform.position.y < -2.9f && !isInReplacingSequence && neighbIntroDone && _playerGlobalData.GAMESTATE != PlayerGlobalData.GameState.cutscene)
            {
                
                StartCoroutine(ReplacePlayerToSpawn());
            }
        }

       

    }

    /// <summary>
    /// Starts the helper conversation at once: fog, radar off, black bars, and LumionCam raised to
    /// priority 950, well above the 20 to 30 used by the player cameras. It then clears the pending
    /// call and its UI.
    /// </summary>
    public void CallLumionHelp()
    {
        sceneFog.StartFog();
        
        EndLightbulbDetection();
        _playerGlobalData.UIMANAGER.gameView.ShowBlackBars();
        VIZ_LumionCallFx.SetActive(true);
        LumionCam.gameObject.SetActive(true);
        LumionCam.Priority = 950;
        DialogueManager.StartConversation(LumionHelp_dialogue, LumionHelp_actor, LumionHelp_actor);
      
        isWaitingForLumionAnswer = false;
        _playerGlobalData.UIMANAGER.gameView.SetLumionCallUI(false);
    }

    /// <summary>
    /// Undoes an armed or running call's effect, camera and UI without touching any conversation
    /// already started.
    /// </summary>
    public void ForceCancelLumionCall()
    {        VIZ_LumionCallFx.SetActive(false);
        LumionCam.gameObject.SetActive(false);
        LumionCam.Priority = 0;
        isWaitingForLumionAnswer = false;
        _playerGlobalData.UIMANAGER.gameView.SetLumionCallUI(false);
    }
    
    /// <summary>
    /// Same as the overload above, but the conversation starts at the given dialogue entry ID.
    /// </summary>
    public void CallLumionHelp(int entry)
    {
        sceneFog.StartFog();
        EndLightbulbDetection();
        _playerGlobalData.UIMANAGER.gameView.ShowBlackBars();
        VIZ_LumionCallFx.SetActive(true);
        LumionCam.gameObject.SetActive(true);
        LumionCam.Priority = 950;
        DialogueManager.StartConversation(LumionHelp_dialogue, LumionHelp_actor, LumionHelp_actor ,entry);
        isWaitingForLumionAnswer = false;
        _playerGlobalData.UIMANAGER.gameView.SetLumionCallUI(false);
        
    }

    /// <summary>
    /// Starts or fades out (over 1.5 s) the looping pad sound, together with the UI's telepathy
    /// conversation state.
    /// </summary>
    public void CallSoundLoop(bool onoff)
    {
        if (onoff)
        {
             MasterAudio.PlaySound("Lumion_looping_pad");
             _uiManager.StartTelepathyConversation();

        }
        else
        {
         MasterAudio.FadeOutAllOfSound("Lumion_looping_pad", 1.5f);
            _uiManager.EndTelepathyConversation();
            
        }
    }

    /// <summary>
    /// Entry ID of an armed helper call; 0 means none, and Inputs only answers a call when this is
    /// non-zero.
    /// </summary>
    private int QueuedLumionDialogue =0;

    /// <summary>
    /// Arms a call. While isWaitingForLumionAnswer is set, the climb and ledge prompts are held
    /// back, so the next Interact press goes to Inputs, which calls CallLumionHelp with this entry.
    /// </summary>
    public void ActivateLumionCall(int queuedDialogue)
    {
        QueuedLumionDialogue = queuedDialogue;
        VIZ_LumionCallFx.gameObject.SetActive(true);
        isWaitingForLumionAnswer = true;
        _playerGlobalData.UIMANAGER.gameView.SetLumionCallUI(true);
    }

    
    /// <summary>
    /// Animated call: blocks controls and sets conversation state at once, and cancels any pending
    /// EnableSelector from a previous EndConversation. After 0.5 s the effect and a vibration play,
    /// and after 1 s more the fog and the conversation start.
    /// </summary>
    public IEnumerator CallLumionHelpAnimated(int entry)
    {
        BLOCKCONTROLS("CallLumionAnimated");
        currentPlayerState = PlayerState.inConversation;

     CancelInvoke("EnableSelector");
     DisableSelector();
        _playerGlobalData.UIMANAGER.gameView.ShowBlackBars();
        LumionCam.gameObject.SetActive(true);
       
        LumionCam.Priority = 950;
        //camera zoom on player and back
        
        yield return new WaitForSeconds(0.5f);
        VIZ_LumionCallFx.SetActive(true);
        _playerGlobalData.VIBRATION.DoMediumVibration();
        yield return new WaitForSeconds(1f);
        sceneFog.StartFog();
        _playerGlobalData.UIMANAGER.gameView.ShowBlackBars();
        EndLightbulbDetection();
        DialogueManager.StartConversation(LumionHelp_dialogue, LumionHelp_actor, LumionHelp_actor, entry);
        isWaitingForLumionAnswer = false;
        _playerGlobalData.UIMANAGER.gameView.SetLumionCallUI(false);
    }

    /// <summary>
    /// Shows only the call visuals and sets conversation state; it neither blocks controls nor
    /// starts a dialogue.
    /// </summary>
    public void CallLumionVfx()
    {
        currentPlayerState = PlayerState.inConversation;
        _playerGlobalData.UIMANAGER.gameView.ShowBlackBars();
        VIZ_LumionCallFx.SetActive(true);
        
    }
    /// <summary>
    /// Blocks controls before starting the narrator conversation with the given actor and entry;
    /// currentPlayerState is left unchanged here.
    /// </summary>
    public void CallNarrator(int entry, Transform actor)
    {
        BLOCKCONTROLS("narrator");
        EndLightbulbDetection();
        _playerGlobalData.UIMANAGER.gameView.ShowBlackBars();
        DialogueManager.StartConversation(Narrator_dialogue, actor, actor, entry);
    }

    /// <summary>
    /// Also runs MouseUpdate's probes and their side effects, because it goes through
    /// CalculateMovementDirection.
    /// </summary>
    public Vector3 GetMovementDirection()
    {
        return CalculateMovementDirection();
    }

    /// <summary>
    /// Builds the camera-relative direction from the facing and strafe vectors, scaled by the
    /// stick. With both axes at 1 and unit orthogonal camera vectors, the length is about 1.41 and
    /// is normalized to 1. Wire and conversation states return zero and stop the body, and a
    /// trellis climb takes the result of WallClimb instead.
    /// </summary>
    protected override Vector3 CalculateMovementDirection()
    {
        //values are in the range -1 to 1
        _direction = Vector3.zero;

        MouseUpdate();

        if (currentPlayerState == PlayerState.inWire)
        {
            ResetVelocity();
            _lastDirection = _direction;
            return _direction;
        }

        if (currentPlayerState == PlayerState.inConversation)
        {
            ResetVelocity();
            _lastDirection = _direction;
            return _direction;
        }
        _direction += (cameraControls.GetFacingDirection() * _verticalInput);
        _direction += (cameraControls.GetStrafeDirection() * _horizontalInput);
        
        if (_direction.magnitude > 1)
        {
            _direction.Normalize();
        }

        _inputDirection = _direction;
        if (!isClimbing)
        {
            if (IsGrounded())
            {
                // The grounded height is tracked every step, so OnMouseLanded measures a fall from
                // the last place the mouse stood.
                groundHeight = transform.position.y;
            }
        }
        else
        {
            // WallClimb always hands back zero; the actual trellis motion comes from
            // TrellisMoveSequence moving the transform.
            _direction = WallClimb();
        }

        _lastDirection = _direction;

        return _direction;
    }


    public MouseCameraController GetCameraController()
    {
        return cameraControls;
    }

    #endregion

    #region Climbing

    /// <summary>
    /// Checked at the start of StartWallClimbing to refuse a new climb while the previous start
    /// animation is flagged.
    /// </summary>
    [HideInInspector] public bool isInVineClimbStartAnim;
    private Vector3 exitClimbLedgePoint;
    private Vector3 exitClimbLedgeNormal;
    public Trellis _nearestTreillis;
    private Vector3 _trellisStartPos;
    private bool isInClimbSeq;
    private float climbAnimTime;

    //wall climb

    private void DetectWallClimb()
    {
        if (!isClimbing)
        {
            if (Physics.Raycast(transform.position + Vector3.up * 0.01f, modelRoot.forward, out WallClimbHit,
                WallClimbDetection, ClimbingLayer.value, QueryTriggerInteraction.Ignore))
            {
                if (WallClimbHit.collider.gameObject.CompareTag("Treillis"))
                {
                    if (Vector3.Dot(WallClimbHit.normal, modelRoot.forward.normalized) < -0.5f)
                    {
                        
                        GetNearClimbableWall(WallClimbHit.collider.gameObject);
                        Debug.DrawRay(WallClimbHit.point, WallClimbHit.normal * WallClimbDetection, Color.green);
                    }
                    else
                    {
                        ClimbWallDetectionFailed();
                        Debug.DrawRay(transform.position, modelRoot.forward * WallClimbDetection, Color.red);
                    }
                }
                else
                {
                    ClimbWallDetectionFailed();
                    Debug.DrawRay(transform.position, modelRoot.forward * WallClimbDetection, Color.red);
                }
            }
            else
            {
                ClimbWallDetectionFailed();
            }
        }
    }
    /// <summary>
    /// The prompt is hidden only on the change from found to not found; _nearestTreillis is cleared
    /// on every failed probe.
    /// </summary>
    void ClimbWallDetectionFailed()
    {
        if (WallClimbFound)
        {
            GetFarClimbableWall();
            WallClimbFound = false;
        }

        _nearestTreillis = null;
    }
    
    /// <summary>
    /// Acts only on the first frame a trellis is seen, and not while a helper call waits for
    /// Interact. It records the hit point as the start position and shows the climb prompt.
    /// </summary>
    private void GetNearClimbableWall(GameObject trellis)
    {
        if (!WallClimbFound && !isWaitingForLumionAnswer)
        {
            WallClimbFound = true;
            _nearestTreillis = trellis.GetComponent<Trellis>();
        
            _trellisStartPos = WallClimbHit.point;

            _uiManager.gameView.ShowInteractButton("climb");
        }
       
    }

    private void GetFarClimbableWall()
    {
        _uiManager.gameView.HideInteractButton();
    }
    /// <summary>
    /// A zero hit point means no trellis ray has ever landed, so there is nothing to climb. Crouch
    /// is stopped before the start-animation guard, so it ends even if the climb is then refused.
    /// </summary>
    void StartWallClimbing()
    {
        if (WallClimbHit.point == Vector3.zero)
        {   return;}
        canMoveCamera = false;
        isInClimbSeq = true;
        hasReleasedTreillisInput = false;
        SetPlayerShaderEletrik(false, "startWallClimb");
        if (isCrouching)
        {
            StopCrouch();
        }
        
        
        if (isInVineClimbStartAnim)
        { return; }

        StartCoroutine(RecenterCamYSeq());
        _uiManager.gameView.HideInteractButton();
        BLOCKCONTROLS("Start Wall Climbing Treillis");
        
        ResetVelocity();

        // The trellis's own Normal, not the raycast normal, sets the facing, so the mouse lines up
        // with the trellis axes used by WallClimb.
        var normal = _nearestTreillis.Normal;
        var wallRot = Quaternion.LookRotation(-normal.normalized);
                modelRoot.rotation = wallRot;
                _direction = Vector3.zero;
                // Snaps to the hit point pushed VineClimbStartOffset out along the hit normal;
                // WallClimbReached repositions again once the start finishes.
                transform.position = WallClimbHit.point + WallClimbHit.normal * VineClimbStartOffset;
               
                ForwardHelper.ForceRotation(-normal.normalized);
                
                
                OnWallClimbStart.Invoke();
                VineClimbCamera();
                vineClimbCam.m_XAxis.Value = 0f;

    }

    /// <summary>
    /// Completes the climb start: sets climbing, moves to the start point (hit plus VineClimbOffset
    /// out and VineClimbOffsetY up) and shows the release prompt. In AutoClimbMode the release gate
    /// is opened at once, so exit input works without letting go first.
    /// </summary>
    public void WallClimbReached()
    {
      
        WallClimbTime = 0;
        isClimbing = true;
        isInClimbSeq = false;
        _trellisStartPos = WallClimbHit.point + WallClimbHit.normal * VineClimbOffset  +new Vector3(0,VineClimbOffsetY,0);
        transform.position = _trellisStartPos;
        BlobShadow.SetActive(false);
        isInVineClimbStartAnim = false;
        canMoveTrellis = true;
        _uiManager.gameView.ShowCancelButton("release");
        vineClimbCam.m_XAxis.Value = 0f;
                canMoveCamera = true;
               if (AutoClimbMode)
               {
                   hasReleasedTreillisInput = true;
               }
            
    }
    
    /// <summary>
    /// Stops any step in progress, puts the controller in Falling and restores the normal camera.
    /// After 0.1 s it clears the trellis references and returns controls.
    /// </summary>
    IEnumerator ExitWallClimb()
    {
        if (treillisMoveCr != null)
        {
            StopCoroutine(treillisMoveCr);
        }
        isClimbing = false;
        WallClimbTime = 0f;
        _uiManager.gameView.HideInteractButton();
        OnWallClimbExit.Invoke();

        NormalCamera();
        ResetVelocity();
        currentControllerState = ControllerState.Falling;
        BlobShadow.SetActive(true);
        yield return new WaitForSeconds(.1f);

        _nearestTreillis = null;
        WallClimbFound = false;
        isClimbing = false;
        hasReleasedTreillisInput = true;
        RETURNCONTROLS();
        
    }
    /// <summary>
    /// Immediate exit with no delay and no RETURNCONTROLS. StopAllCoroutines halts every coroutine
    /// on this component, including camera recentering, sprint auto-shock and material fades.
    /// </summary>
    public void ForceExitWallClimb()
    {
        
        isClimbing = false;
        WallClimbTime = 0f;
        _uiManager.gameView.HideInteractButton();
        OnWallClimbExit.Invoke();

        NormalCamera();
        ResetVelocity();
        currentControllerState = ControllerState.Falling;
        BlobShadow.SetActive(true);
        _nearestTreillis = null;
        WallClimbFound = false;
        isClimbing = false;
        hasReleasedTreillisInput = true;
        StopAllCoroutines();
    }

    /// <summary>
    /// Runs every movement step while climbing. It forces OVERRIDEMOVEMENT, reads the stick along
    /// the trellis axes and, when no step is running, checks whether one step in that direction
    /// stays on the same trellis before starting TrellisMoveSequence. It then checks for ground
    /// below, where a firm push down ends the climb.
    /// </summary>
    private Vector3 WallClimb()
    {
        var modelForward = modelRoot.forward;

        var wallVelocity = Vector3.zero;
        OVERRIDEMOVEMENT = true;
        
        isClimbing = true;
        if (_nearestTreillis == null)
        {
            ForceExitWallClimb();
            return Vector3.zero;
        }


        var normal = _nearestTreillis.Normal;
        
        
        
        Physics.Raycast(transform.position + normal * 0.1f, modelForward, out WallClimbHit, WallClimbDetection,
            ClimbingLayer.value, QueryTriggerInteraction.Ignore);

        var rightAxis = -_nearestTreillis.Right;
        

        var upAxis = _nearestTreillis.Up;
        
        // Horizontal input is mapped onto the negated Right axis and then negated again, so
        // positive stick input moves toward the trellis Right direction.
        var moveDir = (rightAxis * -_horizontalInput + upAxis * _verticalInput).normalized;
        var animVineDir = new Vector2(_horizontalInput, _verticalInput);
    
        if (canMoveTrellis)
        {
            canMoveTrellis = true;
            if (Mathf.Abs(moveDir.magnitude) <= 0.01f)
            {
                // With no input, the animation direction eases toward zero by a factor of
                // deltaTime times 10 per frame, about 0.17 at 60 fps.
                animControllerTEMP.VineClimbDir =Vector2.Lerp(animControllerTEMP.VineClimbDir,Vector2.zero, Time.deltaTime*10);
            }
            else
            {
               var directionPreview = transform.position + normal * 0.1f;
               
               

                // Anything solid on ClimbingLayer within two step lengths in the move direction
                // blocks the step.
                if (Physics.Raycast(transform.position + normal * 0.1f, moveDir, out WallClimbPredictionHit, trellisTravelDist*2, ClimbingLayer.value,
                    QueryTriggerInteraction.Ignore))
                {
                    Debug.DrawLine(directionPreview, WallClimbPredictionHit.point, Color.white, 0.2f);
                }
                else if (Physics.Raycast(transform.position + normal * 0.1f + moveDir.normalized * trellisTravelDist, -normal, out WallClimbPredictionHit, 0.2f , ClimbingLayer.value,
                        QueryTriggerInteraction.Ignore)
                    && WallClimbPredictionHit.collider.gameObject == _nearestTreillis.gameObject)
                {
                    Plane trellisPlane = new Plane();
                    trellisPlane.SetNormalAndPosition(normal, _trellisStartPos);
                    // The target is projected onto the plane through the climb start point, so
                    // steps never drift toward or away from the trellis surface.
                    trellisTarget = trellisPlane.ClosestPointOnPlane(WallClimbPredictionHit.point);
                   
                   var ledgeDetectionSize = new Vector2(0.025f, 0.075f);

                   var secondRange = 1;
                   
                   //checks the front and back of the treillis
                   //WallClimbPredictionHit.point = treillis position after player move
                   var nbLineHitFromSC = 0;
                   var nbLineSingle = 0;
                   // Validates the target with two rows, at the target and 0.075 above it. Each
                   // row has one trigger-inclusive centre ray and three solid rays spaced 0.025
                   // apart sideways.
                   for (int t = 0; t <= secondRange; t++)
                   {
                       var rayStart= trellisTarget + Vector3.up *
                           ledgeDetectionSize.y *t
                           + normal *0.1f;

                   
                       RaycastHit trellisHitPre;
                       
                       if (Physics.Raycast(rayStart, -normal, out trellisHitPre, 0.2f, ClimbingLayer.value,
                           QueryTriggerInteraction.Collide))
                       {
                           // A TreillisExit trigger met by a centre ray ends the climb over the
                           // top at that trigger's height.
                           if (trellisHitPre.collider.CompareTag("TreillisExit"))
                           {
                               exitClimbLedgePoint = trellisHitPre.collider.transform.position;
                               ExitVineFromTop(_nearestTreillis);
                               return Vector3.zero;
                           }

                           if (trellisHitPre.collider.gameObject == _nearestTreillis.gameObject)
                           {
                               nbLineHitFromSC += 1;
                               Debug.DrawLine(trellisHitPre.point, trellisHitPre.point + normal * 0.2f, Color.green, 1f);
                           }
                       }

                       for (int i = -1; i <= 1; i++)
                       {
                           if (Physics.Raycast(rayStart + _nearestTreillis.Right * (ledgeDetectionSize.x * i), -normal, out trellisHitPre, 0.2f, ClimbingLayer.value,
                               QueryTriggerInteraction.Ignore))
                           {
                               if (trellisHitPre.collider.gameObject == _nearestTreillis.gameObject) 
                               { nbLineSingle += 1;}
                           }
                       }
                     }

                   // The step needs at least 4 of the 6 side rays and both centre rays on this
                   // trellis. Near the top edge the upper row misses, the centre count is 1, and
                   // the mouse stays put.
                   if (nbLineSingle >= 4 && nbLineHitFromSC >= 2)
                   {
                       treillisMoveCr = StartCoroutine(TrellisMoveSequence(transform.position, trellisTarget, animVineDir));   
                   }
                     
                }
            }
        }
       

        //exit if reached the ground
        if (Physics.Raycast(transform.position + normal * 0.1f , Vector3.down, 0.075f, AutoClimbLedgeLayer.value, QueryTriggerInteraction.Ignore))
        {
            if (PlayerInputs.Move.Y <= -0.85f) {
                
                StartCoroutine(ExitWallClimb());
            }
        }


        // Climb time feeds Inputs' rule that a manual exit is refused in the first 0.2 s.
        WallClimbTime += Time.deltaTime;
        return wallVelocity;
    }

    /// <summary>
    /// Lerps the transform from start to end over trellisTravelTime while holding the animation
    /// direction. canMoveTrellis blocks WallClimb from queuing another step until it finishes.
    /// </summary>
    public IEnumerator TrellisMoveSequence(Vector3 start, Vector3 end, Vector2 moveDir)
    {
        canMoveTrellis = false;
        Vector3 lastPos = start;
        float current = 0;
        while (current < trellisTravelTime)
        {
            lastPos = Vector3.Lerp(start, end, (current / trellisTravelTime));
            Debug.DrawLine(start, lastPos, Color.yellow);
            transform.position = lastPos;
            animControllerTEMP.VineClimbDir = moveDir;
            climbAnimTime = current;
            
            yield return null;
            current += Time.deltaTime; 
        }
        canMoveTrellis = true;
    }

    Coroutine treillisMoveCr = null;

    /// <summary>
    /// A value of exactly 0.25 or -0.25 still returns 0, because both tests are strict.
    /// </summary>
    private int QuantizeAxis(float input)
    {
      //returns -1 if the joystick is at the left, 1 for the right, else, returns 0
        if (input < -.25f)
        { return -1; }
        if (input > .25f)
        { return 1; }
        return 0;
    }

    /// <summary>
    /// Leaves the trellis through the ledge climb. The exit point keeps the trigger's height but
    /// takes the current x and z, so the climb goes straight up from where the mouse is.
    /// </summary>
    void ExitVineFromTop(Trellis _treillis)
    {
            _uiManager.gameView.HideInteractButton();
            
            
            
        ResetVelocity();
        isClimbing = false;
        canClimbLedges = true;
        NormalCamera();
            
            exitClimbLedgePoint.x = transform.position.x;
            exitClimbLedgePoint.z = transform.position.z;

            StartCoroutine(AutoClimbAnim(exitClimbLedgePoint, _treillis.Normal));
    }


    #endregion

    #region ledge

    /// <summary>
    /// All three forward rays at knee height (left, centre and right by one radius) must hit within
    /// AutoClimbWallMaxDistance, so the wall is at least body-wide. The centre hit is stored in
    /// AutoClimbWallHit for later ledge checks.
    /// </summary>
    bool WallAutoClimbRaycast()
    {
        if (isInAutoClimbAnim && isInQuickJumpAnim)
        {
            return false;
        }
        int nbrayhit = 0;

            for (int i = -1; i <= 1; i++)
            {
                var startCastPos = transform.position + Vector3.up * capsuleCollider.radius +
                                   modelRoot.right * capsuleCollider.radius * i;
                
                if (Physics.Raycast(startCastPos, modelRoot.forward,
                        out _tempWallHit, AutoClimbWallMaxDistance,
                        AutoClimbLedgeLayer.value, QueryTriggerInteraction.Ignore))
                {
                    if (i == 0)
                    {
                        AutoClimbWallHit = _tempWallHit;
                    }
                    
                        Debug.DrawRay(startCastPos, modelRoot.forward * AutoClimbWallMaxDistance, Color.green);
                        nbrayhit++;
                }
                else
                {
                   
                    Debug.DrawRay(startCastPos, modelRoot.forward * AutoClimbWallMaxDistance, Color.red);
                }
            }
            if (nbrayhit < 3)
            {
                return false;
            }

            // A dot above -0.5 means the mouse faces the wall more than 60 degrees off, so no
            // ledge climb is offered.
            _wallPlayerDot = Vector3.Dot(modelRoot.transform.forward.normalized, AutoClimbWallHit.normal);
            if (_wallPlayerDot > -0.5f)
            { return false; }
            // A sphere sweep upward over maxGrabHeight must be clear; anything overhead would
            // block the climb.
            if (Physics.SphereCastNonAlloc(transform.position + Vector3.up * (capsuleCollider.radius + 0.01f), capsuleCollider.radius * 0.75f, Vector3.up, _collisionResults, maxGrabHeight, AutoClimbLedgeLayer.value, QueryTriggerInteraction.Ignore) > 0)
              {
                
                Debug.DrawLine(transform.position, transform.position + (maxGrabHeight +capsuleCollider.height)  * Vector3.up, Color.red, 0.1f);
                return false;
            }
            else
            {
                Debug.DrawLine(transform.position, transform.position +  (maxGrabHeight +capsuleCollider.height)  * Vector3.up, Color.green, 0.1f);
            }

        return true;
    }

    //climbing animation
    public IEnumerator AutoClimbAnim(Vector3 LedgeHitPoint, Vector3 LedgeNormal)
    {
        canPopCorn = false;
        isLedgeFound = false;
        
        StartCoroutine(RecenterCamYSeq());
        _uiManager.gameView.HideInteractButton();
        DisableSelector();
        BlobShadow.SetActive(false);
        isInAutoClimbAnim = true;
        isInQuickJumpAnim = false;
        BLOCKCONTROLS("autoclimb ledge");
        
        OnAutoClimbJump.Invoke();

        OnAutoClimb?.Invoke();
        var wallForward = LedgeNormal;
        wallForward.y = 0;
        
        var startRotation = modelRoot.rotation;
        var wallRot = Quaternion.LookRotation(-wallForward.normalized);

        if (isInSewers)
        { ExitSewer();}
        
        OnAutoClimbStart.Invoke();

        // Ledge height is remapped over the grab range. With minGrabHeight 0.1 and maxGrabHeight
        // 1.75, a ledge 0.925 above gives 0.5: climb time lands halfway between MinAutoClimbTime
        // and AutoClimbTime, and clip speed halfway from MaxClimbAnimSpeed down to
        // MinClimbAnimSpeed.
        var heightRemapped = Mathf.Clamp01(Mathf.InverseLerp(minGrabHeight, maxGrabHeight, LedgeHitPoint.y - transform.position.y));
        
        var TargetClimbTime = Mathf.Lerp(MinAutoClimbTime, AutoClimbTime, heightRemapped);
        targetAnimClipSpeed = Mathf.Lerp(MaxClimbAnimSpeed, MinClimbAnimSpeed, heightRemapped);
        
        
        
        
        
        Vector3 newLedgeOffset = new Vector3(0, AnimClimbOffset.y, 0);
        // Climb target is the ledge point moved AnimClimbOffset.z along the wall normal and
        // AnimClimbOffset.y up; horizontal offset components other than z are not used.
        Vector3 tarPosition = LedgeHitPoint + LedgeNormal * AnimClimbOffset.z +
                             newLedgeOffset;
        Vector3 startPos = transform.position;
        
        
        
        //final pos
        Vector3 newFinalLedgeOffset = new Vector3(0, finalClimbPosOffset.y, 0);
        // Stored for the gizmo; computed the same way from finalClimbPosOffset.
        FinalClimbPos = LedgeHitPoint + LedgeNormal * finalClimbPosOffset.z + newFinalLedgeOffset;


        float starttime = 0f;
        while (starttime <= TargetClimbTime)
        {        ResetVelocity();
            transform.position = Vector3.Lerp(startPos, tarPosition, AutoClimbHeightSpeedCurve.Evaluate(starttime / TargetClimbTime));
            modelRoot.rotation = Quaternion.Lerp(startRotation, wallRot, starttime/ TargetClimbTime);
            starttime += Time.smoothDeltaTime;
            yield return null;
        }

        // The loop can stop one frame short of t = 1, so the target is set exactly at the end.
        transform.position = tarPosition;
        BlobShadow.SetActive(true);
        OnAutoClimbHeightReached.Invoke();
    }


    /// <summary>
    /// Short hop for ledges between step height and minGrabHeight. It moves qj_animOffset.z forward
    /// and to 0.01 above the ledge, then returns controls itself and halves the velocity. Toggling
    /// VIZ_RunStop off and on restarts that effect.
    /// </summary>
    public IEnumerator QuickJumpAnim(Vector3 LedgeHitPoint, Vector3 LedgeNormal)
    {
        canPopCorn = false;
        animControllerTEMP.animator.Play("StandWallJump",0,0f);
        animControllerTEMP.animator.SetBool("StandWall",false);
        VIZ_RunStop.gameObject.SetActive(false);
        VIZ_RunStop.gameObject.SetActive(true);
        DisableSelector();

        isInQuickJumpAnim = true;
        BLOCKCONTROLS("quickjump ledge");

        OnQuickJump.Invoke();
        
        // Height is remapped from step height to minGrabHeight. For example, with stepHeight times
        // capsule height at 0.02, minGrabHeight 0.1 and a ledge 0.06 above, the result is 0.5.
        var heightRemapped = Mathf.Clamp01(Mathf.InverseLerp(mover.stepHeight  * capsuleCollider.height, minGrabHeight, LedgeHitPoint.y - transform.position.y));
        
        
        
        var TargetClimbTime = Mathf.Lerp(qj_MinAutoClimbTime, qj_AutoClimbTime, heightRemapped);
        targetAnimClipSpeed = Mathf.Lerp(qj_MaxClimbAnimSpeed, qj_MinClimbAnimSpeed, heightRemapped);
        
        
        Vector3 tarPosition = transform.position + modelRoot.transform.forward * qj_animOffset.z;
        tarPosition.y = LedgeHitPoint.y + .01f;
        Vector3 startPos = transform.position;
        
        float starttime = 0f;
        
        while (starttime <= TargetClimbTime)
        {        ResetVelocity();
            transform.position = Vector3.Lerp(startPos, tarPosition, qj_AutoClimbHeightSpeedCurve.Evaluate(starttime / TargetClimbTime));
           
            starttime += Time.smoothDeltaTime;
            yield return null;
        }

        isInQuickJumpAnim = false;
        OnQuickJumpEnd.Invoke();
        RETURNCONTROLS();
        mover.SetVelocity(GetVelocity() * 0.5f );
        NormalCamera();
    }

    
    
    /// <summary>
    /// Ends a ledge climb: back to Normal state, selector on, both animation flags cleared and
    /// controls returned. It is also the only way out of hanging after FallCatchClimb.
    /// </summary>
    public void EndAutoClimbAnim()
    {
        currentPlayerState = PlayerState.Normal;
        ResetVelocity();
        EnableSelector();
        isInAutoClimbAnim = false;
        isInQuickJumpAnim= false;
        RETURNCONTROLS();
        canClimbLedges = true;
    }

    /// <summary>
    /// Same cleanup as EndAutoClimbAnim but leaves currentPlayerState and velocity as they are.
    /// </summary>
    public void EndQuickJumpAnim()
    {
        EnableSelector();
        isInAutoClimbAnim = false;
        isInQuickJumpAnim= false;
        RETURNCONTROLS();
        canClimbLedges = true;
    }

  

    //visualize the outcome of the ledgegrab detection
    void autoClimbLedgeGizmos()
    {
        // The orange sphere marks FinalClimbPos; the translucent sphere shows the landing-space
        // test, green if clear and red if blocked.
        if (isLedgeFound)
        {
            Gizmos.DrawSphere(targetLedge, 0.01f);
          
            Gizmos.color = new Color(1,.5f,0);
            Gizmos.DrawSphere(FinalClimbPos, 0.01f);
            
        }

        if (_groundAfterClimbFree)
        {
            Gizmos.color = new Color(0,1,0,.5f);
        }
        else
        {
            Gizmos.color = new Color(1,0,0,.5f);
        }
        Gizmos.DrawSphere(_groundAfterClimbPos ,capsuleCollider.radius * _groundAfterClimbRadiusTestMult);

    }

    [Title("Climbing")]
    [FoldoutGroup("Ledge Climb Anim")] public bool isInAutoClimbAnim;
    /// <summary>
    /// Endpoints of the climb-time lerp, picked by ledge height between minGrabHeight and
    /// maxGrabHeight.
    /// </summary>
    [FoldoutGroup("Ledge Climb Anim")] public float MinAutoClimbTime = .5f;
    [FoldoutGroup("Ledge Climb Anim")] public float AutoClimbTime = .5f;
    [FoldoutGroup("Ledge Climb Anim")] public Vector3 AnimClimbOffset;
    [FoldoutGroup("Ledge Climb Anim")] public Vector3 finalClimbPosOffset;
    [HideInInspector] public Vector3 FinalClimbPos;
    [FoldoutGroup("Ledge Climb Anim")] public AnimationCurve AutoClimbHeightSpeedCurve;
    [FoldoutGroup("Ledge Climb Anim")] public float MinClimbAnimSpeed = 1f;
    [FoldoutGroup("Ledge Climb Anim")] public float MaxClimbAnimSpeed = 2f;
    /// <summary>
    /// Written by the climb and quick-jump coroutines for the animation to read.
    /// </summary>
    [HideInInspector] public float targetAnimClipSpeed = 1f;
    
    //QUICKJUMP
    [FoldoutGroup("QuickJump Anim")] public Vector3 qj_animOffset;
    [FoldoutGroup("QuickJump Anim")] public bool isInQuickJumpAnim;
    /// <summary>
    /// Push time before a quick jump starts falls from qj_timeToPush toward qj_timeToPushMin as
    /// combos build up.
    /// </summary>
    [FoldoutGroup("QuickJump Anim")] public float qj_timeToPush = .5f;
    [FoldoutGroup("QuickJump Anim")] public float qj_timeToPushMin = .1f;
    [FoldoutGroup("QuickJump Anim")][ReadOnly]public float qj_currentTimeToPush = .3f;
    [FoldoutGroup("QuickJump Anim")] public float qj_MinAutoClimbTime = .5f;
    [FoldoutGroup("QuickJump Anim")] public float qj_AutoClimbTime = .5f;
    [FoldoutGroup("QuickJump Anim")] public float qj_MaxClimbAnimSpeed = .5f;
    [FoldoutGroup("QuickJump Anim")] public float qj_MinClimbAnimSpeed = .5f;
    
    
    [FoldoutGroup("QuickJump Anim")] public AnimationCurve qj_AutoClimbHeightSpeedCurve;
    [FoldoutGroup("QuickJump Anim")] [ReadOnly]public float qj_lastQuickJumpTime = 0;
    /// <summary>
    /// A jump that fires within this many seconds of the previous one counts as a combo.
    /// </summary>
    [FoldoutGroup("QuickJump Anim")] public float qj_maxTimeBetweenCombos = .1f;
    
    [FoldoutGroup("QuickJump Anim")] public int qj_maxCombo = 3;
    [FoldoutGroup("QuickJump Anim")] [ReadOnly] public int qj_combos = 1;
    [FoldoutGroup("QuickJump Anim")] [ReadOnly] public float qj_currentPushTime = 0;
 
    
    
    //ledge detection    
    [FoldoutGroup("Ledge Detection")] public float AutoClimbWallMaxDistance = 1f;
    
    
    /// <summary>
    /// Reach of the ledge search above the feet; ledges higher than this are not grabbed.
    /// </summary>
    [FoldoutGroup("Ledge Detection")] public float maxGrabHeight = 1.75f;
    [FoldoutGroup("Ledge Detection")] public float minGrabHeight = .1f;
    [FoldoutGroup("Ledge Detection")] public float _capsuleOffset = .025f;
    [FoldoutGroup("Ledge Detection")] public float horizontalDistanceCheck = .75f;
    [FoldoutGroup("Ledge Detection")] public float maxSlopeAngle = 20f;
    [FoldoutGroup("Ledge Detection")] public float capsuleCastCheckDistance = .75f;
    
    /// <summary>
    /// Centre wall hit shared by WallAutoClimbRaycast (writer), TryGetLedgeGrabPoint and the ledge
    /// climb start in Inputs.
    /// </summary>
    RaycastHit AutoClimbWallHit = new RaycastHit();
    [FoldoutGroup("Ledge Detection")] public CapsuleCollider capsuleCollider;
    RaycastHit _tempWallHit = new RaycastHit();
    [FoldoutGroup("Ledge Detection")] public LayerMask AutoClimbLedgeLayer;
    [FoldoutGroup("Ledge Detection")] public LayerMask AutoClimbLedgeBlock;
    Vector3 _groundAfterClimbPos;
    [FoldoutGroup("Ledge Detection")] public float _groundAfterClimbRadiusTestMult = 1;
    bool _groundAfterClimbFree =false;
    /// <summary>
    /// Only the count returned by the headroom sweep is read, so two slots are enough.
    /// </summary>
    RaycastHit[] _collisionResults = new RaycastHit[2];

    private float _wallPlayerDot = 0;
    public bool showLedgeGrabGizmo;
    private Collider[] _ClimbSphereCols;
    Vector3 _ledgePoint;

    public MouseAnimationController animControllerTEMP;
    
    //checks for ledge
    bool TryGetLedgeGrabPoint(out Vector3 ledgePoint, out Vector3 ledgeNormal,
        float maxClimbHeight, Vector3 PlayerPos)
    {
        // First, rays at maxClimbHeight above the feet must pass over the wall in all three
        // columns, otherwise the wall is taller than reach. Then down-rays from
        // horizontalDistanceCheck ahead find the top. A block layer anywhere rejects it, and at
        // least two columns must be flatter than maxSlopeAngle.
        Vector3 startPos =  PlayerPos;
        ledgePoint = Vector3.zero;
        ledgeNormal = Vector3.zero;
        int normalCount = 0;
        float lowestHeight = transform.position.y+minGrabHeight;
        

        
        for (int i = -1; i <=1 ; i++)
        {
            var leftStart = startPos + new Vector3(0, maxClimbHeight, 0) +
                            modelRoot.right * capsuleCollider.radius * i;
            if (Physics.Raycast(leftStart, modelRoot.forward, horizontalDistanceCheck, AutoClimbLedgeLayer.value, QueryTriggerInteraction.Ignore))
            {
                Debug.DrawLine(leftStart, leftStart + modelRoot.forward * horizontalDistanceCheck, Color.red, 0.2f);
                return false;
            }
            else
            {
                Debug.DrawLine(leftStart, leftStart + modelRoot.forward * horizontalDistanceCheck, Color.red, 0.5f);

            }

            leftStart = leftStart + modelRoot.forward * horizontalDistanceCheck;           
            if (Physics.Raycast(leftStart, Vector3.down, out var hit, maxGrabHeight,
                AutoClimbLedgeLayer.value, QueryTriggerInteraction.Ignore))
            {
                if ((AutoClimbLedgeBlock.value & (1 << hit.collider.gameObject.layer)) != 0)
                { return false; }
                var slopeAngle = Vector3.Angle(hit.normal, Vector3.up);
                
                
                if (slopeAngle < maxSlopeAngle)
                {
                   
                    Debug.DrawLine(leftStart, hit.point, Color.green);
                    normalCount++;
                   

                    // Holds the height of the last flat column hit in column order.
                    lowestHeight = hit.point.y;
                }
                else
                {
                    Debug.DrawRay(leftStart, Vector3.down * maxGrabHeight, Color.red);
                }
            }
        }
        
      if (normalCount < 2)
        {
            return false;
        }

        // The ledge point takes the wall hit's x and z and the found top height.
        ledgePoint = new Vector3(AutoClimbWallHit.point.x, lowestHeight, AutoClimbWallHit.point.z);
        ledgeNormal = AutoClimbWallHit.normal;
        
      var  normalCountVar = 0;
      var ledgeCheckHeightVariation = 0.02f;
      var ledgeCheckHeightAvgValue = 0f;
      Vector3 lastHitPos = ledgePoint;
      // Fine check at the lip: three down-rays from 0.1 above the ledge step into the top by 0.01,
      // about 0.027 and about 0.043. The first sets the reference height, and both others must
      // land within 0.02 of it.
      for (int i = 0; i < 3; i++)
      {
          var leftStart3 = ledgePoint + new Vector3(0, 0.1f , 0) -
                           AutoClimbWallHit.normal * (0.05f *i / 3+0.01f);
          if (Physics.Raycast(leftStart3, Vector3.down, out var hit, 0.3f,
              AutoClimbLedgeLayer.value, QueryTriggerInteraction.Ignore))
          {
              if ((AutoClimbLedgeBlock.value & (1 << hit.collider.gameObject.layer)) != 0)
              { return false; }
              Debug.DrawLine(leftStart3, hit.point, Color.yellow, 0.1f);

              if (i == 0)
              {
                  ledgeCheckHeightAvgValue = hit.point.y;
              }
              else
              {
                  if (Mathf.Abs(hit.point.y - ledgeCheckHeightAvgValue) <= ledgeCheckHeightVariation)
                  {
                      normalCountVar++;
                  }
              }
              Debug.DrawLine(AutoClimbWallHit.point,AutoClimbWallHit.point + AutoClimbWallHit.normal * 0.05f, Color.magenta);
          }

          lastHitPos = hit.point;
      }
        
        if (normalCountVar <2)
        {
            return false; 
        }
        

        // The coarse top height must also agree with the fine reference within 0.02; a step or lip
        // rejects the ledge.
        if (Mathf.Abs(lowestHeight - ledgeCheckHeightAvgValue) > ledgeCheckHeightVariation)
        {
            Debug.DrawLine(ledgePoint, ledgePoint + Vector3.up * 0.05f, Color.red);
            return false;
        }

        
        // A sphere just above the last lip hit must overlap nothing on AutoClimbLedgeLayer, so
        // there is room to stand after climbing.
        _groundAfterClimbPos = lastHitPos + Vector3.up * (capsuleCollider.radius * _groundAfterClimbRadiusTestMult + 0.01f);
        var _testCols = Physics.OverlapSphere(_groundAfterClimbPos,
            capsuleCollider.radius * _groundAfterClimbRadiusTestMult, AutoClimbLedgeLayer.value, QueryTriggerInteraction.Ignore);
        if (_testCols.Length > 0)
        {
            Debug.DrawLine(_groundAfterClimbPos,_groundAfterClimbPos + Vector3.up * 0.05f, Color.red);
            _groundAfterClimbFree = false;
            return false;
        }
        else
        {
            _groundAfterClimbFree = true; 
        }

        return true; 
    }
    /// <summary>
    /// Sorts a found ledge by height. Above minGrabHeight it offers the full climb prompt. Below,
    /// it runs the quick-jump push: a timer builds while the ledge is above step height, the mouse
    /// faces the wall (dot below -0.2) and the stick is held.
    /// </summary>
    private  void DoLedgeCheck()
    {

        if (WallAutoClimbRaycast())
        {
            Vector3 finalLedgePoint;
            Vector3 finalLedgeNormal;
         
            if (TryGetLedgeGrabPoint(out finalLedgePoint, out finalLedgeNormal, maxGrabHeight, transform.position))
            {
                targetLedge = finalLedgePoint;
                _ledgePoint = finalLedgePoint;
                var distToLedge = Mathf.Abs(finalLedgePoint.y - transform.position.y);
                if (distToLedge > minGrabHeight)
                {
                    //is autoClimb

                    if (isWaitingForLumionAnswer)
                    {
                        return;
                    }
                    _uiManager.gameView.ShowInteractButton("climb");
                    DisableSelector();
                    isLedgeFound = true;
                }
                else
                {
                    isLedgeFound = false;
                    
                    if (distToLedge > (mover.stepHeight * capsuleCollider.height) 
                        && _wallPlayerDot < -0.2f 
                        && _inputScreenDirection.magnitude != 0)
                    {
                        qj_currentPushTime += Time.deltaTime;
                    }
                    else
                    {
                        qj_currentPushTime = 0;
                    }
                    
                    
                    // The wall-lean animation starts once the push has lasted over 0.5 s.
                    animControllerTEMP.animator.SetBool("StandWall", qj_currentPushTime > 0.5f);

                    DisableSelector();
                    
                    if (qj_currentPushTime >= 0)
                    {
                        // The combo resets whenever more than qj_maxTimeBetweenCombos has passed
                        // since the last jump, restoring the full push time.
                        if (Time.time - qj_lastQuickJumpTime > qj_maxTimeBetweenCombos)
                        {
                            qj_combos = 0;
                            qj_currentTimeToPush = qj_timeToPush;
                        }

                        var wallForward = finalLedgeNormal;
                        wallForward.y = 0;
                        var wallRot = Quaternion.LookRotation(-wallForward.normalized);

                        // The model turns toward the wall faster as the push fills. At half the
                        // push time and 60 fps the lerp factor is 0.5 times 0.0167 times 5, about
                        // 0.04 per frame.
                        modelRoot.rotation = Quaternion.Lerp(modelRoot.rotation ,wallRot, qj_currentPushTime / qj_currentTimeToPush* Time.deltaTime * 5f);
                    }
                    if ( qj_currentPushTime >= qj_currentTimeToPush)
                    {
                     
                        if (Time.time - qj_lastQuickJumpTime < qj_maxTimeBetweenCombos)
                        {
                            qj_combos++;                            
                        }
                        // With qj_timeToPush 0.5, qj_timeToPushMin 0.1, qj_maxCombo 3 and 1 combo,
                        // the next push takes lerp(0.5, 0.1, 1/3), about 0.37 s.
                        qj_currentTimeToPush = Mathf.Lerp(qj_timeToPush, qj_timeToPushMin, (float)qj_combos / (float)qj_maxCombo);
                        
                        qj_currentPushTime = 0;
                        qj_lastQuickJumpTime = Time.time;
                        StartCoroutine(QuickJumpAnim(_ledgePoint, finalLedgeNormal));
                        _uiManager.gameView.HideInteractButton();

                    }
                }

              
            }
            else
            {
                ClimbCanceled();
            }
        }
        else
        {
            ClimbCanceled();
        }
    }

    /// <summary>
    /// Clears the ledge prompt only if one was shown, and gives the selector back unless a
    /// post-conversation re-enable is still pending.
    /// </summary>
    void ClimbCanceled()
    {
        if (isLedgeFound)
        {
            qj_currentPushTime = 0;
            isLedgeFound = false;
            _uiManager.gameView.HideInteractButton();
        }
        if (!selector.enabled && !waitingUsableActivationAfterConv)
        {
            EnableSelector();
        }

        animControllerTEMP.animator.SetBool("StandWall",false);
    }


    #endregion

    #region CameraControls
    

    /// <summary>
    /// Cinemachine shows the highest-priority camera, so setting playerCam to 30 and the others to
    /// 20 or 0 hands control back to the player camera.
    /// </summary>
    public void NormalCamera()
    {
        
        CurrentCam = playerCam;
        tunnelCam.Priority = 20;
        sewerCam.Priority = 20;
        vineClimbCam.Priority = 20;
        defaultDialogueCam.Priority = 0;
        playerCam.Priority = 30;
    }
    

    /// <summary>
    /// Aims the dialogue camera at the midpoint between player and partner, 0.04 higher. A look-at
    /// target further than about 0.45 (squared distance 0.2) from the partner snaps there; a nearer
    /// one tweens over 1 s.
    /// </summary>
    public void DialogueCamera(Transform target)
    {
        playerCam.Priority = 20;

        var tar = (base.transform.position + (target.position - base.transform.position)*0.5f);
        tar.y += 0.04f;
            
        defaultDialogueCam.m_LookAt.DOComplete();
        if (Vector3.SqrMagnitude(defaultDialogueCam.m_LookAt.position - target.transform.position) > 0.2f)
        { defaultDialogueCam.m_LookAt.transform.position = tar; }
        else
        {defaultDialogueCam.m_LookAt.DOMove( tar,1f);}
        CurrentCam = defaultDialogueCam;
        defaultDialogueCam.Priority = 30;
    }

    /// <summary>
    /// Both overloads turn the model and the forward helper around Y only over 0.5 s.
    /// SetUpdate(true) makes the tweens run on unscaled time, so they still play at timeScale 0.
    /// </summary>
    public void LookAt(Transform target)
    {
        var tar = target.transform.position;
        modelRoot.transform.DOComplete();
        modelRoot.transform.DOLookAt(tar, .5f, AxisConstraint.Y).SetUpdate(true);
        ForwardHelper.transform.DOComplete();
        ForwardHelper.transform.DOLookAt(tar, .5f, AxisConstraint.Y).SetUpdate(true);
        
    }
    public void LookAt(Vector3 target)
    {
        modelRoot.transform.DOComplete();
        modelRoot.transform.DOLookAt(target, .5f, AxisConstraint.Y).SetUpdate(true);
        ForwardHelper.transform.DOComplete();
        ForwardHelper.transform.DOLookAt(target, .5f,AxisConstraint.Y).SetUpdate(true);
        
    }
    
    /// <summary>
    /// Recenters the vine camera at once, so the climb starts facing the trellis.
    /// </summary>
    public void VineClimbCamera()
    {
        CurrentCam = vineClimbCam;
        vineClimbCam.Priority = 30;
        vineClimbCam.m_RecenterToTargetHeading.RecenterNow();
        playerCam.Priority = 20;
        tunnelCam.Priority = 20;
        crouchCam.Priority = 20;
        sewerCam.Priority = 20;
    }

    public void TunnelCamera()
    {
        CurrentCam = tunnelCam;
        tunnelCam.Priority =  30;
        playerCam.Priority = 20;
        vineClimbCam.Priority = 20;
        crouchCam.Priority = 20;
        sewerCam.Priority = 20;
    }

    public void CrouchCamera()
    {
    }

    /// <summary>
    /// Same priority pattern as the other camera switches, with the sewer camera on top.
    /// </summary>
    public void SewerCamera()
    {
        CurrentCam = sewerCam;
        sewerCam.Priority = 30;
        playerCam.Priority = 20;
        vineClimbCam.Priority = 20;
        tunnelCam.Priority = 20;
        crouchCam.Priority = 20;
    }

    /// <summary>
    /// recenterSpeed scales the per-frame X-axis correction; the two thresholds set when
    /// recentering starts and when it stops.
    /// </summary>
    [BoxGroup("recenter")] public float recenterSpeed = 15f;
    [BoxGroup("recenter")] public float recenterAngleThreshold = 0.1f;
    [BoxGroup("recenter")] public float recenterAngleThresholdRest = 0.1f;
    private float lastRecenterTime;

    /// <summary>
    /// Turns the camera around until it faces the model's heading. Each frame adds recenterSpeed
    /// times fixedDeltaTime times the signed angle: 15, 0.02 and 30 degrees give a 9-degree step.
    /// It stops when the angle is small, on any move input, when the angle changes sign, or after 2
    /// s.
    /// </summary>
    IEnumerator RecenterSeq()
    {
        canMoveCamera = false;
        IsInPlayerTriggeredRecentering = true;
        var camForward = _camera.transform.forward;
        var modelForward = modelRoot.transform.forward;
        camForward.y = 0;
        modelForward.y = 0;
        var angle = Vector3.SignedAngle(camForward.normalized, modelForward.normalized, Vector3.up);
        var signe = Mathf.Sign(angle);
        float duration = 2f;
        float t = 0f;

        if (Mathf.Abs(angle) >= recenterAngleThresholdRest)
        {
            while (Mathf.Abs(angle) >= recenterAngleThreshold && _horizontalInput == 0 && _verticalInput == 0 && Mathf.Sign(angle) == signe && t < duration )
            {
                CurrentCam.m_XAxis.Value -= recenterSpeed * Time.fixedDeltaTime * -angle;

                camForward = _camera.transform.forward;
                camForward.y = 0;
                modelForward = modelRoot.transform.forward;
                modelForward.y = 0;
                angle = Vector3.SignedAngle(camForward,  modelForward, Vector3.up);
                
                t += Time.deltaTime;
                yield return null;
            }
        }


        lastRecenterTime = Time.time;
        canMoveCamera = true;

        yield return new WaitForEndOfFrame();
        IsInPlayerTriggeredRecentering = false;
    }

    public void RecenterCameraFast()
    {
        StartCoroutine(RecenterSeq());
    }

    /// <summary>
    /// Eases the current camera's vertical axis linearly to 0.5 over 0.75 s; the last frame stops
    /// just short of 0.5.
    /// </summary>
    public IEnumerator RecenterCamYSeq()
    {
        float duration = 0.75f;
        float startVal = CurrentCam.m_YAxis.Value;
        float endVal = 0.5f;
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            CurrentCam.m_YAxis.Value = Mathf.Lerp(startVal, endVal, t / duration);
            yield return null;
        }
    }

    /// <summary>
    /// CamLookUp's local height moves between panUp_defaultY and panUp_max while looking up past
    /// the bottom of the orbit.
    /// </summary>
    private float panUpCurrentTime = 0f;
    private float panUp_defaultY = .1203f;
    private float panUp_max = .75f;
    private float panUp_aimSpeed = .5f;
    private float panUp_recenterSpeed = 5f;
    private float panUp_recenterTime = 2f;
    
    #endregion

    #region Shock Melee


    [FoldoutGroup("Hooks")] public UnityEvent OnAutoClimb;

    /// <summary>
    /// Shared by ShockMelee and the sprint auto-shock; each overlap query returns at most 10
    /// colliders.
    /// </summary>
    private Collider[] _shockMeleeColliders = new Collider[10];
    public int maxShockHits = 10;
    /// <summary>
    /// One shock press, with three outcomes: while riding it speeds up the follower; near a wire
    /// anchor it enters the wire, or lets a locked anchor respond; otherwise it hits every
    /// EletrickTarget in ShockMeleeRadius, up to maxShockHits. The cooldown restores canShock after
    /// ShockMeleeCooldown.
    /// </summary>
    void ShockMelee()
    {
        
        canShock = false;
        SetPlayerShaderEletrik(true);
        Invoke("ShockMeleeCooldownOver", ShockMeleeCooldown);
        if (currentPlayerState == PlayerState.inWire)
        {
            // Speed is multiplied by 1.5, then by 1.25 and clamped to 1.5 to 3. For example, 1
            // becomes 1.875, and 2 becomes 3.75, which is clamped to 3.
            EletrikSplineFollower.followSpeed *= 1.5f;
            EletrikSplineFollower.followSpeed = Mathf.Clamp(EletrikSplineFollower.followSpeed*1.25f, 1.5f,3f);
            VIZ_ShockSingle.transform.position = EletrikSplineFollower.transform.position;
            // Turning the effect off and on restarts it even if it was still playing.
            VIZ_ShockSingle.SetActive(false);
            VIZ_ShockSingle.SetActive(true);
        }
        else
        {
            
            if (TargetWireAnchor != null)
            {
                EletrikSplineFollower.followSpeed = TargetWireAnchor.travelSpeed;
            }
            ResetVelocity();
            
            OnShockExplosion.Invoke();
            VIZ_ShockSingle.transform.localPosition = Vector3.zero;
            VIZ_ShockSingle.SetActive(false);
            VIZ_ShockSingle.SetActive(true);
           
            
            if (TargetWireAnchor != null)
            {
                if (TargetWireAnchor.IsLocked)
                {
                    TargetWireAnchor.OnTryEnterLocked();
                }
                else
                {
                    // Controls are blocked before either entry path. Anchors with a box animator
                    // go through the animated sequence; others enter immediately.
                    BLOCKCONTROLS("ENTERWIRE");
                    isInWire = true;
                    if (TargetWireAnchor.WireBoxAnimator != null)
                    {
                        EnterWireSequenceStart();        
                    }
                    else
                    {
                        EnterWire(); 
                    }
                }
            }
            else
            {
                
                var dmgableCount =0;
                var dmgCount = 0;
                dmgableCount =  
                    Physics.OverlapSphereNonAlloc(transform.position, ShockMeleeRadius,_shockMeleeColliders, ShockablePropsLayers.value, QueryTriggerInteraction.Collide);
                
                    if (dmgableCount > 0)
                    {
                        for (var i = 0; i < dmgableCount; i++)
                        {
                            if (_shockMeleeColliders[i].gameObject.GetComponent<EletrickTarget>() != null && dmgCount < maxShockHits)
                            {
                                _shockMeleeColliders[i].gameObject.GetComponent<EletrickTarget>().OnHit();
                                dmgCount += 1;
                            }
                        }
                        
                    }

                _playerGlobalData.VIBRATION.DoSmallVibration();
            }

        }
    }
    bool isInSprintShock = false;
    /// <summary>
    /// Pulses while the sprint runs: after a random wait inside SprintShockFrequency, each prop
    /// with dropEnergyOnHit in SprintShockRadius gets a pooled trail effect thrown at it.
    /// </summary>
    IEnumerator DoSprintAutoShock()
    {
        isInSprintShock = true;
        float t = 0f;
        VIZ_AutoShockFX.SetActive(false);
        VIZ_AutoShockFX.SetActive(true);
        while (ElectrickMode ||  t >= elecModeTimeUpgraded)
        {
            t += Time.deltaTime;
            var dmgableCount =0;
            dmgableCount =  
            Physics.OverlapSphereNonAlloc(transform.position, SprintShockRadius,_shockMeleeColliders, ShockablePropsLayers.value, QueryTriggerInteraction.Collide);
            if (dmgableCount > 0)
            {
                for (var i = 0; i < dmgableCount; i++)
                {
                    if (_shockMeleeColliders[i].gameObject.GetComponent<InteractableStaticProp>() != null)
                    {
                        var prop = _shockMeleeColliders[i].gameObject.GetComponent<InteractableStaticProp>();
                        if (prop.dropEnergyOnHit)
                        {
                            // SimplePool supplies the effect object; it is deactivated before
                            // ThrowToTarget takes it over.
                            var effect = SimplePool.Spawn(VFX_PrefabAutoshock, transform.position,
                                Quaternion.identity).GetComponent<FX_AutoShockTrail>();
                            effect.gameObject.SetActive(false);
                            effect.ThrowToTarget(prop);
                        }
                           
                    }
                   
                }
                        
            }

            yield return new WaitForSeconds(UnityEngine.Random.Range(SprintShockFrequency.x, SprintShockFrequency.y));

        }
        VIZ_AutoShockFX.SetActive(false);
        isInSprintShock = false;

    }

    /// <summary>
    /// Ends the shock cooldown and turns the electric shader off again.
    /// </summary>
    void ShockMeleeCooldownOver()
    { canShock = true;
        SetPlayerShaderEletrik(false);}

    /// <summary>
    /// Both overloads do the same thing: they set the material's _Electrik and the global
    /// ElectrikAim to 1 or 0.
    /// </summary>
    public void SetPlayerShaderEletrik(bool b,string from)
    {
        if (b)
        {
            MAT_main.SetFloat("_Electrik",1.0f);
            Shader.SetGlobalFloat("ElectrikAim", 1.0f);
        }
        else
        {
            MAT_main.SetFloat("_Electrik",0.0f);
            Shader.SetGlobalFloat("ElectrikAim", 0.0f);
        }
    }

    public void SetPlayerShaderEletrik(bool b)
    {
        if (b)
        {
            MAT_main.SetFloat("_Electrik",1.0f);
            Shader.SetGlobalFloat("ElectrikAim", 1.0f);
        }
        else
        {
            MAT_main.SetFloat("_Electrik",0.0f);
            Shader.SetGlobalFloat("ElectrikAim", 0.0f);
        }
    }
    #endregion
    
    #region wire
    /// <summary>
    /// The follower is switched off while its spline, start percent, direction and PingPong wrap
    /// are set, then switched on. A Beginning anchor starts at 0 going forward, and an End anchor
    /// starts at 1 going backward.
    /// </summary>
    void EnterWire()
    {
        EletrikSplineFollower.gameObject.SetActive(false);
        VIZ_Electrik.SetActive(true);
        currentWireAnchor = TargetWireAnchor;
        currentWire = currentWireAnchor.Wire;
        EletrikSplineFollower.spline = currentWire;

        if (currentWireAnchor.CameraRig != null)
        {
            currentWireAnchor.CameraRig.SetActive(true);
        }

        switch (currentWireAnchor.Position)
        {
            
            case WireAnchor.WireAnchorMode.Beginning:
                WireStartPercent = 0;
                EletrikSplineFollower.motion.direction = Spline.Direction.Forward;
                break;
            case WireAnchor.WireAnchorMode.End:
                WireStartPercent = 1;
                EletrikSplineFollower.motion.direction = Spline.Direction.Backward;
                break;
        }

        WireCurrentPercent = WireStartPercent;
        EletrikSplineFollower.SetPercent(WireStartPercent, false, false);

        EletrikSplineFollower.motion.applyPosition = true;
        EletrikSplineFollower.wrapMode = SplineFollower.Wrap.PingPong;
        
        EletrikSplineFollower.gameObject.SetActive(true);
        currentPlayerState = PlayerState.inWire;
        VIZ_Electrik.transform.localScale = VIZ_ElectrikInitScale;
        _playerGlobalData.VIBRATION.DoMediumVibration();
    }

    /// <summary>
    /// Hides the mouse, stops the radar and restarts the entry effect at the start position, with
    /// its attractor on the anchor's VFX point.
    /// </summary>
    IEnumerator LerpViz_EletrikToWireBox(Vector3 StartPos, Vector3 tarPos)
    {
        HidePlayerVisual();
        EndLightbulbDetection();
        VIZ_EnterWireFx.transform.position = StartPos;
        VIZ_EnterWireAttractor.transform.position = TargetWireAnchor.VFXPos.position;
        VIZ_EnterWireFx.SetActive(false);
        VIZ_EnterWireFx.SetActive(true);
        yield return null;
    }

    /// <summary>
    /// Starts the anchor's entry animation and the travel speed; EnterWireSequenceEnd finishes the
    /// entry later.
    /// </summary>
    void EnterWireSequenceStart()
    {
            _uiManager.gameView.HideInteractButton();
       
      
       TargetWireAnchor.AnimEnter();
       EletrikSplineFollower.followSpeed = TargetWireAnchor.travelSpeed;
        StartCoroutine(LerpViz_EletrikToWireBox(transform.position,
            TargetWireAnchor.transform.position));
        ResetVelocity();
    }
    /// <summary>
    /// Moves the player to the linked anchor's exit before starting the ride. groundHeight is set
    /// to the exit height, so landing there later is not measured as a fall from before the ride.
    /// The player camera is refreshed 0.5 s later.
    /// </summary>
    public void EnterWireSequenceEnd()
    {
        TeleportPlayerAfterWire();
        EnterWire();
        groundHeight = TargetWireAnchor.LinkedAnchor.ExitPosition.position.y;
        Invoke("RefreshPlayerCamInWire",0.5f);
        GetFarWireMesh();
        VIZ_AutoShockFX.SetActive(false);
        VIZ_Pwr_Fx.gameObject.SetActive(false);
        VIZ_Pwr_Trail.gameObject.SetActive(false);
    }

    void RefreshPlayerCamInWire()
    {
        playerCam.gameObject.SetActive(false);
        playerCam.gameObject.SetActive(true);
    }
    /// <summary>
    /// Three paths: no anchor forces a plain exit; a quick-travel wire jumps to the linked exit and
    /// finishes at once; otherwise the linked box plays its exit animation, the player moves to its
    /// exit point and isInExitSequence holds until ExitWireSequenceEnd.
    /// </summary>
    public void ExitWireSequenceStart()
    {
        if (currentWireAnchor == null)
        {
            ForceExitWire();
        }
        else if (currentWireAnchor.isQuickTravelWire)
        {
            VIZ_Electrik.SetActive(false);
            transform.position = currentWireAnchor.LinkedAnchor.ExitPosition.position;
            ExitWireSucess();
        }
        else
        {
            if (!isInExitSequence)
            {
                VIZ_Electrik.SetActive(false);
                isInExitSequence = true;
                
                currentWireAnchor.LinkedAnchor.AnimExit();
                transform.position = currentWireAnchor.LinkedAnchor.ExitPosition.position;
                // The velocity turner is turned to the exit's heading, so the mouse walks out
                // facing away from the box.
                _VelocityTurner.currentYRotation =
                    currentWireAnchor.LinkedAnchor.ExitPosition.rotation.eulerAngles.y;
            }
        }

        VIZ_EnterWireFx.SetActive(false);
        
        shaderWirePos.OnDisable();

    }

    public void ExitWireSequenceEnd()
    {
        ExitWireSucess();

    }

    /// <summary>
    /// Needs currentWireAnchor set. It releases the camera rig, hits the linked box blocker, resets
    /// wire state, returns controls and brings back the sprint and electric effects hidden on
    /// entry.
    /// </summary>
    public void ExitWireSucess()
    {
        if (currentWireAnchor.CameraRig != null)
        {
            currentWireAnchor.DeactivateCamera(0.25f);
        }

        if (currentWireAnchor.LinkedAnchor != null)
        {
            if (currentWireAnchor.LinkedAnchor.BoxBlocker != null)
            {
                currentWireAnchor.LinkedAnchor.BoxBlocker.OnHit();
            }
            
            if (currentWireAnchor.LinkedAnchor.WireBoxAnimator != null && !isInExitSequence)
            {
                currentWireAnchor.LinkedAnchor.AnimExit();
            }
        }
        
        currentWire = null;
        currentWireAnchor = null;
        EletrikSplineFollower.motion.applyPosition = false;
        currentPlayerState = PlayerState.Normal;
        VIZ_Electrik.SetActive(false);

        EletrikSplineFollower.gameObject.SetActive(false);
        RETURNCONTROLS();
        isInExitSequence = false;

        isInWire = false;
        if (isInSprintShock)
        {VIZ_AutoShockFX.SetActive(true);}

        if (ElectrickMode)
        {
            VIZ_Pwr_Fx.gameObject.SetActive(true);
            VIZ_Pwr_Trail.Clear();
            VIZ_Pwr_Trail.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Places the player for a ride. NoExit uses only the exit position; an exit transform also
    /// sets rotation and recenters the camera. Otherwise the spline is sampled at the rounded
    /// percent, so 0.7 gives the end and 0.3 the start.
    /// </summary>
    void TeleportPlayerAfterWire()
    {
        if (TargetWireAnchor.NoExit)
        {
            transform.position = TargetWireAnchor.LinkedAnchor.ExitPosition.position;
            return;
        }
        if (TargetWireAnchor.LinkedAnchor.ExitPosition != null)
        {
            transform.position = TargetWireAnchor.LinkedAnchor.ExitPosition.position;
            modelRoot.transform.rotation = TargetWireAnchor.LinkedAnchor.ExitPosition.rotation;
            ForwardHelper.transform.localRotation = Quaternion.identity;
            playerCam.m_RecenterToTargetHeading.RecenterNow();
        }
        else
        {
            transform.position = currentWire.EvaluatePosition(Mathf.RoundToInt(WireCurrentPercent) * 1);
        }
    }

    /// <summary>
    /// Like ForceExitWire but with a slower camera release, and it leaves the follower object and
    /// visuals as they are.
    /// </summary>
    public void ExitWireFail()
    {
        if (currentWireAnchor.CameraRig != null)
        {
            currentWireAnchor.DeactivateCamera(0.5f);
        }

        currentWire = null;
        currentWireAnchor = null;
        EletrikSplineFollower.motion.applyPosition = false;
        currentPlayerState = PlayerState.Normal;
        VIZ_Electrik.SetActive(false);
        RETURNCONTROLS();
    }

    /// <summary>
    /// The double argument is not read. Turning applyPosition off stops the PingPong follower from
    /// carrying the player back along the wire before the exit runs.
    /// </summary>
    public void OnWireEndReached(double d)
    {
        EletrikSplineFollower.motion.applyPosition = false;

        if (!isInExitSequence)
        {
            ExitWireSequenceStart();
        }
    }
    #endregion

    #region Events

    

    /// <summary>
    /// Leaving a neighborhood ends the radar, electric mode and wire-mesh focus and resets speed.
    /// It clears neighbIntroDone so the fall respawn waits for OnLoadingOver. Controls are blocked
    /// after 1 real-time second, which passes even when timeScale is 0.
    /// </summary>
    public void OnNeighborhoodExit()
    {
       EndLightbulbDetection();
       UpdateKibblinFollowingVar(false);
       if(ElectrickMode)
       {
           ExitEletricMode();
           if (isInSprintShock)
           { StopCoroutine(DoSprintAutoShock());}
       }
       GetFarWireMesh();
       movementSpeed = initSpeed;
        neighbIntroDone = false;
        StartCoroutine(ExitNeighSeq());
        Debug.Log("EXIT neighb");
    }
    IEnumerator ExitNeighSeq()
    {
        yield return new WaitForSecondsRealtime(1f);
        BLOCKCONTROLS("exit neighb");
    }

    /// <summary>
    /// Entering a neighborhood ends any wire ride, drops the anchor focus and clears the global
    /// PHOTO shader flag.
    /// </summary>
    public void OnNeighborhoodEnter(NeighborhoodManager n)
    {
        UpdateKibblinFollowingVar(false);
        if (currentPlayerState == PlayerState.inWire)
        {
            ForceExitWire();
        }
       GetFarWire();
        Shader.SetGlobalFloat("PHOTO", 0.0f);
    }

    /// <summary>
    /// Returns controls unless a cutscene runs, restores the radar from the upgrade and marks the
    /// neighborhood intro done, which enables the fall respawn.
    /// </summary>
    public void OnLoadingOver()
    {
        if (_playerGlobalData.GAMESTATE != PlayerGlobalData.GameState.cutscene)
        { RETURNCONTROLS(); }
        
        
        
        if (_playerGlobalData.upg_radar.equipped)
        {
            StartLightbulbDetection();
            _uiManager.gameView.ShowRadarEquipped(true);
        }
        else
        {
            _uiManager.gameView.ShowRadarEquipped(false);           
            EndLightbulbDetection();
        }
        
        Shader.SetGlobalFloat("GUARDIAN_MODE",0);
       
        neighbIntroDone = true;
    }

    /// <summary>
    /// Does nothing before story flag 4. Otherwise the check runs every 0.5 s, first after 0.5 s;
    /// EndLightbulbDetection's CancelInvoke removes every scheduled repeat.
    /// </summary>
    public void StartLightbulbDetection()
    {
        if (PlayerGlobalData.Instance.CurrentStoryFlag < 4)
        {
            return;
        }
        _uiManager.gameView.SetLightbulbIndicator(false);
        VIZ_lightbulbtrackFX.SetActive(false);
        InvokeRepeating("LightbulbDetectionLoop",.5f, 0.5f);
    }

    public void EndLightbulbDetection()
    {
        _uiManager.gameView.SetLightbulbIndicator(false);
        VIZ_lightbulbtrackFX.SetActive(false);
        CancelInvoke("LightbulbDetectionLoop");
    }

    /// <summary>
    /// Lights the HUD indicator and the tracking effect while the closest lightbulb is within 2
    /// units, and turns both off otherwise.
    /// </summary>
    void LightbulbDetectionLoop()
    {
        if (_playerGlobalData._neighborhoodManager != null)
        {
            closestLightbulbDist = _playerGlobalData._neighborhoodManager.GetClosestLightbulbDistance();
            if (closestLightbulbDist <= 2f)
            {
                _uiManager.gameView.SetLightbulbIndicator(true);
                VIZ_lightbulbtrackFX.SetActive(true);
            }
            else
            {
                _uiManager.gameView.SetLightbulbIndicator(false);
                VIZ_lightbulbtrackFX.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Exit for any state, even without an anchor. It clears wire state, hides the wire effect,
    /// returns controls and shows the mouse again.
    /// </summary>
    public void ForceExitWire()
    {
        if (currentWireAnchor != null && currentWireAnchor.CameraRig != null)
        {
            currentWireAnchor.DeactivateCamera(0.25f);
        }

        currentWire = null;
        currentWireAnchor = null;
        EletrikSplineFollower.motion.applyPosition = false;
        currentPlayerState = PlayerState.Normal;
        VIZ_Electrik.SetActive(false);
        EletrikSplineFollower.gameObject.SetActive(false);
        RETURNCONTROLS();
        isInExitSequence = false;
        ShowPlayerVisual();
    }

    /// <summary>
    /// Cooldown-over effect: over 0.5 s the body material lerps toward Mat_Body[0] while the
    /// electric colour fades in along curve_PowerCooldownUp. Renderer.materials returns an array,
    /// so it is assigned back every frame.
    /// </summary>
    public IEnumerator VIZ_PowerUp()
    {
        int id_elekColor = Shader.PropertyToID("_EletrickColor");
        float duration = 0.5f;
        SetPlayerShaderEletrik(false, "Viz powerDown");
        var matsBody_anim = MouseSkinnedMesh.materials;
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            matsBody_anim[0].Lerp(matsBody_anim[0],Mat_Body[0],curve_PowerCooldownUp.Evaluate(t));
            matsBody_anim[0].SetColor(id_elekColor, MouseElectrickColor * curve_PowerCooldownUp.Evaluate(t/duration));
            MouseSkinnedMesh.materials = matsBody_anim;
            yield return null;

        }
        matsBody_anim[0].SetColor(id_elekColor, MouseElectrickColor);
        MouseSkinnedMesh.materials = matsBody_anim;
        FX_PowerCooldown.gameObject.SetActive(false);
        FX_PowerCooldown.gameObject.SetActive(true);
        _playerGlobalData.VIBRATION.DoSmallVibration();
    }
    /// <summary>
    /// Exit effect over 1 s: fur and both body slots lerp back to the normal materials and the
    /// electric colour fades out. It then snaps the final state, turns the colour black and shows
    /// the fur layers hidden on entry.
    /// </summary>
    public IEnumerator VIZ_PowerDown()
    {
        float duration = 1f;

        SetPlayerShaderEletrik(false,  "Viz powerDown");
        EndSprint();
        VIZ_Pwr_Fx.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        int id_elekColor = Shader.PropertyToID("_EletrickColor");
            var matsBody_anim = MouseSkinnedMesh.materials;
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            MAT_furA.Lerp(MAT_furA, Mat_Fur, t);
            matsBody_anim[0].Lerp(matsBody_anim[0],Mat_Body[0],curve_ExitElecMode.Evaluate(t));
            matsBody_anim[1].Lerp(matsBody_anim[1],Mat_Body[1],curve_ExitElecMode.Evaluate(t));
            matsBody_anim[0].SetColor(id_elekColor, MouseElectrickColor * curve_ExitElecMode.Evaluate(1-t/duration));
            MouseSkinnedMesh.materials = matsBody_anim;
            yield return null;

        }

        MouseFurB.gameObject.SetActive(true);
        MouseFurC.gameObject.SetActive(true);
        
        VIZ_Pwr_Fx.gameObject.SetActive(false);
        VIZ_Pwr_Trail.gameObject.SetActive(false);
        MAT_furA.Lerp(MAT_furA, Mat_Fur,1);
        matsBody_anim[0].Lerp(matsBody_anim[0],Mat_Body[0],1);
        matsBody_anim[1].Lerp(matsBody_anim[1],Mat_Body[1],1);
        matsBody_anim[0].SetColor(id_elekColor, Color.black);
        MouseSkinnedMesh.materials = matsBody_anim;
        EndSprint();

    }
    

    /// <summary>
    /// Makes the electric-wall layer passable: layer 11 ignores it and the ground sensor stops
    /// detecting it. It turns off fall catching, swaps to the power materials and hides two fur
    /// layers. It then starts the mode timer, loads the cooldown and starts the sprint.
    /// </summary>
    public void EnterElectricMode()
    {
        ElectrickMode = true;
        Physics.IgnoreLayerCollision(11, eletrickWallsCollisionLayers, true);
        mover.sensor.layermask &= ~(1 << eletrickWallsCollisionLayers);
        _canDetectFall = false;

        var matsBody_anim = MouseSkinnedMesh.materials;
        matsBody_anim[0].Lerp(matsBody_anim[0],Mat_Pwr_Body[0],1);
        matsBody_anim[1].Lerp(matsBody_anim[1],Mat_Pwr_Body[1],1);
            
        
        
        matsBody_anim[0].SetColor("_EletrickColor", MouseElectrickColor);
        MouseSkinnedMesh.materials = matsBody_anim;
        MAT_furA.Lerp(MAT_furA, Mat_Pwr_Fur,1f);
        MouseFurB.gameObject.SetActive(false);
        MouseFurC.gameObject.SetActive(false);
        
        
        VIZ_Pwr_Fx.gameObject.SetActive(true);
        VIZ_Pwr_Trail.Clear();
        VIZ_Pwr_Trail.gameObject.SetActive(true);
        OnShockExplosion.Invoke();
        _currentElecModeTime = 0 ;
        currentElecModeCooldown = elecModeCooldown;
        StartSprint();
        SetPlayerShaderEletrik(true,"enter elec");
        _playerGlobalData.VIBRATION.DoMediumVibration();
    }
    public event VoidEvent OnShockExplosion;
    public event VoidEvent OnAutoClimbJump;
    public event VoidEvent OnAutoClimbStart;
    public event VoidEvent OnAutoClimbHeightReached;
    public event VoidEvent OnQuickJump;
    public event VoidEvent OnQuickJumpEnd;
    public event VoidEvent OnWallClimbStart;
    public event VoidEvent OnWallClimbExit;
    public event VoidEvent OnFallImpact;
    public event VoidEvent OnSmallFallImpact;
    public event VoidEvent OnControlReturned;
    public event VoidEvent OnControlBlocked;
    public event VoidEvent OnConversationStart;
    public event VoidEvent OnConversationEnd;
    public event VoidEvent OnFallCatchStart;
    public event VoidEvent OnFallCatchClimb;
    /// <summary>
    /// Parameterless delegate type used by every event above.
    /// </summary>
    public delegate void VoidEvent();
    /// <summary>
    /// _currentElecModeTime is set far above either limit, so the timer reads as expired.
    /// Collisions and sensor detection of electric walls come back, and fall catching returns after
    /// 1 s.
    /// </summary>
    public void ExitEletricMode()
    {
        SetPlayerShaderEletrik(false, "exit Elec");
        _currentElecModeTime = 99 ;
        // EndSprint resets the multiplier before speed is computed, so the boosted value does not
        // persist.
        EndSprint();
        if (isInSewers)
        { movementSpeed = sewerSpeed * MinigameOverrideSpeed * _currentSprintSpeedMult; }
        else
        { movementSpeed = initSpeed * MinigameOverrideSpeed * _currentSprintSpeedMult; }
        ElectrickMode = false;

        Physics.IgnoreLayerCollision(11, eletrickWallsCollisionLayers, false);
        mover.sensor.layermask |= (1 << eletrickWallsCollisionLayers);    
        Invoke("EnableFallCatchDetection", 1f);
        VIZ_AutoShockFX.gameObject.SetActive(false);
        StartCoroutine(VIZ_PowerDown());
    }


    /// <summary>
    /// With the sprint upgrade the speed factor is SprintSpeedMultiplier and the auto-shock loop
    /// starts; without it the factor is DefaultSprintMultiplier. With initSpeed 1, Update then sets
    /// 1.5 or 1.1.
    /// </summary>
    public void StartSprint()
{
    if (_playerGlobalData.upg_sprint.purchased)
    {
        isInBoost = true;
        _currentSprintSpeedMult = SprintSpeedMultiplier;
        StartCoroutine(DoSprintAutoShock());
    }
    else
    {
        isInBoost = true;
        _currentSprintSpeedMult = DefaultSprintMultiplier ;
    }
}
/// <summary>
/// Resets the boost flag and factor; the speed itself changes at the next recompute.
/// </summary>
public void EndSprint()
{
    isInBoost = false;
    _currentSprintSpeedMult = 1f;
}
    
    
    

    /// <summary>
    /// Completes any running glow tweens, sets _HitGlow to 1 on all four materials and fades it to
    /// 0 over 0.2 s with OutCirc easing.
    /// </summary>
    public void CollectEnergy()
    {
        MAT_main.DOComplete();
        MAT_furA.DOComplete();
        MAT_furB.DOComplete();
        MAT_furC.DOComplete();

        
        MAT_main.SetFloat(shader_HitGlow, 1);
        MAT_furA.SetFloat(shader_HitGlow, 1);
        MAT_furB.SetFloat(shader_HitGlow, 1);
        MAT_furC.SetFloat(shader_HitGlow, 1);


        MAT_main.DOFloat(0, shader_HitGlow, 0.2f).SetEase(Ease.OutCirc);
        MAT_furA.DOFloat(0, shader_HitGlow, 0.2f).SetEase(Ease.OutCirc);
        MAT_furB.DOFloat(0, shader_HitGlow, 0.2f).SetEase(Ease.OutCirc);
        MAT_furC.DOFloat(0, shader_HitGlow, 0.2f).SetEase(Ease.OutCirc);
    }

    #endregion

    #region belt
    public void GetNearLightbulb()
    {
    }

    public void GetFarLightbulb()
    {
    }

    /// <summary>
    /// Shows the shock prompt; leaving the Shock trigger hides the interact prompt.
    /// </summary>
    public void GetNearShockPrompt()
    { _uiManager.gameView.ShowShockButton();}
    void GetFarShockPrompt()
    {
        _uiManager.gameView.HideInteractButton();
    }

    /// <summary>
    /// Also runs every frame from OnTriggerStay, so the approach animation and camera focus are
    /// requested again while inside the anchor trigger. The travel prompt needs the shock power and
    /// no ride in progress.
    /// </summary>
    public void GetNearWire(GameObject tar)
    {
        TargetWireAnchor = tar.GetComponent<WireAnchor>();
        if (TargetWireAnchor.WireBoxAnimator != null)
        {
            TargetWireAnchor.AnimGetNear();
            TargetWireAnchor.FocusCamera(true);
        }

        if (!isInWire)
        {
            if (_playerGlobalData.pwr_ElectrickShock)
            {
                _uiManager.gameView.ShowTravelButton();
            }
        }

        
    }


    /// <summary>
    /// Needs the electric-mode power and no ride. A previously focused mesh is released before the
    /// new one is taken, and the prompt is skipped when the mesh hides it.
    /// </summary>
    public void GetNearWireMesh(GameObject tar)
    {
        if (!_playerGlobalData.pwr_ElectrickMode || isInWire)
         {   return;}
        
        if (_nearestWireMesh != null)
        {
            _nearestWireMesh.OnPlayerGetFar();
             _nearestWireMesh= null;
        }
        _nearestWireMesh = tar.GetComponent<WireMeshEffect>();
        _nearestWireMesh.OnPlayerGetNear(this);
        if (!_nearestWireMesh.HideHelpPrompt)
        { _uiManager.gameView.ShowElekButton();}
       
    }

    /// <summary>
    /// Does nothing without the electric-mode power; otherwise it hides the prompt and releases the
    /// focused mesh.
    /// </summary>
    public void GetFarWireMesh()
    {
        if (!_playerGlobalData.pwr_ElectrickMode)
        { return; }
       
        _uiManager.gameView.HideInteractButton();
        if (_nearestWireMesh != null)
        {
               _nearestWireMesh.OnPlayerGetFar();
               _nearestWireMesh= null;
        }
        _uiManager.gameView.HideInteractButton();
    }

    private float PreWiremeshSpeed = 1f;
    /// <summary>
    /// Passing through a wire mesh quarters the speed (1.5 becomes 0.375) and schedules revertSpeed
    /// after 0.3 s.
    /// </summary>
    public void OnPassedThroughWireMesh()
    {
        PreWiremeshSpeed = movementSpeed * MinigameOverrideSpeed * _currentSprintSpeedMult;
        movementSpeed *= 0.25f;
        Invoke("revertSpeed", .3f);
        OnShockExplosion.Invoke();
        _uiManager.gameView.HideInteractButton();
    }

    /// <summary>
    /// The stored speed is restored only while still in electric mode.
    /// </summary>
    public void revertSpeed()
    {
        if (ElectrickMode)
        {
            movementSpeed = PreWiremeshSpeed;
        }
    }
    void GetNearEletrickTarget(GameObject tar)
    {
    }

    /// <summary>
    /// Called on deselect and when leaving Interactable or Projectile triggers.
    /// </summary>
    public void GetFarElectrikTarget()
    {
        nearestInteractable = null;
        _uiManager.gameView.HideInteractButton();
    }

    /// <summary>
    /// Returns an animated anchor to idle and unfocuses its camera before forgetting it.
    /// </summary>
    public void GetFarWire()
    {
        _uiManager.gameView.HideInteractButton();
        if (TargetWireAnchor != null && TargetWireAnchor.WireBoxAnimator != null)
        {
            TargetWireAnchor.AnimIdle();
            TargetWireAnchor.FocusCamera(false);
        }

        TargetWireAnchor = null;
    }
    #endregion


    #region HitDetection

    /// <summary>
    /// While climbing, only TreillisExit matters: it ends the climb over the top if vertical input
    /// exceeds 0.25. Input is halved while climbing, so the stick itself must pass 0.5.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (isClimbing)
        {
            if (other.CompareTag("TreillisExit"))
            {
                if (_verticalInput > 0.25f)
                {
                    exitClimbLedgePoint = other.transform.position;
                    ExitVineFromTop(_nearestTreillis);
                }
            }

            return;
        }

        // Walking into a trellis exit on foot turns fall catching off for 1 s.
        if (other.CompareTag("TreillisExit"))
        {
            _canDetectFall = false;
            Invoke("EnableFallCatchDetection", 1f);
        }
        if (other.gameObject.tag == "Anchor")
        {
            GetNearWire(other.gameObject);
        }

        if (other.gameObject.tag == "Interactable")
        {
            GetNearEletrickTarget(other.gameObject);
        }

        if (other.gameObject.tag == "WireMesh")
        {
            GetNearWireMesh(other.gameObject);
        }

        // The previous zone camera is hidden before the new one is shown. The trigger needs a
        // CameraZoneOverride whose OverrideCam has an AutoAssignCameraPlayerTarget.
        if (other.gameObject.tag == "CameraZone")
        {
            if (zoneCamera != null)
            {
                zoneCamera.Hide();
            }
            zoneCamera = other.GetComponent<CameraZoneOverride>().OverrideCam.GetComponent<AutoAssignCameraPlayerTarget>();
            zoneCamera.Show();
        }

        if (other.gameObject.tag == "Shock")
        {
            GetNearShockPrompt();
        }
    }

    /// <summary>
    /// Only anchors are refreshed on stay; all other tags react on enter and exit.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        if (isClimbing)
        {
            return;
        }

        if (other.gameObject.tag == "Anchor")
        {
            GetNearWire(other.gameObject);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Anchor")
        {
            GetFarWire();
        }

        if (other.gameObject.tag == "Interactable")
        { GetFarElectrikTarget(); }

        if (other.gameObject.tag == "WireMesh")
        { GetFarWireMesh(); }

        if (other.gameObject.tag == "Projectile")
        { GetFarElectrikTarget(); }

        if (other.gameObject.tag == "CameraZone")
        {
            if (zoneCamera != null)
            {
                zoneCamera.Hide();
                zoneCamera = null;
            }
        }

        if (other.gameObject.tag == "Shock")
        {GetFarShockPrompt();}
    }

    #endregion

    //Moving

    private void OnMouseLanded(Vector3 v)
    {
        // Landing ends the extra gravity from DropFallCatch. Landings under an override skip the
        // fall handling.
        gravity = initGravity;
        if (OVERRIDEMOVEMENT)
        { return; }
        var previousGroundHeight = groundHeight;
        // The body is snapped to the ground point, and the drop is measured from the last grounded
        // height. With fallHeight 4 and smallFallHeight 0.3, a 5 m drop is a heavy landing, 1 m a
        // small one, and 0.2 m nothing.
        groundHeight = mover.GetGroundPoint().y;
        var modelPosition = transform.position;
        modelPosition = new Vector3(modelPosition.x, groundHeight, modelPosition.z);
        transform.position = modelPosition;
        var distFall = previousGroundHeight - groundHeight;
        if (distFall >= fallHeight)
        {
            OnMouseFall();
        }else if (distFall >= smallFallHeight)
        {
            OnMouseSmallFall();
        }
        canClimbLedges = true;
        WallClimbFound = false;
        airControl = 0.675f;
        this.EnableSelector();
    }

    /// <summary>
    /// Heavy landing: controls are blocked for fallStopTime, and the camera's vertical axis is
    /// pushed toward 0.1 over 0.5 s along fallImpactCamCurve.
    /// </summary>
    void OnMouseFall()
    {
        
        if (OVERRIDEMOVEMENT)
        { return; }
        
        BLOCKCONTROLS("on land");
        Invoke("RETURNCONTROLS", fallStopTime);
        OnFallImpact?.Invoke();
        StartCoroutine(ForceDialogueCamY(0.1f, 0f, 0.5f, CurrentCam, fallImpactCamCurve));
        _playerGlobalData.VIBRATION.DoMediumVibration();
    }

    /// <summary>
    /// Only fires the small-landing event; controls are not touched.
    /// </summary>
    void OnMouseSmallFall()
    {
        
        if (OVERRIDEMOVEMENT)
        {return;}
        OnSmallFallImpact?.Invoke();
    }

    #region cam

    
    /// <summary>
    /// Applies the inversion settings. Controller look is scaled by deltaTime and mouse look is
    /// applied raw. When the orbit sits at its lowest vertical value, further look input pans
    /// CamLookUp upward instead; otherwise the pan target is reset and vertical recentering is
    /// re-enabled.
    /// </summary>
    public void UpdateCamera()
    {
        if (!canMoveCamera)
        {
            return;
        }
        //camera control
        Vector2 lookRaw = PlayerInputs.Look.Value;
        var lookSmoothY = lookRaw.y;
        var lookSmoothX = lookRaw.x;
        if (_playerGlobalData.INVERTCAMY)
        {
            lookSmoothY = -lookRaw.y;
        }
        if(_playerGlobalData.INVERTCAMX)
        {
            lookSmoothX = -lookRaw.x;
        }
        var lookDirectionY = lookRaw.y;
        var lookDirectionX = lookRaw.x;
        if (_playerGlobalData.INVERTCAMY)
        {
            lookDirectionY = -lookRaw.y;
        
        }
        if(_playerGlobalData.INVERTCAMX)
        {
            lookDirectionX = -lookRaw.x;
            
        }
        if (Mathf.Abs(lookRaw.x) < deadzone)
        {
            lookRaw.x = 0;
        }
        
        //camera control
        if (_playerGlobalData.ControllerInputs)
        {
            CurrentCam.m_YAxis.m_InputAxisValue = lookSmoothY * Time.deltaTime;
            CurrentCam.m_XAxis.m_InputAxisValue = lookSmoothX * Time.deltaTime;

        }
        else
        {
            CurrentCam.m_YAxis.m_InputAxisValue = lookSmoothY;
            CurrentCam.m_XAxis.m_InputAxisValue = lookSmoothX;
        }
       if (zoneCamera != null)
       {
           zoneCamera.OverrideCameraAim(lookDirectionX, lookDirectionY);
       }

       if (CurrentCam.m_YAxis.Value == 0)
       {
           ExtraPan(lookRaw.y);
           CurrentCam.m_YAxisRecentering.m_enabled = false;
       }
       else
       {
           CamLookUp.transform.localPosition = new Vector3(0, panUp_defaultY, 0);
           CurrentCam.m_YAxisRecentering.m_enabled = true;
       }
    }

    /// <summary>
    /// Input above 0.1 in either direction moves the pan target. With Y = 1, aimSpeed 0.5 and 60
    /// fps it rises about 0.008 per frame, so the range from 0.12 to 0.75 takes about 1.3 s. At
    /// rest, mouse users wait 2 s before it eases back, while controller users ease back at once.
    /// </summary>
    public void ExtraPan(float Y)
    {
        float currentY = CamLookUp.localPosition.y;
        if (Y > 0.1f || Y < -0.1f)
        {
            currentY = currentY + Y * panUp_aimSpeed * Time.deltaTime;
            currentY = Mathf.Clamp(currentY, panUp_defaultY, panUp_max);
            panUpCurrentTime = 0;
        }
        else
        {
            if (!PlayerGlobalData.Instance.ControllerInputs)
            {
                panUpCurrentTime += Time.deltaTime;
                if (panUpCurrentTime >= panUp_recenterTime)
                {
                    currentY = Mathf.Lerp(currentY, panUp_defaultY, Time.deltaTime * panUp_recenterSpeed);
                }
            }
        
            else
            {
                currentY = Mathf.Lerp(currentY, panUp_defaultY, Time.deltaTime * panUp_recenterSpeed);

            }
        }

        CamLookUp.transform.localPosition = new Vector3(0, currentY, 0);
    }

    
    //crouch
    void StartCrouch()
    {
        // Layer 11 collisions with layer 13 are on only while crouched. Speed is crouchSpeed times
        // the minigame and sprint factors.
        EnableFallColliders();
        CrouchCamera();
        movementSpeed = crouchSpeed* MinigameOverrideSpeed * _currentSprintSpeedMult;
        isCrouching = true;
    }

    /// <summary>
    /// Speed goes back to the sewer or normal base, times both factors, and the normal camera
    /// returns.
    /// </summary>
    void StopCrouch()
    {
        DisableFallColliders();
        NormalCamera();
        movementSpeed = (isInSewers ? sewerSpeed : initSpeed) * MinigameOverrideSpeed * _currentSprintSpeedMult;
        isCrouching = false;
    }
   
    //Sewer
    #endregion
    public void EnterSewer(GameObject cam)
    {
        // Both entry methods store the sewer camera and set sewer speed without the sprint factor;
        // Update recomputes with it while electric mode is on.
        currentSewerCam = cam;
        isInSewers = true;
        movementSpeed = sewerSpeed * MinigameOverrideSpeed;
        OnEnterSewer?.Invoke();
        Debug.Log("SEWER: Enter via door");
        
    }
    public void EnterSewerTrigger(GameObject SewerCam)
    {
        currentSewerCam = SewerCam;
        isInSewers = true;
        movementSpeed = sewerSpeed* MinigameOverrideSpeed;
        OnEnterSewer?.Invoke();
        Debug.Log("SEWER: Enter via Trigger");
    }

    [HideInEditorMode]public GameObject currentSewerCam = null;

    public Action OnEnterSewer;
    public Action OnExitSewer;

    /// <summary>
    /// currentSewerCam must be set; AutoClimbAnim also calls this when a climb starts inside a
    /// sewer.
    /// </summary>
    public void ExitSewer()
    {
        
        isInSewers = false;
        movementSpeed = initSpeed * MinigameOverrideSpeed;
        currentSewerCam.SetActive(false);        
        OnExitSewer?.Invoke();
        Debug.Log("SEWER: Exit");
    }

    [BoxGroup("Footsteps")]public MouseAnimationEvents FootStepController;
    [BoxGroup("Footsteps")][SerializeField] private PhysicMaterial phys_wood;
    [BoxGroup("Footsteps")][SerializeField] private PhysicMaterial phys_metal;
    [BoxGroup("Footsteps")][SerializeField] private PhysicMaterial phys_gravel;
    [BoxGroup("Footsteps")][SerializeField] private PhysicMaterial phys_grass;
    [BoxGroup("Footsteps")][SerializeField] private PhysicMaterial phys_cloth;
    [BoxGroup("Footsteps")][SerializeField] private PhysicMaterial phys_water;
    [BoxGroup("Footsteps")][SerializeField] public string CurrentGroundTag;
    /// <summary>
    /// Reads the collider under the ground sensor and records its tag. Its shared physic material
    /// is compared by reference; the first match sets the footstep type, and no match gives normal.
    /// </summary>
    public void DetectCurrentGroundType()
    {
        if (mover.sensor == null)
        {
            return;
        }
        var _col = mover.sensor.GetCollider();
        if (_col == null)
        {
            return;
        }
        
        CurrentGroundTag = _col.tag;
        if (_col.sharedMaterial == phys_wood)
        {
            FootStepController.currentGround = GroundMaterialType.wood;
            return;
        }
        if (_col.sharedMaterial == phys_metal)
        {
            FootStepController.currentGround = GroundMaterialType.metal;
            return;
        }
        if (_col.sharedMaterial == phys_gravel)
        {
            FootStepController.currentGround = GroundMaterialType.gravel;
            return;
        }
        if (_col.sharedMaterial == phys_grass)
        {
            FootStepController.currentGround =GroundMaterialType.grass;
            return;
        }
        if (_col.sharedMaterial == phys_cloth)
        {
            FootStepController.currentGround = GroundMaterialType.cloth;
            return;
        }
        if (_col.sharedMaterial == phys_water)
        {
            FootStepController.currentGround = GroundMaterialType.water;
            return;
        }
        FootStepController.currentGround = GroundMaterialType.normal;
    }
    
   /// <summary>
   /// Per-frame input handling in order: pause, climb buffer, move axes, helper-call answer, camera
   /// recentering, then the state-specific actions. The first action that fires returns, so one
   /// frame never starts two actions.
   /// </summary>
   public  void Inputs()
    {
        // Without window focus the idle timer also stops.
        if (!Application.isFocused)
        {
            return;
        }
        timeSinceLastInput += Time.deltaTime;
        if (_playerGlobalData.inMenuScene || isBetweenNeibghs)
        {
            return;
        }

            if (_playerGlobalData.GAMESTATE == PlayerGlobalData.GameState.Game)
            {
                // Pause is refused in shops and on wires.
                if (PlayerInputs.OpenMenu.WasPressed || Input.GetKeyDown(KeyCode.Escape))
                {
                    if (_playerGlobalData.GAMESTATE == PlayerGlobalData.GameState.Game &&
                        !PlayerGlobalData.Instance.inShop && !isInWire)
                    {
                        ResetVelocity();
                        _uiManager.ShowPause();
                        timeSinceLastInput = 0;
                        return;
                    }
                }
                
                // The buffer counts down from climbInputBufferTime and is refreshed every frame
                // Interact is held.
                if (climbInputBuffered)
                {
                    current_climbInputBufferTime -= Time.deltaTime;
                    if (current_climbInputBufferTime <= 0)
                    {
                        climbInputBuffered = false;
                    }
                }
                if (PlayerInputs.Interact.IsPressed)
                {
                    current_climbInputBufferTime = climbInputBufferTime;
                    climbInputBuffered = true;
                    timeSinceLastInput = 0;
                }
                //movement inputs
                _horizontalInput = PlayerInputs.Move.X;
                _verticalInput = PlayerInputs.Move.Y;
                // Vertical input counts half toward the deadzone. With a deadzone of 0.25, h 0.1
                // with v 0.2 gives 0.2 and is dropped, v 0.4 alone gives 0.2 and is dropped, and v
                // 0.6 gives 0.3 and is kept.
                if (Mathf.Abs(_horizontalInput) + Mathf.Abs(_verticalInput)/2 < deadzone)
                {
                    _horizontalInput = 0;
                    _verticalInput = 0;
                }

                horizontalInputAxis = _horizontalInput;
                // The animation gets the vertical axis doubled, so forward input reaches it at
                // twice the strength.
                verticalInputAxis = _verticalInput*2;
                if (_horizontalInput != 0 || _verticalInput != 0)
                {
                    timeSinceLastInput = 0;
                }

                if (isClimbing)
                {
                    // Climbing halves both axes, which is why thresholds read during a climb need
                    // stronger stick input.
                    _horizontalInput = _horizontalInput * 0.5f;
                    _verticalInput = _verticalInput * 0.5f;
                }

                _inputScreenDirection = new Vector2(_horizontalInput, _verticalInput);
                
                if (isWaitingForLumionAnswer)
                {
                    // An armed helper call is answered only in Normal state on the ground; it uses
                    // the same Interact press that would otherwise climb.
                    if (QueuedLumionDialogue != 0 && currentPlayerState == PlayerState.Normal && currentControllerState == ControllerState.Grounded)
                    {
                        if (PlayerInputs.Interact.IsPressed)
                        {
                            PlayerGlobalData.Instance.PLAYER.CallLumionHelp(QueuedLumionDialogue);
                            QueuedLumionDialogue = 0;
                            return;
                        }
                    }
                }
                //reset, camera
                if (!IsInPlayerTriggeredRecentering && !OVERRIDEMOVEMENT)
                {
                    // Auto recentering follows stick strength (squared 0.8, about 0.89 magnitude)
                    // but only changes after two consecutive frames agree, so one frame of strong
                    // or weak input does not flip it.
                    if (_inputScreenDirection.sqrMagnitude >= 0.8f)
                    {
                        if (_autoRencenterCam)
                        { CurrentCam.m_RecenterToTargetHeading.m_enabled = _autoRencenterCam; }
                        _autoRencenterCam = true;
                    }
                    else
                    {
                        if (!_autoRencenterCam)
                        { CurrentCam.m_RecenterToTargetHeading.m_enabled = _autoRencenterCam; }
                        _autoRencenterCam = false; 
                    }
                    // Manual recentering needs the stick near rest, under about 0.32 magnitude.
                    if (PlayerInputs.RecenterCamera.IsPressed && _inputScreenDirection.sqrMagnitude <= 0.1f)
                    {

                        RecenterCameraFast();
                    }

                    
                }

                if (currentPlayerState == PlayerState.hanging)
                {
                    // Climb or drop is accepted 0.5 s after the catch; the buffer is cleared so a
                    // held Interact does not also start a ledge climb.
                    if (PlayerInputs.Interact.IsPressed && _timeSinceCatch >= .5f)
                    {
                        timeSinceLastInput = 0;
                        FallCatchClimb();
                    }

                    if (PlayerInputs.Crouch.IsPressed && _timeSinceCatch >= .5f)
                    {
                        timeSinceLastInput = 0;
                        DropFallCatch();
                    }
                    climbInputBuffered = false;
                }
                else
                {
                    if (currentPlayerState == PlayerState.Normal)
                    {
                        if (!isInAutoClimbAnim && !isInQuickJumpAnim)
                        {
                            
                        if (!selector.gameObject.activeInHierarchy || !selector.isActiveAndEnabled)
                        {
                             // The selector comes back 1.25 s after a conversation, and only when
                             // nothing else owns Interact: no override, trellis or ledge.
                             if (conEndTime + 1.25f < Time.time && !OVERRIDEMOVEMENT && !WallClimbFound && _nearestTreillis == null && !isLedgeFound)
                                {
                                    EnableSelector();
                                }
                        }

                        //shock
                        if (canShock && !isClimbing && !isInClimbSeq && IsGrounded() && _playerGlobalData.pwr_ElectrickShock &&
                            !OVERRIDEMOVEMENT)
                        {
                            if (PlayerInputs.Shock.IsPressed)
                            {
                                ShockMelee();

                                timeSinceLastInput = 0;
                                return;
                            }
                        }
                        
                        //electric mode
                        if (_playerGlobalData.pwr_ElectrickMode && PlayerInputs.EletricMode.IsPressed &&
                            !OVERRIDEMOVEMENT
                            && !ElectrickMode && currentElecModeCooldown <= 0
                            
                        )
                        {
                            EnterElectricMode();
                            timeSinceLastInput = 0;
                            return;
                        }
                        //crouch
                        if (IsGrounded() && !isInClimbSeq)
                        {
                            // Crouch follows the button while held: StartCrouch on press and
                            // StopCrouch on release, only on the ground and outside a climb start.
                            if (PlayerInputs.Crouch.IsPressed)
                            {
                                timeSinceLastInput = 0;
                                if (!isCrouching)
                                {
                                    StartCrouch();
                                }

                                isCrouching = true;
                            }
                            else
                            {
                                if (isCrouching)
                                {
                                    StopCrouch();
                                }

                                isCrouching = false;
                            }
                            if (!isClimbing)
                            {
                                // The follower button cancels the current minigame when it shows a
                                // cancel button and allows cancelling.
                                if (_playerGlobalData.currentMinigame != null && _playerGlobalData.currentMinigame.showCancelButton)
                                {
                                    if (PlayerInputs.SpeakFollower.IsPressed)
                                    {
                                        if (_playerGlobalData.currentMinigame.PlayerCanCancel)
                                        {
                                         
                                            _playerGlobalData.currentMinigame.CancelMinigameRequest();
                                            timeSinceLastInput = 0;
                                        }
                                    }
                                }
                            }
                        }




                        //climb ledge
                      if (isLedgeFound)
                      {
                          // A buffered Interact or AutoClimbMode starts the ledge climb toward the
                          // stored wall normal.
                          if (climbInputBuffered || AutoClimbMode)
                          {
                              climbInputBuffered = false;
                              StartCoroutine(AutoClimbAnim(_ledgePoint, AutoClimbWallHit.normal));
                              return;
                          }
                      }
                      //climb treillis
                      {
                          // Until Crouch or Interact is released after the climb start, the
                          // release itself is the only thing this frame does.
                          if (!hasReleasedTreillisInput)
                          {
                              if (PlayerInputs.Crouch.WasReleased || PlayerInputs.Interact.WasReleased)
                              {
                                  hasReleasedTreillisInput = true;
                                  return;
                              }
                          }
                          if (isClimbing)
                          {
                              //exit treillis
                              if (PlayerInputs.Crouch.IsPressed || PlayerInputs.Interact.IsPressed)
                              {
                                  
                                  // A held Crouch or Interact ends the climb only after 0.2 s of
                                  // climbing and once the start press was released.
                                  if (WallClimbTime >.2f && hasReleasedTreillisInput)
                                  {
                                      climbInputBuffered = false;
                                      StartCoroutine(ExitWallClimb());
                                      timeSinceLastInput = 0;
                                      return;
                                  }
                              }
                          }
                          else
                          if (WallClimbFound && !isClimbing && IsGrounded() && !isCrouching && _nearestTreillis != null && canClimbLedges)
                          {
                              // The vine push timer builds only while moving into the trellis (dot
                              // below -0.2) with the stick held; AutoClimbMode starts the climb
                              // after vineClimbTimeToPush.
                              if (Vector3.Dot(_nearestTreillis.Normal, GetVelocity().normalized) < -.2f
                                  && _inputScreenDirection.magnitude != 0)
                              { current_vineClimb_pushTime += Time.deltaTime;}
                              else
                              { current_vineClimb_pushTime = 0; }
                              if (PlayerInputs.Interact.IsPressed ||(current_vineClimb_pushTime > vineClimbTimeToPush && AutoClimbMode))
                              {
                                  climbInputBuffered = false;
                                  
                                  
                                              StartWallClimbing();
                                              timeSinceLastInput = 0;
                                              return;
                              }
                          }

                          if (!OVERRIDEMOVEMENT)
                          {
                              // When Squeak is bound to the scroll wheel it fires on every frame
                              // the wheel reports input; otherwise it fires once per press.
                              if (PlayerInputs.Squeak.HasBinding(wheelUp)|| PlayerInputs.Squeak.HasBinding(wheelDown))
                              {
                                  if (PlayerInputs.Squeak.IsPressed)
                                  {
                                      DoSqueakSound();
                                  }
                              }
                              else if (PlayerInputs.Squeak.WasPressed)
                              {
                                DoSqueakSound();
                                
                              }
                          }
                      }
                        }
                    }
                }
               
            }
            else
            {
                timeSinceLastInput = 0;
            }
        
    }
    MouseBindingSource wheelUp = new MouseBindingSource(Mouse.NegativeScrollWheel);
    MouseBindingSource wheelDown = new MouseBindingSource(Mouse.PositiveScrollWheel);
    /// <summary>
    /// Plays the squeak and counts it; UpdateSqueakAchievement adds the count to the stat and
    /// resets it.
    /// </summary>
    void DoSqueakSound()
    {
        animControllerTEMP.Squeak();
        SqueakBuffer++;
    }

    public void UpdateSqueakAchievement()
    {
        _playerGlobalData.ACHIEVEMENTS.AddIntStat(_playerGlobalData.ACHIEVEMENTS.stat_squeak, SqueakBuffer);
        SqueakBuffer = 0;
    }

    public int SqueakBuffer = 0;


    /// <summary>
    /// Fades out, blocks controls and moves to the neighborhood's default checkpoint 0.1 above it,
    /// facing its rotation. After 0.5 s it returns controls, then fades in and records that
    /// checkpoint as the last one.
    /// </summary>
    public IEnumerator ReplacePlayerToSpawn()
    {
        isInReplacingSequence = true;
        yield return _uiManager.FadeToBlack();
        BLOCKCONTROLS("REPLACING");
        Debug.Log("Replace after fall");
        ResetVelocity();
        transform.position = _playerGlobalData._neighborhoodManager.Checkpoint_default.position + new Vector3(0,0.1f,0);
        groundHeight = transform.position.y;
        modelRoot.transform.rotation = _playerGlobalData._neighborhoodManager.Checkpoint_default.rotation;
        isInReplacingSequence = true;
        yield return new WaitForSeconds(0.5f);
        RETURNCONTROLS();
        yield return _uiManager.EndFade();
        isInReplacingSequence = false;

        PlayerGlobalData.Instance.lastCheckpoint =
            PlayerGlobalData.Instance._neighborhoodManager.Checkpoint_default.gameObject.name;
        
    }

    #region plyerState

    public bool isInReplacingSequence = false;
    /// <summary>
    /// Ignored during teleports or while returning to the title. The mouse turns toward the
    /// speaker, or toward dialogueLookAtPos for a detached-spirit dialogue, unless the actor is the
    /// player or the helper actor. The camera's vertical axis is eased, and controls are blocked in
    /// the dialogue way.
    /// </summary>
    public void StartConversation()
    {
        if (isInTeleportSequence || _playerGlobalData.goingBackToTitle )
        {return;}
        
        currentPlayerState = PlayerState.inConversation;
        ResetVelocity();
        EndLightbulbDetection();
        var a = DialogueManager.currentActor;
        if (a != base.transform && a != LumionHelp_actor )
        {
          
          
            var conversationPos = a.transform.position;
            defaultDialogueCam.m_LookAt.transform.position = conversationPos;
            modelRoot.transform.DOComplete();
            if (nextDialogueWithDetachedSpirit)
            {
                modelRoot.transform.DOLookAt(dialogueLookAtPos, 1f, AxisConstraint.Y);
            }
            else
            { modelRoot.transform.DOLookAt(conversationPos, 1f, AxisConstraint.Y); }
        }
        _uiManager.StartConversation();
        _uiManager.canInteractWithUI = false;
        // Completing the model's tweens here ends the 1 s look turn started above at once, so the
        // mouse faces its target immediately.
        modelRoot.transform.DOComplete();
        StartCoroutine(ForceDialogueCamY(CamYDialogueValue, 0f, CamYDialogueTime, defaultDialogueCam, CamYDialogueCurve));
        BLOCKCONTROLSDialogue("start convers with "+ DialogueManager.currentActor.name);
        OnConversationStart?.Invoke();
        waitingUsableActivationAfterConv = false;
    }

    [BoxGroup("dialogue camera")] public float CamYDialogueValue;
    [BoxGroup("dialogue camera")] public float CamYDialogueTime;
    [BoxGroup("dialogue camera")] public AnimationCurve CamYDialogueCurve;
    /// <summary>
    /// Waits initDelay, then eases the camera's vertical axis from its current value to CamY along
    /// the curve over duration; the last frame stops just short of the target.
    /// </summary>
    IEnumerator ForceDialogueCamY(float CamY, float initDelay,float duration, Cinemachine.CinemachineFreeLook targetCam, AnimationCurve curve)
    {
        yield return new WaitForSeconds(initDelay);
        var startVal = targetCam.m_YAxis.Value;
        var targetVal = CamY;
        float d = duration;


        var t = 0f;
        
        while (t < d)
        {   
            targetCam.m_YAxis.Value = Mathf.Lerp(startVal, targetVal, curve.Evaluate(t / d));
            
            yield return null;
            t += Time.deltaTime;
        }
    }

    [HideInInspector] public Vector3 dialogueLookAtPos;
    [HideInInspector] public bool nextDialogueWithDetachedSpirit;
    private bool waitingUsableActivationAfterConv = false;
    private float conEndTime = 0;
    /// <summary>
    /// In tracking view, controls and the Normal state are not restored here. The selector comes
    /// back through a 1 s Invoke, and conEndTime delays MouseUpdate's re-enable by 1 s and Inputs'
    /// by 1.25 s.
    /// </summary>
    public void EndConversation()
    {
        if (!_playerGlobalData.isInTrackingView)
        {
            RETURNCONTROLSDIALOGUE();
            currentPlayerState = PlayerState.Normal;
            _uiManager.canInteractWithUI = true;   
        }

        _uiManager.EndConversation();
       nextDialogueWithDetachedSpirit = false;
        modelRoot.transform.DOComplete();
        DisableSelector();
        conEndTime = Time.time;
        waitingUsableActivationAfterConv = true;
        Invoke("EnableSelector", 1f);
        NormalCamera();
       
        OnConversationEnd?.Invoke();
        ResumeRadarDetection();
        VIZ_LumionCallFx.gameObject.SetActive(false);

    }
    /// <summary>
    /// Blocks are not counted, so a single RETURNCONTROLS undoes any number of BLOCKCONTROLS calls.
    /// Inputs and _direction are zeroed, so no stale movement carries through the block.
    /// </summary>
    public void BLOCKCONTROLS(string msg)
    {
        if(_playerGlobalData.ShowBlockControlLogs)
        Debug.Log("BLOCKED CONTROLS from " + msg);
        DisableSelector();
        OnControlBlocked?.Invoke();
        canClimbLedges = false;
        OVERRIDEMOVEMENT = true;
        rigibody.isKinematic = true;
        canPopCorn = false;
        _direction = Vector3.zero;
        _horizontalInput = 0;
        _verticalInput = 0;
        animControllerTEMP.animator.SetBool("StandWall",false);
    }

    /// <summary>
    /// Dialogue variant: fires no OnControlBlocked and resets velocity instead of zeroing input
    /// fields.
    /// </summary>
    public void BLOCKCONTROLSDialogue(string msg)
    {
        if(_playerGlobalData.ShowBlockControlLogs)
        Debug.Log("BLOCKED CONTROLS from " + msg);

        DisableSelectorDialogue();
        canClimbLedges = false;
        OVERRIDEMOVEMENT = true;
        rigibody.isKinematic = true;
        animControllerTEMP.animator.SetBool("StandWall",false);
        canPopCorn = false;
        ResetVelocity();
    }


    public void StopCameraMovement()
    {
        CurrentCam.m_XAxis.m_InputAxisValue = 0;
        CurrentCam.m_YAxis.m_InputAxisValue = 0;
    }

    /// <summary>
    /// Reapplies speed from the current base. For example, crouchSpeed 0.5, factor 0.5 and sprint 1
    /// give 0.25.
    /// </summary>
    public void MINIGAMEOVERRIDECONTROL(float speedmult)
    {
        MinigameOverrideSpeed = speedmult;
        movementSpeed = (isCrouching ? crouchSpeed : isInSewers ? sewerSpeed : initSpeed) * MinigameOverrideSpeed * _currentSprintSpeedMult;
    }

    public void FINISHMINIGAMEOVERRIDE()
    {
        MinigameOverrideSpeed = 1f;
        movementSpeed = (isCrouching ? crouchSpeed : isInSewers ? sewerSpeed : initSpeed) * MinigameOverrideSpeed * _currentSprintSpeedMult;
    }

    /// <summary>
    /// Unlike RETURNCONTROLS, it leaves the selector and canPopCorn alone; EndConversation
    /// re-enables the selector after a delay.
    /// </summary>
    public void RETURNCONTROLSDIALOGUE()
    {
        if(_playerGlobalData.ShowBlockControlLogs)
        Debug.Log("RETURNED CONTROLS DIALOAGUE");
        canClimbLedges = true;
        OVERRIDEMOVEMENT = false;
        rigibody.isKinematic = false;
        OnControlReturned?.Invoke();
        capsuleCollider.enabled = true;
        ResetVelocity();
        _playerGlobalData.GAMESTATE = PlayerGlobalData.GameState.Game;
        if (isPlayerModelHiddenFromCutscene)
        {
            UnHidePlayerCutscene();
        }
        animControllerTEMP.AllowBlink(true);
    }

    /// <summary>
    /// Also sets the game state to Game, which ends a cutscene state, and shows the model again if
    /// a cutscene hid it.
    /// </summary>
    public void RETURNCONTROLS()
    {

        if(_playerGlobalData.ShowBlockControlLogs)
            Debug.Log("RETURNED CONTROLS");
        EnableSelector();
        canClimbLedges = true;
        OVERRIDEMOVEMENT = false;
        rigibody.isKinematic = false;
        OnControlReturned?.Invoke();
        capsuleCollider.enabled = true;
        ResetVelocity();
        
        _playerGlobalData.GAMESTATE = PlayerGlobalData.GameState.Game;

        if (isPlayerModelHiddenFromCutscene)
        {
            UnHidePlayerCutscene();
        }
        canPopCorn = true;
        animControllerTEMP.AllowBlink(true);
    }

    /// <summary>
    /// Does nothing if the selector is already off. It hides usable controls and drops the current
    /// selection before deactivating.
    /// </summary>
    public void DisableSelector()
    {
        if (!selector.isActiveAndEnabled)
        { return; }
          _uiManager.gameView.HideUsableControls();
         selector.ForceDeselect();
         selector.ClearSelection();
         selector.gameObject.SetActive(false);
        selector.enabled = false;
    }

    public void DisableSelectorDialogue()
    {
        if (!selector.isActiveAndEnabled)
        { return; }

        selector.gameObject.SetActive(false);
        selector.enabled = false;
        selector.ClearSelection();
        selector.ForceDeselect();
    }
    /// <summary>
    /// Refused during conversations and teleports. The selector object is switched off and on to
    /// reset it, and any pending post-conversation wait is cleared.
    /// </summary>
    public void EnableSelector()
    {
        if (selector.isActiveAndEnabled)
        { return; }

        if (currentPlayerState == PlayerState.inConversation || isInTeleportSequence)
        { return; }

       selector.gameObject.SetActive(false);
       selector.gameObject.SetActive(true);
       selector.enabled = true;
       waitingUsableActivationAfterConv = false;
    }

    /// <summary>
    /// Nulls the current usable and restarts the selector object, so it reselects from scratch.
    /// </summary>
    public void ClearSelector()
    {
        selector.CurrentUsable = null;
        selector.gameObject.SetActive(false);
        selector.gameObject.SetActive(true);
        selector.ClearSelection();
    }

    /// <summary>
    /// Switching the detector off and on makes its triggers report the zones it is inside again.
    /// </summary>
    public void RefreshZoneDetection()
    {
        zoneDetectionObject.gameObject.SetActive(false);
        zoneDetectionObject.gameObject.SetActive(true);
    }
    /// <summary>
    /// Skipped outside Game state and during conversations; otherwise the radar follows the
    /// upgrade.
    /// </summary>
    public void ExitWireTryEnableRadar()
    {
        if (_playerGlobalData.GAMESTATE != PlayerGlobalData.GameState.Game || currentPlayerState == PlayerState.inConversation )
        { return; }
        
        if (_playerGlobalData.upg_radar.equipped)
        {
            StartLightbulbDetection();
            _uiManager.gameView.ShowRadarEquipped(true);
        }
        else
        {
            _uiManager.gameView.ShowRadarEquipped(false);           
            _uiManager.gameView.SetLightbulbIndicator(false);
            VIZ_lightbulbtrackFX.SetActive(false);
        }
    }

    /// <summary>
    /// Re-enables all four renderers, blinking, the hat and every whisker; it does not touch the
    /// model root.
    /// </summary>
    public void ShowPlayerVisual()
    {
        MouseSkinnedMesh.enabled = true;
        MouseFurA.enabled = true;
        MouseFurB.enabled = true;
        MouseFurC.enabled = true;
        animControllerTEMP.AllowBlink(true);
        PlayerGlobalData.Instance.HATS.UnhideHat();
        for (int i = 0; i < VIZ_Whiskers.Length; i++)
        {
            VIZ_Whiskers[i].SetActive(true);
        }
    }

    /// <summary>
    /// Electric mode is ended first so its effects do not stay. The collider and model root go off
    /// and controls are blocked; either RETURNCONTROLS method brings the model back.
    /// </summary>
    public void HidePlayerCutscene()
    {
        if (ElectrickMode)
        {
            ExitEletricMode();
        }
        capsuleCollider.enabled = false;
        modelRoot.gameObject.SetActive(false);
        VIZ_mouseLight.gameObject.SetActive(false);
        BLOCKCONTROLS("cutscene");
        animControllerTEMP.AllowBlink(false);
        PlayerGlobalData.Instance.HATS.HideHat();
        isPlayerModelHiddenFromCutscene = true;
    }
    /// <summary>
    /// The mouse light comes back only when the powered look is active.
    /// </summary>
    public void UnHidePlayerCutscene()
    {
        modelRoot.gameObject.SetActive(true);
        capsuleCollider.enabled = true;
        SetPlayerShaderEletrik(false, "unhidePlayer");
        VIZ_mouseLight.gameObject.SetActive(!currentModelIsNoPower);
        isPlayerModelHiddenFromCutscene = false;
        animControllerTEMP.AllowBlink(true);
        PlayerGlobalData.Instance.HATS.UnhideHat();
    }

    /// <summary>
    /// Hides the renderers, whiskers and hat, but keeps the model root and collider active, unlike
    /// HidePlayerCutscene.
    /// </summary>
    public void HidePlayerVisual()
    {
        animControllerTEMP.AllowBlink(false);
       
        MouseSkinnedMesh.enabled = false;
        MouseFurA.enabled = false;
        MouseFurB.enabled = false;
        MouseFurC.enabled = false;
        for (int i = 0; i < VIZ_Whiskers.Length; i++)
        {
            VIZ_Whiskers[i].SetActive(false);
        }
        PlayerGlobalData.Instance.HATS.HideHat();
    }

    //color changer
    public void MouseMaterial_NoPower()
    {
        // Material references are fetched again before recolouring, then the electric colour is
        // blacked out, the no-power texture applied and the whisker glow removed.
        GetMatRefs();
        int elekColorSID = Shader.PropertyToID("_EletrickColor");
        
        int matTexSID = Shader.PropertyToID("_MainTexture");
        int emissionSID = Shader.PropertyToID("_EmissionColor");
        MAT_main.SetColor(elekColorSID, Color.black);
        MAT_furA.SetColor(elekColorSID, Color.black);
        MAT_furB.SetColor(elekColorSID, Color.black);
        MAT_furC.SetColor(elekColorSID, Color.black);
        
        MAT_main.SetTexture(matTexSID, TEX_mouseNoPowers);
        MAT_furA.SetTexture(matTexSID, TEX_mouseNoPowers);
        MAT_furB.SetTexture(matTexSID, TEX_mouseNoPowers);
        MAT_furC.SetTexture(matTexSID, TEX_mouseNoPowers);
        for (int i = 0; i < VIZ_Whiskers.Length; i++)
        {
            var mat = VIZ_Whiskers[i].GetComponent<MeshRenderer>().material;
            mat.SetColor(emissionSID,  Color.black);
            mat.renderQueue = 3200;
        }
        VIZ_mouseLight.gameObject.SetActive(false);
        currentModelIsNoPower = true;

    }

    /// <summary>
    /// 2000 is Unity's opaque geometry queue; 3100 places the body in the transparent range.
    /// </summary>
    public void SetBodyRenderQueueOpaque(bool b)
    {
        MouseSkinnedMesh.materials[0].renderQueue = (b) ? 2000 : 3100;

    }
    /// <summary>
    /// Reverse of the no-power look: powered texture, electric colour, whisker glow and the mouse
    /// light.
    /// </summary>
    public void MouseMaterial_PowerOn()
    {
        GetMatRefs();
        int elekColorSID = Shader.PropertyToID("_EletrickColor");
        
        int matTexSID = Shader.PropertyToID("_MainTexture");
        int emissionSID = Shader.PropertyToID("_EmissionColor");
        
        MAT_main.SetColor(elekColorSID, MouseElectrickColor);
        MAT_furA.SetColor(elekColorSID, MouseElectrickColor);
        MAT_furB.SetColor(elekColorSID, MouseElectrickColor);
        MAT_furC.SetColor(elekColorSID, MouseElectrickColor);

        MAT_main.SetTexture(matTexSID, TEX_mousePower);
        MAT_furA.SetTexture(matTexSID, TEX_mousePower);
        MAT_furB.SetTexture(matTexSID, TEX_mousePower);
        MAT_furC.SetTexture(matTexSID, TEX_mousePower);
        
        
        for (int i = 0; i < VIZ_Whiskers.Length; i++)
        {
            var mat = VIZ_Whiskers[i].GetComponent<MeshRenderer>().material;
            mat.SetColor(emissionSID, WhiskerColor_Power);
            mat.renderQueue = 3200;
        }
        VIZ_mouseLight.gameObject.SetActive(true);
        currentModelIsNoPower = false;
    }

    /// <summary>
    /// Switches the electric and whisker colours between the guardian and power sets, and sets the
    /// global GUARDIAN_MODE flag to 1 or 0.
    /// </summary>
    [Button("Set Guardian Mode")]
    public void MouseMaterial_SetGuardianMode(bool on)
    {
        GetMatRefs();
        int elekColorSID = Shader.PropertyToID("_EletrickColor");
        
        int emissionSID = Shader.PropertyToID("_EmissionColor");
        
        MAT_main.SetColor(elekColorSID, (on) ? MouseGuardianColor:MouseElectrickColor);
        MAT_furA.SetColor(elekColorSID, (on) ? MouseGuardianColor:MouseElectrickColor);
        MAT_furB.SetColor(elekColorSID, (on) ? MouseGuardianColor:MouseElectrickColor);
        MAT_furC.SetColor(elekColorSID, (on) ? MouseGuardianColor:MouseElectrickColor);
        
        for (int i = 0; i < VIZ_Whiskers.Length; i++)
        {
            var mat = VIZ_Whiskers[i].GetComponent<MeshRenderer>().material;
            mat.SetColor(emissionSID,  (on) ? WhiskerColor_Guardian :WhiskerColor_Power);
            mat.renderQueue = 3200;
        }

        Shader.SetGlobalFloat("GUARDIAN_MODE",(on) ? 1f : 0f);
    }

    #endregion

    #region teleport

    /// <summary>
    /// Refused while a teleport runs. It resets and evaluates the teleport timeline at time 0 so
    /// its first frame shows, cancels any minigame and blocks controls while the sequence loads the
    /// target scene.
    /// </summary>
    [Button("Test Teleport")]
    public void TeleportPlayerTo(TownZone zone, string spawnPointName)
    {
        if (isInTeleportSequence)
        { return; }
        DisableSelector();
        ClearSelector();
        isInTeleportSequence = true;
        DisableSelector();
        ClearSelector();
        TL_teleport.time = 0;
        TL_teleport.gameObject.SetActive(true);
        TL_teleport.Evaluate();
        var scene = _playerGlobalData.GetSceneFromTown(zone);
        VIZ_LumionCallFx.SetActive(false);
        StartCoroutine(TeleportationSequence(scene, spawnPointName));
        if (_playerGlobalData.currentMinigame != null)
        { _playerGlobalData.currentMinigame.CancelMinigame(); }
        BLOCKCONTROLS("TELEPORT SEQ");
    }

    /// <summary>
    /// After 5.5 s it asks the Dialogue System sequencer to run LoadLevel with the scene and spawn
    /// name. isInTeleportSequence stays set until TeleportDone finishes in the new scene.
    /// </summary>
    IEnumerator TeleportationSequence(string scene, string spawn)
    {
        BLOCKCONTROLS("TELEPORT");
        _uiManager.gameView.Hide();
        EndLightbulbDetection();
        _uiManager.gameView.ShowRadarEquipped(false);
        DisableSelector();
        ClearSelector();
        _playerGlobalData.hasTeleported = true;
        _uiManager.gameView.ShowBlackBars();
        TL_teleport.Play();
        yield return new WaitForSeconds(5.5f);
        DialogueManager.PlaySequence(string.Format("LoadLevel({0}, {1})", scene, spawn));
        yield return new WaitForSeconds(1.5f);
        _uiManager.gameView.HideBlacksBars();
        TL_teleport.gameObject.SetActive(false);
        VIZ_LumionCallFx.SetActive(false);
    }

    public void TeleportDone()
    {
        StartCoroutine(TeleportationDoneSequence());
    }

    /// <summary>
    /// Holds the arrival timeline at its first frame for 1.5 s, plays it, and after 3.25 s more
    /// returns controls and ends the teleport flag.
    /// </summary>
    IEnumerator TeleportationDoneSequence()
    {
        timeSinceLastInput = 0;
        _uiManager.gameView.Hide();
        _uiManager.gameView.ShowBlackBars();
        TL_teleportDone.time = 0;
        TL_teleportDone.gameObject.SetActive(true);
        TL_teleportDone.Evaluate();
        yield return new WaitForSeconds(1.5f);
        TL_teleportDone.Play();
        yield return new WaitForSeconds(3.25f);
        RETURNCONTROLS();
        isInTeleportSequence = false;
        _uiManager.gameView.HideBlacksBars();
        _uiManager.gameView.Show();
        timeSinceLastInput = 0;
        yield return new WaitForSeconds(1f);
        TL_teleportDone.gameObject.SetActive(false);
    }

    /// <summary>
    /// Places the body at the transform and turns only the model to its rotation.
    /// </summary>
    public void TransformPlayerTo(Transform tr)
    {
        transform.position = tr.position;
        modelRoot.rotation = tr.rotation;
    }

    /// <summary>
    /// Maps a spline direction to a sign: Backward gives -1 and anything else gives 1.
    /// </summary>
    float valueFromDirection(Spline.Direction d)
    {
        if (d == Spline.Direction.Backward)
        { return -1f; }
        return 1f;
    }

    Spline.Direction reverseDir(Spline.Direction d)
    {
        if (d == Spline.Direction.Backward)
        { return Spline.Direction.Forward; }
        return Spline.Direction.Backward;
    }

    #endregion


    /// <summary>
    /// Gates the fall respawn in Update; OnLoadingOver sets it and OnNeighborhoodExit clears it.
    /// </summary>
    public bool neighbIntroDone = false;
      
}
