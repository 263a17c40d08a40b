/*
 * Runs one minigame around a spirit on the same GameObject. It moves the game through start,
 * cancel, restart, win and interruption while driving the player's control mode, an optional
 * camera, exit colliders, objective UI and music. Start switches these pieces off and disables the
 * component; StartMinigame registers it as PlayerGlobalData's current minigame, turns the pieces
 * on and subscribes OnMinigameExitZone to the exit colliders, and CancelMinigame and WinMinigame
 * undo those steps. With SpiritFollowPlayer the spirit is attached to the player and Update steers
 * it each frame, while timed coroutines lower PlayerCanCancel during attach and detach and raise
 * it one second later. Cancel, restart and win requests start conversations instead of acting at
 * once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using Cinemachine;
using Sirenix.OdinInspector;
using DG.Tweening;

public class Minigame : MonoBehaviour
{
    [Title("Minigame options")]
    public string MiniGameName = "MiniGame:Actor";
    public CinemachineVirtualCamera OptionalCamera;
    public bool CanBeInterupted;
    public bool DisableUnstuckFeature;
    /// <summary>
    /// Lowered when the spirit starts attaching or detaching and raised again one second later by
    /// AttachSeq or DetachSeq; StartMinigame also raises it right after starting the attach.
    /// </summary>
    [HideInInspector] public bool PlayerCanCancel = true;
    public bool CanDisableElectrickTargets;
    public bool OverrideZoneMusicTransition;
    public float PlayerSpeedMultiplier = 1;

    /// <summary>
    /// Follow tuning used by Update; maxfollowspeed is the fraction of the remaining gap covered
    /// per second, so 2 closes about 3% of the gap on a 60 fps frame.
    /// </summary>
    [BoxGroup("Follow")][ShowIf("SpiritFollowPlayer")]private float maxfollowspeed = 2;
    [BoxGroup("Follow")][ShowIf("SpiritFollowPlayer")]private float followHeight = 0.01f;
    [BoxGroup("Follow")][ShowIf("SpiritFollowPlayer")]private float deccelaration = 0.018f;
    /// <summary>
    /// decelDist, stopDist and followDistance are compared against the squared distance from
    /// Update, not the plain distance.
    /// </summary>
    [BoxGroup("Follow")][ShowIf("SpiritFollowPlayer")]private float decelDist = 0.05f;
    [BoxGroup("Follow")][ShowIf("SpiritFollowPlayer")]private float stopDist = 0.02f;
    [BoxGroup("Follow")][ShowIf("SpiritFollowPlayer")]private float followDistance = 0.05f;
    [BoxGroup("Follow")][ShowIf("SpiritFollowPlayer")]public float sineSpeed = 1f;
    [BoxGroup("Follow")][ShowIf("SpiritFollowPlayer")]public float sineAmp = 5E-4f;
    public MinigameActor[] secondaryKibblins;
    public bool ResetPositionWhenCanceled = true;

    [BoxGroup("MUSIC")] public bool dynamicMusic = false;
    [BoxGroup("MUSIC")] public bool KidiveMusic = false;
    [BoxGroup("MUSIC")] public bool autoStartOnGameStart = false;
    [BoxGroup("MUSIC")] public bool autoStopOnGameWin = false;
    [BoxGroup("MUSIC")] public bool autoStopOnFadeReposition = false;
    /// <summary>
    /// Set by StartMusic and RestartMusic; StopMusicNoResume and StopMusicResume do nothing while
    /// it is false.
    /// </summary>
    private bool isMusicPlaying;
    [BoxGroup("Follow")] public bool SpiritFollowPlayer;

    /// <summary>
    /// Where DetachSpiritFromPlayer sets the spirit down; when null the spirit lands just to the
    /// player's right.
    /// </summary>
    [HideInInspector]public Transform TargetDetachTransform;
    /// <summary>
    /// Detach pose stored for DetachSeq, which runs after DetachSpiritFromPlayer has returned.
    /// </summary>
    private Vector3 finalDetachPos;
    private Quaternion finalDetachRot;
    public Transform PlayerPosition;
    public CollisionEventsListener[] MinigamesColliders;
    [FoldoutGroup("UI")] public bool showObjective = false;
    [FoldoutGroup("UI")] public string KeyTitle;
    [FoldoutGroup("UI")] public string KeyObjective;
    [FoldoutGroup("UI")] public bool hideProgress = true;
    [FoldoutGroup("UI")] public string currentProgress = "";
    [FoldoutGroup("UI")] public bool showCancelButton = false;

    [Title("Minigame dialogues")]
    private string SpiritDialogue;
    /// <summary>
    /// Entry IDs in SpiritDialogue; for restart and win, 0 means no conversation is started.
    /// </summary>
    public int CancelMinigameDialogueID;
    public int RestartMinigameDialogueID;
    public int WinMinigameDialogueID;
    public SpiritFragment _SpiritFragment;
    [HideInInspector]public MousePlayerController _player;
    [HideInInspector]public MinigameObjectiveZone _MinigameObjectiveZone;
    public PixelCrushers.DialogueSystem.Usable[] MinigameUsables;

    /// <summary>
    /// True only while Update is steering the spirit; set after AttachSeq's one-second wait and
    /// cleared on detach or cancel.
    /// </summary>
    [HideInInspector] public bool isFollowingPlayer;

    /// <summary>
    /// Squared distance from the last Update, exposed for inspection.
    /// </summary>
    [ReadOnly] public float currentDist;

    /// <summary>
    /// Requires a SpiritFragment on this GameObject and PlayerGlobalData's player to exist. It ends
    /// by disabling the component so Update does not run until StartMinigame.
    /// </summary>
    public virtual void Start()
    {
        _player = PlayerGlobalData.Instance.PLAYER;
        _SpiritFragment = GetComponent<SpiritFragment>();
        SpiritDialogue = _SpiritFragment.SpiritDialogue;
        if(OptionalCamera != null)
        {
            OptionalCamera.gameObject.SetActive(false);
        }
        for(int i=0; i <MinigamesColliders.Length;i++)
        {
            MinigamesColliders[i].gameObject.SetActive(false);
        }
        enabled = false;
    }

    //when minigame is forced to stop by other run events
    public virtual void ForceCancel() 
    {
        // In this class only the unstuck override is released; nothing else of the running
        // minigame is undone here.
        if (DisableUnstuckFeature) PlayerGlobalData.Instance.UIMANAGER.pauseView.forceDisableUnstuckFeature = false;
    }

    public virtual void StartMinigame()
    {
        enabled = true;
        print("Mini Game STARTED : " + MiniGameName);
        // Other code reads currentMinigame to choose busy dialogue and interruptions, as
        // MinigameActor.OnUse does.
        PlayerGlobalData.Instance.currentMinigame = this;
        if(OptionalCamera != null)
        {
            OptionalCamera.gameObject.SetActive(true);
        }
        if (PlayerPosition != null)
        {
            // Snaps the player onto the minigame's start pose before control is overridden.
            _player.transform.position = PlayerPosition.position;
            _player.transform.rotation = PlayerPosition.rotation;
        }
        _player.MINIGAMEOVERRIDECONTROL(PlayerSpeedMultiplier);
        //enable exit distance
        for (int i = 0; i < MinigamesColliders.Length; i++)       //enable exit distance
        {
            MinigamesColliders[i].gameObject.SetActive(true);
            // Removed first so a restart (RestartMinigame then StartMinigame) keeps one handler;
            // CancelMinigame and WinMinigame remove it.
            MinigamesColliders[i].onTriggerEnter -= OnMinigameExitZone;
            MinigamesColliders[i].onTriggerEnter += OnMinigameExitZone;
        }
        if(SpiritFollowPlayer)
        {
            AttachSpiritToPlayer();
            // The neighborhood exit colliders get the same remove-then-add subscription, so
            // leaving the neighborhood with the spirit also asks to cancel.
            var neighborhoodExitColliders = PlayerGlobalData.Instance._neighborhoodManager.ZoneExitColliders;
            for (int i = 0; i < neighborhoodExitColliders.Length; i++)       //enable exit distance
            {
                neighborhoodExitColliders[i].gameObject.SetActive(true);
                neighborhoodExitColliders[i].onTriggerEnter -= OnMinigameExitZone;
                neighborhoodExitColliders[i].onTriggerEnter += OnMinigameExitZone;
            }
        }
        // Runs after AttachSpiritToPlayer lowered the flag, so cancelling is allowed at once;
        // AttachSeq sets it true again after one second.
        PlayerCanCancel = true;
        if(showObjective)
        {
            PlayerGlobalData.Instance.UIMANAGER.gameView.ShowMinigameObjective(KeyTitle,KeyObjective, hideProgress, showCancelButton);
            // The objective zone's music only starts when the objective is shown;
            // autoStartOnGameStart below can also call StartMusic.
            if (_MinigameObjectiveZone != null)
            {
                _MinigameObjectiveZone.isShowing = true;
                if (_MinigameObjectiveZone.isMusicZone) StartMusic();
            }
        }
        SetMinigameUsableObject(true);
        if (autoStartOnGameStart) StartMusic();
        if (DisableUnstuckFeature) PlayerGlobalData.Instance.UIMANAGER.pauseView.forceDisableUnstuckFeature = true;

    }

    /// <summary>
    /// Only reactivates the usable objects; no camera, collider or player state is restored in this
    /// class.
    /// </summary>
    public virtual void RestoreMinigameLoad() 
    {
        SetMinigameUsableObject(true);
    }

    /// <summary>
    /// Only opens the cancel conversation at CancelMinigameDialogueID on this transform; the
    /// minigame keeps running and nothing here calls CancelMinigame.
    /// </summary>
    [Button("Cancel Game")]
    public virtual void CancelMinigameRequest()
    {
        DialogueManager.StartConversation(SpiritDialogue, transform, transform, CancelMinigameDialogueID);
    }
    public virtual void CancelMinigame()
    {
        // Disabling the component stops Update's following; the coroutine and Invoke started below
        // still run on a disabled component.
        enabled = false;
        print("Mini Game CANCELED : " + MiniGameName);
        // The usable stays off for one second and the Invoke below turns it back on, so the spirit
        // cannot be used while it flies back.
        deactivateUsable();
        if (OptionalCamera != null)
        {
            OptionalCamera.gameObject.SetActive(false);
        }
        for (int i = 0; i < MinigamesColliders.Length; i++)
        {
            MinigamesColliders[i].gameObject.SetActive(false);
            MinigamesColliders[i].onTriggerEnter -= OnMinigameExitZone;
        }
        if (SpiritFollowPlayer)
        {
            isFollowingPlayer = false;
            // isFollowingPlayer is cleared first so Update stops steering before cancelSeq moves
            // the spirit home after one second.
            StartCoroutine(cancelSeq());
            var neighborhoodExitColliders = PlayerGlobalData.Instance._neighborhoodManager.ZoneExitColliders;
            for (int i = 0; i < neighborhoodExitColliders.Length; i++)
            {
                neighborhoodExitColliders[i].gameObject.SetActive(false);
                neighborhoodExitColliders[i].onTriggerEnter -= OnMinigameExitZone;
            }
        }

        else 
        {
            // Only the position depends on ResetPositionWhenCanceled; the rotation is always
            // reset.
            if (ResetPositionWhenCanceled) _SpiritFragment.transform.position = _SpiritFragment.startPosition; //sets kibblin to it's start location
            _SpiritFragment.transform.rotation = _SpiritFragment.startRotation;
        }
        _player.FINISHMINIGAMEOVERRIDE();
        // Interruptible minigames keep the spirit's current state after a cancel; others return it
        // to Idle.
        if (CanBeInterupted == false)
        {
            _SpiritFragment._spiritState = SpiritFragment.SpiritState.Idle;
        }
        
        PlayerGlobalData.Instance.CancelMinigame();
        
        Invoke("reactivateUsable", 1);

        SetMinigameUsableObject(true);
        // Has effect only if music was started by this minigame.
        StopMusicResume();

        if (DisableUnstuckFeature) PlayerGlobalData.Instance.UIMANAGER.pauseView.forceDisableUnstuckFeature = false;
    }

    /// <summary>
    /// Shows or hides every object in MinigameUsables; an empty array does nothing.
    /// </summary>
    void SetMinigameUsableObject(bool b) 
    {
        if (MinigameUsables.Length>0)
        {
            for (int i = 0; i < MinigameUsables.Length; i++)
            {
                MinigameUsables[i].gameObject.SetActive(b);      //activate minigame usable object (like plate finger..)
            }
        }
    }

    void deactivateUsable() {
        _SpiritFragment.usable.enabled = false;
    }

    /// <summary>
    /// Called by Invoke in CancelMinigame; it also re-enables the trigger collider that
    /// AttachSpiritToPlayer disabled and clears the player's selection.
    /// </summary>
    void reactivateUsable() {
        _SpiritFragment.usable.enabled = true;
        _SpiritFragment.TriggerCollider.enabled = true;
        _player.ClearSelector();
    }

    /// <summary>
    /// Undoes the half scale from AttachSeq with a 0.25 s bounce and plays the exit flight. After
    /// one second it snaps the spirit to its start pose and makes its collider solid again.
    /// </summary>
    public IEnumerator cancelSeq() {
        _SpiritFragment.transform.DOScale(Vector3.one,0.25f).SetEase(Ease.OutBounce);
        _SpiritFragment._kibblinAnimationController.FlyExit();
        yield return new WaitForSeconds(1f);
        _SpiritFragment.transform.position = _SpiritFragment.startPosition; //sets kibblin to it's start location
        _SpiritFragment.transform.rotation = _SpiritFragment.startRotation;
        _SpiritFragment.TriggerCollider.isTrigger = false;
    }

    [Button("Restart Game")]
    public virtual void RestartMinigameRequest()
    {
        if (RestartMinigameDialogueID != 0)
        {
            DialogueManager.StartConversation(SpiritDialogue, transform, transform, RestartMinigameDialogueID);
        }
    }

    /// <summary>
    /// Only logs in this class.
    /// </summary>
    public virtual void RestartMinigame()
    {
        print("Mini Game RESTARTED : " + MiniGameName);
    }

    /// <summary>
    /// Deactivates every secondary actor; MinigameActor.Reveal turns one back on.
    /// </summary>
    public void disableSecondaryKibblins() {
        for (int i = 0; i < secondaryKibblins.Length; i++)
        {
            secondaryKibblins[i].gameObject.SetActive(false);
        }
    }

    public virtual void Resume() 
    {
        print("Mini Game Resumed : " + MiniGameName);
    }

    [Button("Win Game")]
    public virtual void WinMinigame()
    {
        // Disabled before the win conversation starts so Update stops steering the spirit.
        enabled = false;
        if(WinMinigameDialogueID != 0)
        {
            DialogueManager.StartConversation(SpiritDialogue, transform, transform, WinMinigameDialogueID);
        }

        // Marks the spirit Completed, which makes MinigameActor.OnUse ignore its actors while the
        // story flag is below 6.
        _SpiritFragment._spiritState = SpiritFragment.SpiritState.Completed;

        if (OptionalCamera != null)
        {
            OptionalCamera.gameObject.SetActive(false);
        }
        for (int i = 0; i < MinigamesColliders.Length; i++)
        {
            MinigamesColliders[i].gameObject.SetActive(false);
            MinigamesColliders[i].onTriggerEnter -= OnMinigameExitZone;
        }

        print("Mini Game WON : " + MiniGameName);
        _player.FINISHMINIGAMEOVERRIDE();

        if (SpiritFollowPlayer)
        {
            // Clearing the target makes the win drop the spirit beside the player; if the win
            // comes before AttachSeq has set isFollowingPlayer, DetachSpiritFromPlayer returns
            // without moving it.
            TargetDetachTransform = null;
            DetachSpiritFromPlayer();
            var neighborhoodExitColliders = PlayerGlobalData.Instance._neighborhoodManager.ZoneExitColliders;
            for (int i = 0; i < neighborhoodExitColliders.Length; i++)
            {
                neighborhoodExitColliders[i].gameObject.SetActive(false);
                neighborhoodExitColliders[i].onTriggerEnter -= OnMinigameExitZone;
            }
        }

        if (showObjective)
        {
            PlayerGlobalData.Instance.UIMANAGER.gameView.HideMinigameObjective();
            PlayerGlobalData.Instance.UIMANAGER.gameView.isShowingZoneObjective = false;
        }
        if (autoStopOnGameWin) StopMusicResume();
        if (DisableUnstuckFeature) PlayerGlobalData.Instance.UIMANAGER.pauseView.forceDisableUnstuckFeature = false;

    }

    /// <summary>
    /// Fired by any subscribed exit collider; it only requests cancellation and stores the crossed
    /// collider on the spirit.
    /// </summary>
    public virtual void OnMinigameExitZone(CollisionEventsListener sourceCol, Collider other)
    {
        CancelMinigameRequest();
        _SpiritFragment.currentExitCollider = sourceCol.transform;
    }

    /// <summary>
    /// The trigger collider and usable are off while attached so the player cannot select the
    /// spirit; following starts only after AttachSeq's one-second delay.
    /// </summary>
    public virtual void AttachSpiritToPlayer()
    {
        PlayerCanCancel = false; //disable cancel to avioid bug when player drop the spirit and cancel the game on next dialogue   
        _player.UpdateKibblinFollowingVar(true);
        StartCoroutine(AttachSeq());
        _SpiritFragment._kibblinAnimationController.FlyEnter();
        deactivateUsable();
        _SpiritFragment.TriggerCollider.enabled = false;
        Debug.Log("Minigame: Attached spirit to mouse");
    }

    IEnumerator AttachSeq()
    {
        // The one-second wait lets FlyEnter play before the spirit shrinks to half size and starts
        // following.
        yield return new WaitForSeconds(1f);
        _SpiritFragment.TriggerCollider.isTrigger = true;
        _SpiritFragment.transform.DOScale(Vector3.one * 0.5f, 0.5f).SetEase(Ease.InBounce);
        tarPos = this.transform.position; //prevent kibblin from being "stuck" after loading
        isFollowingPlayer = true;
        PlayerCanCancel = true; //enable cancel each time we detach the kibblin
    }

    public virtual void DetachSpiritFromPlayer()
    {
        // Returns early when the spirit is not following, as when it was already detached or
        // AttachSeq has not finished.
        if (!isFollowingPlayer) return;

        PlayerCanCancel = false; //disable cancel to avioid bug when player drop the spirit and cancel the game on next dialogue        
        _player.UpdateKibblinFollowingVar(false);
        PlayerGlobalData.Instance.PLAYER.nextDialogueWithDetachedSpirit = true;    //force kibblin trigger counting as success
        _SpiritFragment.TriggerCollider.isTrigger = false;
        _SpiritFragment.TriggerCollider.enabled = true;
        // Example: a player at (1, 0, 0) facing +z has right = +x, so without a target the spirit
        // lands at (1.05, 0, 0) with the player's rotation.
        Vector3 detachPos = _player.transform.position;
        Quaternion detachRot = _player.transform.rotation;
        if (TargetDetachTransform != null)
        {
            detachPos = TargetDetachTransform.position;
            detachRot = TargetDetachTransform.rotation;
        }
        else
        {
            detachPos = detachPos + _player.transform.right.normalized * 0.05f;
        }
        finalDetachPos = detachPos;
        finalDetachRot = detachRot;
        // The player looks at where the spirit lands during the next dialogue.
        PlayerGlobalData.Instance.PLAYER.dialogueLookAtPos = finalDetachPos;
        isFollowingPlayer = false;
        StartCoroutine(DetachSeq());
    }

    IEnumerator DetachSeq()
    {
        // The scale tween takes 0.25 s and the move 0.5 s, so both end inside the one-second wait;
        // the scale is then set to exactly one.
        _SpiritFragment.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBounce);
        _SpiritFragment.transform.DOMove(finalDetachPos, 0.5f).SetEase(Ease.InOutQuart);
        _SpiritFragment.transform.rotation = finalDetachRot;
        yield return new WaitForSeconds(1f);
        _SpiritFragment._kibblinAnimationController.FlyExit();
        _SpiritFragment.transform.localScale = Vector3.one;
        PlayerCanCancel = true; //enable cancel each time we detach the kibblin
    }

    Vector3 targetDir;
    Vector3 tarPos;
    /// <summary>
    /// Kept between frames because the slowing branch scales the previous frame's speed.
    /// </summary>
    float currentfollowspeed;

    public virtual void Update()
    {
        // Runs only while the component is enabled, which is between StartMinigame and a cancel or
        // win.
        if(isFollowingPlayer)
        {
           Vector3 playerpos = _player.transform.position + Vector3.up * followHeight;
           targetDir = (playerpos - _SpiritFragment.transform.position) ;
           // This is a squared length, so with followDistance 0.05 the spirit runs at full speed
           // beyond about 0.22 units.
           float currentDist = Vector3.SqrMagnitude(_SpiritFragment.transform.position - playerpos);
           this.currentDist = currentDist;

            //follow smoother
           if(currentDist > followDistance)
           {
               currentfollowspeed = maxfollowspeed;
           }
           else if(currentDist > stopDist && currentDist <decelDist)
           {
               // Squared distances between 0.02 and 0.05 take this branch; with defaults, speed 2
               // and a 60 fps frame give 2 / 0.018 × 0.0167 ≈ 1.85, clamped to [0, 2].
               currentfollowspeed = Mathf.Clamp(currentfollowspeed / deccelaration * Time.deltaTime, 0, maxfollowspeed);
           }
           else
           {
               // Reached at squared distances up to 0.02 and at exactly 0.05; with defaults the
               // speed becomes 0.01.
               currentfollowspeed = followDistance/5; //force standby position
           }


           // Moves a fraction speed × deltaTime of the gap, so each step shrinks as the spirit
           // nears the player.
           tarPos = _SpiritFragment.transform.position + targetDir * (currentfollowspeed *Time.deltaTime);
           _SpiritFragment.transform.position = tarPos;

           Vector3 dir = targetDir;
           dir.y = 0;
           // The Lerp factor is 8 × smoothDeltaTime, about 0.13 at 60 fps.
           _SpiritFragment.transform.rotation = Quaternion.Lerp(_SpiritFragment.transform.rotation, Quaternion.LookRotation(targetDir) , Time.smoothDeltaTime*8);
        }
    }

    public void ShowMinigameObjective() 
    {
        // Only an interruptible minigame whose spirit is Started can claim the objective UI. It
        // takes over when no minigame is current or the current one is interruptible, and the
        // quest tracker is hidden whenever this outer check passes.
        if ((CanBeInterupted)  && (_SpiritFragment._spiritState == SpiritFragment.SpiritState.Started )) {
            if (PlayerGlobalData.Instance.currentMinigame == null) {
                PlayerGlobalData.Instance.currentMinigame = this;
                PlayerGlobalData.Instance.UIMANAGER.gameView.ShowMinigameObjective(KeyTitle,KeyObjective, hideProgress, showCancelButton);
            }
            else if (PlayerGlobalData.Instance.currentMinigame.CanBeInterupted) {
                PlayerGlobalData.Instance.currentMinigame = this;
                PlayerGlobalData.Instance.UIMANAGER.gameView.ShowMinigameObjective(KeyTitle,KeyObjective, hideProgress, showCancelButton);
            }
            if (PlayerGlobalData.Instance.UIMANAGER.isTrackingQuest) {
                PlayerGlobalData.Instance.UIMANAGER.pauseView.questView.QuestTracker.TemporaryHide();
            }
        }
    }

    /// <summary>
    /// Returns the spirit to Idle and leaves the global state to PlayerGlobalData.CancelMinigame;
    /// the camera, colliders and player override are not touched here.
    /// </summary>
    public virtual void InterruptMinigame() 
    {
        print("Mini Game Interrupted : " + MiniGameName);
        _SpiritFragment._spiritState = SpiritFragment.SpiritState.Idle;
        PlayerGlobalData.Instance.CancelMinigame();
    }

    public virtual void ShowUniqueMinigameUI() 
    {
    }
    public virtual void HideUniqueMinigameUI() 
    {
    }

    /// <summary>
    /// The progress text is stored even when this minigame is not current, but it only reaches the
    /// UI while it is.
    /// </summary>
    public virtual void RefreshObjective(string s) 
    {
        currentProgress = s;
        UpdateMinigameObjective(s);
    }


    public virtual void UpdateMinigameObjective(string textToAppend) {
        if (PlayerGlobalData.Instance.currentMinigame == this) {
        PlayerGlobalData.Instance.UIMANAGER.gameView.minigameObjective.UpdateObjective(KeyObjective, textToAppend);
        }
    }

    /// <summary>
    /// A non-interruptible minigame keeps the objective and the current slot; only interruptible
    /// ones release them here.
    /// </summary>
    public void HideMinigameObjective()
    {
        if ((PlayerGlobalData.Instance.currentMinigame == this) && (CanBeInterupted)) {
        PlayerGlobalData.Instance.currentMinigame = null;
        PlayerGlobalData.Instance.UIMANAGER.gameView.HideMinigameObjective();
        PlayerGlobalData.Instance.UIMANAGER.gameView.isShowingZoneObjective = false;
        }
    }

    /// <summary>
    /// Music stops on a fade reposition only when autoStopOnFadeReposition is set.
    /// </summary>
    public virtual void ReplaceDuringFade() {
        if (autoStopOnFadeReposition) StopMusicResume();
    }

    public void StartMusic() {
        Debug.Log("START MUSIC MINIGAME");
        PlayerGlobalData.Instance.MUSIC.StartKibblinGameMusic(dynamicMusic , KidiveMusic);
        isMusicPlaying = true;
    }
    public void RestartMusic() {
        Debug.Log("RESTART MUSIC MINIGAME");
        PlayerGlobalData.Instance.MUSIC.RestartKibblinGameMusic(dynamicMusic , KidiveMusic);
        isMusicPlaying = true;
    }
    public void StopMusicNoResume() {
        Debug.Log("STOP MUSIC MINIGAME  no resume");
        if (isMusicPlaying) PlayerGlobalData.Instance.MUSIC.StopCutsceneMusicNoResume();
    }
    public void StopMusicResume() {
        Debug.Log("STOP MUSIC MINIGAME  resume");
        if (isMusicPlaying) PlayerGlobalData.Instance.MUSIC.StopCutsceneMusic();
    }
    public void ResumeNeigbMusic() {
        Debug.Log("RESUME neighb music");
        PlayerGlobalData.Instance.MUSIC.ResumeZoneMusic();
    }
    public void RestartNeighMusic() {
        Debug.Log("RESTART neighb music");
        PlayerGlobalData.Instance.MUSIC.RestartZoneMusic();
    }

    /// <summary>
    /// Unlike the stop methods above, calls the music manager even if this minigame never started
    /// music.
    /// </summary>
    public void ForceStopMusic() {
        Debug.Log("FORCE STOP minigamemusic");
        PlayerGlobalData.Instance.MUSIC.ForceStopCutsceneMusicNoResume();
    }

    public void ShowFollowingAlert() {
        // Looks up the localized "alert.following" text for the current language and shows it for
        // 2.5 seconds.
        DialogueManager.ShowAlert(PlayerGlobalData.Instance.AlertTable.GetField("alert.following").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID), 2.5f);
    }
}
