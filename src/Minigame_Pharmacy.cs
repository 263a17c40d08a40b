/*
 * Runs a sign puzzle: shocking the Letters in the order given by PuzzleSolution wins, while a
 * wrong letter sends progress back to the start. PrepareLettersForMinigame freezes the letters'
 * material animations and subscribes OnLetterShocked, guarded by isInit; RevertLetterStates undoes
 * both on cancel. Winning sets PharmacyFixedVar in the dialogue database. After a short delay it
 * also locks every letter on and drops the subscriptions; ForceLightsOn does the same at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;

public class Minigame_Pharmacy : Minigame
{
    public EletrickProjectileSwitch[] Letters;
    public EletrickProjectileSwitch[] PuzzleSolution;
    [VariablePopup(false)]
    public string PharmacyFixedVar;
    bool isInit = false;
    /// <summary>
    /// One MaterialAnimation per letter, taken from its LOOSE_Object at Start and indexed like
    /// Letters.
    /// </summary>
    MaterialAnimation[] materialAnimsOFF;
    [ReadOnly]
    public int currentIndex = 0;

    public Transform PlayerEnd, KibossEnd, KiFixEnd;
    public MinigameActor KiFix;

    public override void Start()
    {
        base.Start();
        materialAnimsOFF = new MaterialAnimation[Letters.Length];
        for (int i = 0; i < Letters.Length; i++)
        {
            materialAnimsOFF[i] = Letters[i].LOOSE_Object.GetComponentInChildren<MaterialAnimation>();
        }
    }

    /// <summary>
    /// Progress is the index of the next expected letter. With a solution of A, B, C: A moves it to
    /// 1, B to 2, any other letter back to 0, and C at 2 reaches 3 and wins. A wrong letter resets
    /// to 0 even when it matches the first entry.
    /// </summary>
    public void OnLetterShocked(EletrickTarget target)
    {
        // After a win the index equals the length, so further shocks are ignored and WinMinigame
        // cannot run twice from here.
        if (currentIndex >= PuzzleSolution.Length)
            return;
        if (target == PuzzleSolution[currentIndex])
        {
            currentIndex++;
            if (currentIndex >= PuzzleSolution.Length)
            {
                WinMinigame();
            }
        }
        else
        {
            currentIndex = 0;
        }
    }

    public override void RestoreMinigameLoad()
    {
        PrepareLettersForMinigame();
    }

    public void PrepareLettersForMinigame()
    {
		// isInit keeps repeated start or load calls from adding a second handler per letter.
		if (isInit)
			return;

        foreach (var material in materialAnimsOFF)
        {
            //resets letters
            material.canAnimate = false;
            // Stops each letter's material animation and sets its property to 0 before play.
            material.SetProperty(0);
        }

        for (int i = 0; i < Letters.Length; i++)
        {
            Letters[i].onShocked += OnLetterShocked;
        }
		isInit = true;
    }

    public void RevertLetterStates()
    {
        foreach (var material in materialAnimsOFF)
        {
            material.canAnimate = true;
        }

        for (int i = 0; i < Letters.Length; i++)
        {
            Letters[i].onShocked -= OnLetterShocked;
        }
		isInit = false;

    }

    public void OnDestroyed()
    {
        if (isInit)
        {
			//minigame was not disabled, probably the player died, lets remove the subscription
			for (int i = 0; i < Letters.Length; i++)
			{
				Letters[i].onShocked -= OnLetterShocked;
			}

		}
	}

   
    public override void CancelMinigame()
    {
        base.CancelMinigame();
        RevertLetterStates();
    }

    public override void CancelMinigameRequest()
    {
        base.CancelMinigameRequest();
    }

    public override void InterruptMinigame()
    {
        base.InterruptMinigame();
    }
    //force stops minigame when leaving the zone
    public override void OnMinigameExitZone(CollisionEventsListener sourceCol, Collider other)
    {
        base.OnMinigameExitZone(sourceCol, other);
    }
    /// <summary>
    /// While the screen is faded, moves this object, KiFix and the player to their end transforms
    /// and sets their idle animations.
    /// </summary>
    public override void ReplaceDuringFade()
    {       
        transform.position = KibossEnd.position;
        transform.rotation = KibossEnd.rotation;
        KiFix.transform.position = KiFixEnd.position;
        KiFix.transform.rotation = KiFixEnd.rotation;
        PlayerGlobalData.Instance.PLAYER.transform.position = PlayerEnd.position;
        PlayerGlobalData.Instance.PLAYER.transform.rotation = PlayerEnd.rotation;

		_SpiritFragment._kibblinAnimationController.Idle();
		KiFix.kibblinAnimationController.IdleSad();
    }

    public override void RestartMinigame()
    {
        base.RestartMinigame();
    }

    public override void RestartMinigameRequest()
    {
        base.RestartMinigameRequest();
    }

    public override void Resume()
    {
        base.Resume();
    }

    public override void StartMinigame()
    {
        base.StartMinigame();
        currentIndex = 0;
		PrepareLettersForMinigame();
	}

    public override void UpdateMinigameObjective(string textToAppend)
    {
        base.UpdateMinigameObjective(textToAppend);
    }

    public override void WinMinigame()
    {
        base.WinMinigame();
        // The lights are locked on 0.6 seconds after the win, in KeepLightOns.
        StartCoroutine(KeepLightOns());
        DialogueLua.SetVariable(PharmacyFixedVar, true);
    }
    private IEnumerator KeepLightOns()
    {
        yield return new WaitForSeconds(0.6f);
        for (int i = 0; i < Letters.Length; i++)
        {
            // With DoOnce set and CanSwitch false, the letter stays switched on; the handler is
            // removed, so later shocks do nothing.
            Letters[i].DoOnce = true;
            Letters[i].CanSwitch = false;
            Letters[i].SwitchON();
            Letters[i].onShocked -= OnLetterShocked;
            isInit = false;
        }
		Debug.Log("UN SUBSCRIBED");
    }

    public void ForceLightsOn()
    {
        for (int i = 0; i < Letters.Length; i++)
        {
            Letters[i].DoOnce = true;
            Letters[i].CanSwitch = false;
            Letters[i].SwitchON();
            // Unsubscribes every letter while the subscriptions exist; isInit is cleared after the
            // loop.
            if (isInit)
            {
                Letters[i].onShocked -= OnLetterShocked;
            }
        }
        isInit = false;
    }

}
