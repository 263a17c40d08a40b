/*
 * Runs the credits scene. Start makes this the active scene, sets title-screen quality, and shows
 * the squeak count or hides the label. Once ActivateSpeedUp has been called, holding Shock raises
 * Time.timeScale until release. End fades the music and then BackToTitle resets the player and
 * loads the main menu through a dialogue sequence.
 */
using System;
using DG.Tweening;
using InControl;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using PixelCrushers;
namespace QuataTro
{
	public class UI_StaffRoll : MonoBehaviour
	{
		private void Start()
		{
			skipLabel.gameObject.SetActive(false);
			inputs = PlayerGlobalData.Instance.PLAYER.PlayerInputs;
			PlayerGlobalData.Instance.UIMANAGER.gameView.FadeOutBlackBars();
			canSpeedUp = false;
			SceneManager.SetActiveScene(SceneManager.GetSceneByName("UI_StaffRoll"));
			PlayerGlobalData.Instance.QUALITY.SetTitleScreenQuality(true);

			int num = PlayerGlobalData.Instance.ACHIEVEMENTS.current_stat_squeak;
			if (num > 0)
			{
				// The localized text serves as a format string, and the squeak count fills its
				// first placeholder.
				squeakCount.text = string.Format(credittable.GetField("cred.squeaks").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID), num);
			}
			else
			{
				squeakCount.gameObject.SetActive(false);
			}
		}

		public void ActivateSpeedUp()
		{
			canSpeedUp = true;
		}

		public void UnloadSouth()
		{
			GC.Collect();
			SceneManager.UnloadSceneAsync("GYM_SOUTH");
		}

		public void End()
		{
			// The roll is over: no more speed-up, and time runs normally again for the title.
			canSpeedUp = false;
			CancelSkip();
			// The fade runs on unscaled time, so it lasts 1.75 real seconds. BackToTitle runs when
			// it completes.
			musicsource.DOFade(0f, 1.75f).SetUpdate(true).OnComplete(BackToTitle);
		}

		private void BackToTitle()
		{
			DialogueManager.StopAllConversations();
			PlayerGlobalData.Instance.PLAYER.currentPlayerState = MousePlayerController.PlayerState.Normal;
			PlayerGlobalData.Instance.PLAYER.UnHidePlayerCutscene();
			PlayerGlobalData.Instance.PLAYER.ShowPlayerVisual();
			DialogueManager.PlaySequence("LoadLevel(MainMenu)");
		}

		public void Update()
		{
			// Nothing happens until ActivateSpeedUp has been called, or at all if no input set was
			// found in Start.
			if (inputs == null || !canSpeedUp)
			{
				return;
			}
			// Skipping lasts only while Shock is held: the press starts it once and the release
			// cancels it.
			if (inputs.Shock.IsPressed)
			{
				if (!isSkipping)
				{
					StartSkip();
				}
			}
			else if (isSkipping)
			{
				CancelSkip();
			}
			Inputs();
		}

		private void StartSkip()
		{
			isSkipping = true;
			// This changes timeScale for the whole game, until CancelSkip (on release or at End).
			Time.timeScale = speedUp;
		}

		private void CancelSkip()
		{
			isSkipping = false;
			Time.timeScale = 1f;
		}

		public void Inputs()
		{
			// Any of these inputs resets the idle timer. The timer uses unscaled time, so a 3x
			// skip does not make the label vanish faster.
			if (inputs.Interact.IsPressed || inputs.Crouch.IsPressed || inputs.SpeakFollower.IsPressed || inputs.Shock.IsPressed || inputs.EletricMode.IsPressed || inputs.RecenterCamera.IsPressed || inputs.Squeak.IsPressed || inputs.PhotoMode.IsPressed)
			{
				_timeSinceLastInput = 0f;
			}
			_timeSinceLastInput += Time.unscaledDeltaTime;
			if (isSkipping)
			{
				skipLabel.gameObject.SetActive(true);
				return;
			}
			// The label stays up while skipping and for hideSkipLabelAfter seconds after the last
			// input. With the defaults of 10 and 3, it stays hidden until some input arrives.
			if (_timeSinceLastInput < hideSkipLabelAfter)
			{
				skipLabel.gameObject.SetActive(true);
				return;
			}
			skipLabel.gameObject.SetActive(false);
		}

		public PlayableDirector director;

		public TextMeshProUGUI skipLabel;

		public TextMeshProUGUI squeakCount;
		
		public float _timeSinceLastInput = 10f;
		public float hideSkipLabelAfter = 3f;

		public bool ishowingSkipLabel;

		public bool isSkipping;

		private bool canSpeedUp;

		public float speedUp = 3f;

		public AudioSource musicsource;
		
		public PixelCrushers.TextTable credittable;

		private CharacterActionsSet inputs;
	}
}
