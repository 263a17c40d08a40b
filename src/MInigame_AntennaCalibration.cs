/*
 * Runs the antenna calibration puzzle: three rotating rings must all reach state 0, and then
 * shocking the top target finishes it. StartMinigame narrows the player's melee shock radius and
 * subscribes OnRotationCompleteCheck to each ring. It also enables the puzzle's camera, colliders,
 * switches and fog. Each ring rotation runs the check. Once all three rings are at 0, it locks and
 * lights them, swaps to the last-part colliders, starts a dialogue entry and arms the top target.
 * CancelMinigame and WinMinigame restore the shock radius, and OpenPassageInstant puts the antenna
 * straight into its finished state.
 */
using UnityEngine;
using UnityEngine.Events;
using Sirenix.OdinInspector;

public class MInigame_AntennaCalibration : Minigame
{



    public GameObject control_cam;
    public GameObject control_collisions;
    public GameObject control_collisions_lastPart;

    public GameObject control_switches;
    /// <summary>
    /// Conversation entry ids started on _SpiritFragment, the first when the rings line up and the
    /// second when the top target is shocked.
    /// </summary>
    public int entry_antennaCalibrated;
    public int entry_topShocked;

    public EletrickTarget topTarget;


    public GameObject antenna_treillis;

    public WestAntennaRotatingLevel top;
    public WestAntennaRotatingLevel middle;
    public WestAntennaRotatingLevel bottom;

    public GameObject[] passageBottom;

    public Animator antennaAnimator;
    public GameObject FogAntenna;


    /// <summary>
    /// A fixed value written back on cancel and win, not a copy of the player's radius taken in
    /// StartMinigame.
    /// </summary>
    private float initPlayerShockRadius = 0.15f;
         
    
    public void OnRotationCompleteCheck()
    {

        // Any ring finishing a rotation fires this. While any ring is off 0 nothing changes, and
        // the handlers stay attached for the next rotation.
        if (top.currentState == 0 && middle.currentState == 0 && bottom.currentState == 0)
        {

            //rotation complete
            top.canRotate = false;
            middle.canRotate = false;
            bottom.canRotate = false;

            bottom.UpdateMaterials(true);
            middle.UpdateMaterials(true);
            top.UpdateMaterials(true);

            // Unsubscribing here stops later ring events from re-running the success steps and
            // attaching onShocked a second time.
            top.OnRotationComplete -= OnRotationCompleteCheck;
            middle.OnRotationComplete -= OnRotationCompleteCheck;
            bottom.OnRotationComplete -= OnRotationCompleteCheck;

            // The top target only counts once the rings are aligned; OnFinalTargetShocked
            // and CancelMinigame remove this handler again.
            topTarget.onShocked +=OnFinalTargetShocked;
            control_collisions.SetActive(false);
            control_collisions_lastPart.SetActive(true);
            _SpiritFragment.StartConversationAtEntry(entry_antennaCalibrated );
        }

    }

    public void OpenPassage()
    {
        foreach (var go in passageBottom) go.SetActive(true);

        antennaAnimator.Play("Open");
        antenna_treillis.SetActive(true);
    }

    public void OpenPassageDelayed()
    {
        // Invoke finds OpenPassage by name and calls it after 4 seconds.
        Invoke(nameof(OpenPassage), 4f);
    }

    public void OpenPassageInstant()
    {
        // Each ring is set to 0 and applyRot is called, so its transform matches the solved state
        // without the puzzle being played.
        top.currentState = 0;
        top.applyRot();
        middle.currentState = 0;
        middle.applyRot();
        bottom.currentState = 0;
        bottom.applyRot();

        // Layer 0 at normalized time 0.95 starts OpenRadar near its end, so the antenna appears
        // already open.
        antennaAnimator.Play("OpenRadar",0,0.95f);
        FogAntenna.gameObject.SetActive(false);
        antenna_treillis.SetActive(true);

        topTarget.gameObject.GetComponent<EletrickProjectileSwitch>().SwitchON();
        topTarget.gameObject.GetComponent<EletrickProjectileSwitch>().CanSwitch = false;
    }

    [ButtonAttribute("top shocked")]
    public void OnFinalTargetShocked(EletrickTarget t)
    {
        // Detaching first keeps later shocks of the same target from repeating the dialogue and
        // the achievement.
        topTarget.onShocked -= OnFinalTargetShocked;
        _SpiritFragment.StartConversationAtEntry(entry_topShocked);

        FogAntenna.gameObject.SetActive(false);
        PlayerGlobalData.Instance.ACHIEVEMENTS.UnlockUniqueAchievement(PlayerGlobalData.Instance.ACHIEVEMENTS.ach_gadx);
    }

    public override void CancelMinigame()
    {
        // Everything StartMinigame turned on is turned off, and the rings may rotate again, before
        // the base cancel runs.
        PlayerGlobalData.Instance.PLAYER.ShockMeleeRadius = initPlayerShockRadius;
        control_cam.SetActive(false);
        control_collisions.SetActive(false);
        control_collisions_lastPart.SetActive(false);
        control_switches.SetActive(false);
        FogAntenna.gameObject.SetActive(false);
        topTarget.onShocked -= OnFinalTargetShocked;
        top.canRotate = true;
        middle.canRotate = true;
        bottom.canRotate = true;
        base.CancelMinigame();
    }

    /// <summary>
    /// From here on the overrides only forward to the base Minigame methods, apart from
    /// StartMinigame and WinMinigame.
    /// </summary>
    public override void CancelMinigameRequest()
    {
        base.CancelMinigameRequest();
    }

    public override void HideUniqueMinigameUI()
    {
        base.HideUniqueMinigameUI();
    }

    public override void InterruptMinigame()
    {
        base.InterruptMinigame();
    }

    public override void OnMinigameExitZone(CollisionEventsListener sourceCol, Collider other)
    {
        base.OnMinigameExitZone(sourceCol, other);
    }

    public override void RefreshObjective(string s)
    {
        base.RefreshObjective(s);
    }

    public override void ReplaceDuringFade()
    {
        base.ReplaceDuringFade();
    }

    public override void RestartMinigame()
    {
        base.RestartMinigame();
    }

    public override void RestartMinigameRequest()
    {
        base.RestartMinigameRequest();
    }

    public override void RestoreMinigameLoad()
    {
        base.RestoreMinigameLoad();
    }

    public override void Resume()
    {
        base.Resume();
    }

    public override void ShowUniqueMinigameUI()
    {
        base.ShowUniqueMinigameUI();
    }

    public override void StartMinigame()
    {
        // 0.075 is half of initPlayerShockRadius (0.15).
        PlayerGlobalData.Instance.PLAYER.ShockMeleeRadius = 0.075f;
        PlayerGlobalData.Instance.PLAYER.ClearSelector();
        // Removing each handler before adding it keeps a restart from attaching the check twice to
        // a ring.
        top.OnRotationComplete -= OnRotationCompleteCheck;
        middle.OnRotationComplete -= OnRotationCompleteCheck;
        bottom.OnRotationComplete -= OnRotationCompleteCheck;
        top.OnRotationComplete += OnRotationCompleteCheck;
        middle.OnRotationComplete += OnRotationCompleteCheck;
        bottom.OnRotationComplete += OnRotationCompleteCheck;
        top.UpdateMaterials(false);
        middle.UpdateMaterials(false);
        bottom.UpdateMaterials(false);
        control_cam.SetActive(true);
        control_collisions.SetActive(true);
        control_collisions_lastPart.SetActive(false);
        control_switches.SetActive(true);

        FogAntenna.gameObject.SetActive(true);
       
        // The base StartMinigame runs last, after the puzzle objects are set up.
        base.StartMinigame();
    }

    public override void UpdateMinigameObjective(string textToAppend)
    {
        base.UpdateMinigameObjective(textToAppend);
    }

    public override void WinMinigame()
    {
        PlayerGlobalData.Instance.PLAYER.ShockMeleeRadius = initPlayerShockRadius;
        base.WinMinigame();
    }

}
