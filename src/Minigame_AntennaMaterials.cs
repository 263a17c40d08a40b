/*
 * Runs a digging minigame in which the player digs up buried elements and collects the trash that
 * spills from them. StartMinigame shows the unfound elements, hooks pause and resume, runs
 * UpdateLoop every 0.02 s after 0.1 s, and allows digging two seconds later. On each tick
 * UpdateLoop probes the ground ahead of the player, tracks the nearest active element and starts
 * DigSeq when Interact is held. DigSeq moves the spirit to the dig point, leaves pooled dirt and
 * either throws trash out of the nearest element or shows a fail line. Each shocked trash item
 * counts through OnTrashCleaned until ElementsToFind ends digging and opens a dialogue.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using InControl;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class Minigame_AntennaMaterials : Minigame
{
	/// <summary>
	/// Only elements not yet marked hasBeenFound are shown at start; CancelMinigame and
	/// MinigameEndState hide all of them.
	/// </summary>
	public GatherElement[] ElementsToGather;

	[VariablePopup(false)]
	public string GatherCountVariable;

	public Collider BrokenBoxTrigger;

	public GameObject[] trashPrefabs;

	/// <summary>
	/// Count of cleaned trash items, not of dug elements; it drives the objective text, the
	/// dialogue variable and the bag stages.
	/// </summary>
	private int _gatheredMaterials;

	public int ElementsToFind = 80;

	/// <summary>
	/// Pooled dirt marks in spawn order, so index 0 is the oldest and the first one recycled.
	/// </summary>
	private List<GameObject> spawnedDirts = new List<GameObject>();

	/// <summary>
	/// Cleared at start and on win or completion, and set again only by ActivateDigging; UpdateLoop
	/// neither scans nor digs while it is false.
	/// </summary>
	private bool canDig = true;

	public int TrashExitWarningDialogueEntry = 35;

	public UnityEvent OnDigRequest;

	public UnityEvent OnDig;

	public GameObject MouseHatPrefab;

	public Transform MaterialPile;

	public ParticleSystem VFX_DigPrefab;

	private GameObject _hat;

	private MouseHatLight _mouseLight;

	/// <summary>
	/// Set by StartDig and cleared at the end of DigSeq; UpdateLoop checks it, so a dig cannot
	/// start while another is running.
	/// </summary>
	public bool isDigging;

	public int RequestCompleteDialogueEntry;

	public TextTable alertTable;

	public TextMeshProUGUI TMP_RequestText;

	public GameObject RequestTextBubble;

	public CanvasGroup RequestTextBubbleGroup;

	private CharacterActionsSet _characterActionsSet;

	[ReadOnly]
	public float nearElementDist;

	private GatherElement _nearestGathereElement;

	[FoldoutGroup("Visual state", 0)]
	public Transform at05;

	[FoldoutGroup("Visual state", 0)]
	public Transform at10;

	[FoldoutGroup("Visual state", 0)]
	public Transform at15;

	[FoldoutGroup("Visual state", 0)]
	public Transform at20;

	/// <summary>
	/// DigSeq compares this with the squared nearElementDist as it is, so the default 0.5 accepts
	/// elements within about 0.71 units.
	/// </summary>
	public float digDistance = 0.5f;

	public GameObject dirtprefab;

	/// <summary>
	/// Whether the request bubble was active when the game paused, read by OnResume.
	/// </summary>
	private bool statusBeforePause;

	[BoxGroup("Dig Spot detect", true, false, 0)]
	public bool digPossible;

	[BoxGroup("Dig Spot detect", true, false, 0)]
	public float digPosRadius = 0.1f;

	[BoxGroup("Dig Spot detect", true, false, 0)]
	public float digPosFwdOffset = 0.1f;

	[BoxGroup("Dig Spot detect", true, false, 0)]
	public LayerMask digGroundLayer;

	[BoxGroup("Dig Spot detect", true, false, 0)]
	public LayerMask digGroundLayeronly;

	private RaycastHit _hit;

	private bool uiShowing;

	private Vector3 _digDetectPos;

	private Transform exitCol;

	private Vector3 digPos;

	private bool isNearMaterial;

	private List<GameObject> spawnedTrash = new List<GameObject>();

	/// <summary>
	/// Created once in StartMinigame and reused as the target that the spirit detaches toward.
	/// </summary>
	private GameObject _kigleanDetachPos;

	/// <summary>
	/// Parents the hat to the player's head bone with zero offset, links its light back to this
	/// minigame and disables BrokenBoxTrigger for as long as the hat is worn; RemoveHat reverses
	/// each step.
	/// </summary>
	public void PutOnHat()
	{
		_hat = global::UnityEngine.Object.Instantiate(MouseHatPrefab, PlayerGlobalData.Instance.PLAYER.BONE_Head);
		_hat.transform.localPosition = global::UnityEngine.Vector3.zero;
		_hat.transform.localRotation = global::UnityEngine.Quaternion.identity;
		_mouseLight = _hat.GetComponent<MouseHatLight>();
		_mouseLight.minigame = this;
		nearElementDist = float.PositiveInfinity;
		BrokenBoxTrigger.enabled = false;
		PlayerGlobalData.Instance.HATS.HideHat();
	}

	[Button("RemoveHat")]
	public void RemoveHat()
	{
		_mouseLight = null;
		global::UnityEngine.Object.Destroy(_hat);
		_hat = null;
		// Removing the hat also returns all dirt marks to the pool.
		DespawnAllDirt();
		BrokenBoxTrigger.enabled = true;
		PlayerGlobalData.Instance.HATS.UnhideHat();
	}

	/// <summary>
	/// Remembers whether the bubble was visible, then hides it and zeroes its alpha so nothing
	/// shows over the pause screen.
	/// </summary>
	public void OnPause()
	{
		statusBeforePause = RequestTextBubble.activeInHierarchy;
		RequestTextBubble.SetActive(false);
		RequestTextBubbleGroup.alpha = 0f;
	}

	/// <summary>
	/// The bubble is faded back in only if it was visible before the pause and a dig is still
	/// running; otherwise it stays hidden.
	/// </summary>
	public void OnResume()
	{
		if (statusBeforePause)
		{
			if (isDigging)
			{
				RequestTextBubble.SetActive(true);
				RequestTextBubbleGroup.DOFade(1f, 0.5f);
			}
			else
			{
				RequestTextBubble.gameObject.SetActive(false);
			}
		}
	}

	private void initElementToGather()
	{
		for (int i = 0; i < ElementsToGather.Length; i++)
		{
			if (!ElementsToGather[i].hasBeenFound)
			{
				ElementsToGather[i].Show();
			}
		}
		UpdateMinigameObjective(_gatheredMaterials + "/" + ElementsToFind);
	}

	/// <summary>
	/// Draws the same probe sphere that UpdateLoop tests, green when a dig is possible and yellow
	/// when not; the line runs from 0.13 above the probe to 0.07 below it, the span of the downward
	/// rays.
	/// </summary>
	private void OnDrawGizmos()
	{
		if (!((Behaviour)this).enabled || _player == null)
		{
			return;
		}
		global::UnityEngine.Color color = new global::UnityEngine.Color(0f, 1f, 0f, 0.25f);
		global::UnityEngine.Color color2 = new global::UnityEngine.Color(1f, 1f, 0f, 0.25f);
		global::UnityEngine.Gizmos.color = (digPossible ? color : color2);
		global::UnityEngine.Gizmos.DrawSphere(((Component)_player).transform.position + ((Component)_player.modelRoot).transform.forward * digPosFwdOffset, digPosRadius);
		if (digPossible)
		{
			global::UnityEngine.Gizmos.DrawLine(_digDetectPos + global::UnityEngine.Vector3.up * 0.13f, _digDetectPos + global::UnityEngine.Vector3.up * 0.13f - global::UnityEngine.Vector3.down * -0.2f);
			global::UnityEngine.Gizmos.color = new global::UnityEngine.Color(0f, 1f, 1f, 0.75f);
			global::UnityEngine.Gizmos.DrawSphere(_hit.point, 0.02f);
		}
	}

	public void UpdateLoop()
	{
		// The probe sits digPosFwdOffset ahead of the player along the model's facing.
		_digDetectPos = ((Component)_player).transform.position + ((Component)_player.modelRoot).transform.forward * digPosFwdOffset;
		// A spot is diggable only if no digGroundLayer collider overlaps the probe sphere or lies
		// under it within the ray, and a digGroundLayeronly collider is hit by the 0.2 ray cast
		// from 0.13 above; on that last hit _hit holds the dig point.
		if (global::UnityEngine.Physics.OverlapSphere(_digDetectPos, digPosRadius, digGroundLayer, global::UnityEngine.QueryTriggerInteraction.Ignore).Length != 0)
		{
			digPossible = false;
		}
		else if (global::UnityEngine.Physics.Raycast(_digDetectPos + global::UnityEngine.Vector3.up * 0.13f, global::UnityEngine.Vector3.down, out _hit, 0.2f, digGroundLayer, global::UnityEngine.QueryTriggerInteraction.Ignore))
		{
			digPossible = false;
		}
		else if (global::UnityEngine.Physics.Raycast(_digDetectPos + global::UnityEngine.Vector3.up * 0.13f, global::UnityEngine.Vector3.down, out _hit, 0.2f, digGroundLayeronly, global::UnityEngine.QueryTriggerInteraction.Ignore))
		{
			digPossible = true;
		}
		else
		{
			digPossible = false;
		}
		// The nearest-element scan runs only when idle, digging is allowed and the player has no
		// usable selected; it starts from infinity so a stale distance cannot win.
		if (!isDigging && canDig && _player.selector.CurrentUsable == null)
		{
			nearElementDist = float.PositiveInfinity;
			for (int i = 0; i < ElementsToGather.Length; i++)
			{
				// A hidden element is skipped, and if it was the cached nearest the cache is
				// dropped so DigSeq cannot dig it up again.
				if (!((Component)ElementsToGather[i]).gameObject.activeInHierarchy)
				{
					if (ElementsToGather[i] == _nearestGathereElement)
					{
						_nearestGathereElement = null;
						nearElementDist = float.PositiveInfinity;
					}
					continue;
				}
				float num = global::UnityEngine.Vector3.SqrMagnitude(((Component)PlayerGlobalData.Instance.PLAYER).transform.position - ((Component)ElementsToGather[i]).transform.position);
				if (num < nearElementDist)
				{
					nearElementDist = num;
					_nearestGathereElement = ElementsToGather[i];
				}
			}
		}
		if (digPossible && !isDigging && canDig)
		{
			// Interact does not start a dig during the auto-climb, quick-jump or vine-climb start
			// animations.
			if (_characterActionsSet.Interact.IsPressed && !PlayerGlobalData.Instance.PLAYER.isInAutoClimbAnim && !PlayerGlobalData.Instance.PLAYER.isInQuickJumpAnim && !PlayerGlobalData.Instance.PLAYER.isInVineClimbStartAnim)
			{
				StartDig();
			}
			PlayerGlobalData.Instance.UIMANAGER.gameView.ShowInteractButton("dig");
			// uiShowing makes the hide call happen once when the spot stops being diggable, rather
			// than on every tick.
			uiShowing = true;
		}
		else if (uiShowing)
		{
			PlayerGlobalData.Instance.UIMANAGER.gameView.HideInteractButton();
			uiShowing = false;
		}
	}

	public void StartDig()
	{
		OnDigRequest?.Invoke();
		isDigging = true;
		StartCoroutine(DigSeq());
	}

	/// <summary>
	/// Blocks the player's controls for the dig animation, then after 0.7 s detaches the spirit to
	/// the probe hit point. If the nearest element is within range the dig counts as a find.
	/// Control returns after another 1.25 s, and from then on the sequence only plays effects,
	/// spawns trash and reattaches the spirit.
	/// </summary>
	public IEnumerator DigSeq()
	{
		isFollowingPlayer = false;
		PlayerGlobalData.Instance.PLAYER.animControllerTEMP.DigAnimation();
		PlayerGlobalData.Instance.PLAYER.BLOCKCONTROLS("Dig Kiglean");
		yield return new WaitForSeconds(0.7f);
		TargetDetachTransform = _kigleanDetachPos.transform;
		DetachSpiritFromPlayer();
		// The element is judged from the distance stored by the last scan, which stops while
		// isDigging is true.
		if (nearElementDist <= digDistance && _nearestGathereElement != null)
		{
			isNearMaterial = true;
			Vector3 hitPos = _hit.point;
			_kigleanDetachPos.transform.position = hitPos;
			base.transform.DOLookAt(hitPos, 0.5f, AxisConstraint.Y);
			base.transform.DOJump(hitPos, 0.15f, 1, 0.7f);
		}
		else
		{
			isNearMaterial = false;
			Vector3 hitPos = _hit.point;
			digPos = hitPos;
			_kigleanDetachPos.transform.position = hitPos;
			base.transform.DOLookAt(hitPos, 0.5f, AxisConstraint.Y);
			base.transform.DOJump(digPos, 0.15f, 1, 0.7f);
		}
		yield return new WaitForSeconds(1.25f);
		PlayerGlobalData.Instance.PLAYER.RETURNCONTROLS();
		_SpiritFragment._kibblinAnimationController.Action2();
		OnDig?.Invoke();
		yield return new WaitForSeconds(0.3f);
		yield return new WaitForSeconds(0.3f);
		VFX_DigPrefab.gameObject.SetActive(value: false);
		VFX_DigPrefab.transform.position = base.transform.position;
		VFX_DigPrefab.gameObject.SetActive(value: true);
		VFX_DigPrefab.Play();
		// More than 30 marks makes the oldest go back to the pool before the new one is added, so
		// at most 31 exist at once.
		if (spawnedDirts.Count > 30)
		{
			GameObject val = spawnedDirts[0];
			spawnedDirts.Remove(val);
			SimplePool.Despawn(val);
		}
		spawnedDirts.Add(SimplePool.Spawn(dirtprefab.gameObject, base.transform.position, global::UnityEngine.Quaternion.identity));
		if (isNearMaterial)
		{
			int num = Random.Range(1, 4);
			string textForLanguage = alertTable.GetField("alert.kiglean.success." + num).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
			((Component)_nearestGathereElement).gameObject.SetActive(value: false);
			// Turning the bubble off, zeroing alpha and turning it on again restarts the fade even
			// if the bubble was already showing.
			RequestTextBubble.SetActive(false);
			RequestTextBubbleGroup.alpha = 0f;
			RequestTextBubble.SetActive(true);
			RequestTextBubbleGroup.DOFade(1f, 0.5f);
			TMP_RequestText.text = FormattedText.Parse(textForLanguage).text;
			GatherElement elem = _nearestGathereElement;
			_nearestGathereElement = null;
			nearElementDist = float.PositiveInfinity;
			yield return new WaitForSeconds(0.5f);
			// One trash item per TrashGroundPos entry: each one spawns inside the element, jumps
			// to its ground point, and subscribes OnTrashCleaned so that shocking it counts it.
			for (int i = 0; i < elem.TrashGroundPos.Length; i++)
			{
				GameObject gameObject = global::UnityEngine.Object.Instantiate(trashPrefabs[Random.Range(0, trashPrefabs.Length)], elem.posTrashinside.position, elem.trashSpawner.rotation);
				spawnedTrash.Add(gameObject);
				float duration = Random.Range(1f, 1.5f);
				gameObject.transform.DOJump(elem.TrashGroundPos[i].position, 0.1f, 1, duration);
				gameObject.transform.DOShakeRotation(1f, 90f, 10, 90f);
				gameObject.transform.DOScale(1f, 0.25f).SetEase(Ease.InCubic);
				gameObject.GetComponent<EletrickTarget>().onShocked += OnTrashCleaned;
				elem.impulseSource.GenerateImpulse();
				yield return new WaitForSeconds(Random.Range(0.1f, 0.45f));
			}
		}
		else
		{
			int num = Random.Range(1, 3);
			string textForLanguage = alertTable.GetField("alert.kiglean.fail." + num).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
			RequestTextBubble.SetActive(false);
			RequestTextBubbleGroup.alpha = 0f;
			RequestTextBubble.SetActive(true);
			RequestTextBubbleGroup.DOFade(1f, 0.5f);
			TMP_RequestText.text = FormattedText.Parse(textForLanguage).text;
			yield return new WaitForSeconds(1.5f);
		}
		VFX_DigPrefab.Stop();
		yield return new WaitForSeconds(0.5f);
		// The spirit rejoins the player before isDigging clears, so a new dig cannot begin while
		// it is still detached.
		AttachSpiritToPlayer();
		yield return new WaitForSeconds(0.5f);
		isDigging = false;
		isNearMaterial = false;
		RequestTextBubble.SetActive(false);
	}

	public void HideAlertBubble()
	{
		RequestTextBubble.gameObject.SetActive(false);
	}

	/// <summary>
	/// Unsubscribes first so an item can be counted only once. DOComplete finishes the spawn tweens
	/// before the item is reparented to MaterialPile and jumps to its origin, and the object is
	/// destroyed after 2.1 s, once its 1 s tweens have ended. For example, with ElementsToFind 80
	/// the 80th item disables digging, blocks controls and starts RequestCompleteDialogueEntry.
	/// </summary>
	public void OnTrashCleaned(EletrickTarget t)
	{
		_gatheredMaterials++;
		t.onShocked -= OnTrashCleaned;
		t.transform.DOComplete();
		t.transform.parent = MaterialPile.transform;
		t.transform.DOLocalJump(global::UnityEngine.Vector3.zero, Random.Range(0.1f, 0.3f), 1, 1f).OnComplete(UpdateBagVisual);
		t.transform.DOScale(0f, 1f).SetEase(Ease.InQuart);
		t.transform.DOShakeRotation(1f, 90f, 10, 90f);
		DialogueLua.SetVariable(GatherCountVariable, _gatheredMaterials);
		global::UnityEngine.Object.Destroy(((Component)t).gameObject, 2.1f);
		if (_gatheredMaterials >= ElementsToFind)
		{
			canDig = false;
			((Behaviour)this).enabled = false;
			PlayerGlobalData.Instance.PLAYER.BLOCKCONTROLS("kiglean west end");
			_SpiritFragment.StartConversationAtEntry(RequestCompleteDialogueEntry);
			_nearestGathereElement = null;
		}
		else
		{
			UpdateMinigameObjective(_gatheredMaterials + "/" + ElementsToFind);
		}
	}

	public override void UpdateMinigameObjective(string textToAppend)
	{
		base.UpdateMinigameObjective(textToAppend);
	}

	[Button("Attach")]
	public override void AttachSpiritToPlayer()
	{
		base.AttachSpiritToPlayer();
	}

	public override void CancelMinigame()
	{
		// Stops a running DigSeq before the base starts cancelSeq, so no dig reattaches the spirit.
		StopAllCoroutines();
		isDigging = false;
		base.CancelMinigame();
		// Removes the handlers that StartMinigame added.
		PlayerGlobalData.Instance.UIMANAGER.OnPause -= OnPause;
		PlayerGlobalData.Instance.UIMANAGER.OnResume -= OnResume;
		// Stops the repeating UpdateLoop and a pending ActivateDigging call.
		CancelInvoke();
		RemoveHat();
		_SpiritFragment.usable.enabled = true;
		_SpiritFragment.TriggerCollider.enabled = true;
		for (int i = 0; i < ElementsToGather.Length; i++)
		{
			ElementsToGather[i].Hide();
		}
		PlayerGlobalData.Instance.currentMinigame = null;
		DestroySpawnedTrash();
		spawnedTrash.Clear();
		// With the count reset to zero, UpdateBagVisual hides all four bag stages.
		_gatheredMaterials = 0;
		UpdateBagVisual();
	}

	/// <summary>
	/// Cleaned items stay in the list after OnTrashCleaned destroys them, and the null check skips
	/// them.
	/// </summary>
	void DestroySpawnedTrash()
	{
		foreach (GameObject item in spawnedTrash)
		{
			if (item != null)
			{
				global::UnityEngine.Object.Destroy(item);
			}
		}
	}

	public override void CancelMinigameRequest()
	{
		base.CancelMinigameRequest();
	}

	[Button("Detach")]
	public override void DetachSpiritFromPlayer()
	{
		isFollowingPlayer = true;
		base.DetachSpiritFromPlayer();
	}

	public override void OnMinigameExitZone(CollisionEventsListener sourceCol, Collider other)
	{
		base.OnMinigameExitZone(sourceCol, other);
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

	public override void Start()
	{
		base.Start();
	}

	/// <summary>
	/// Digging stays off until ActivateDigging runs two seconds later, while UpdateLoop already
	/// probes and tracks elements.
	/// </summary>
	public override void StartMinigame()
	{
		canDig = false;
		base.StartMinigame();
		initElementToGather();
		InvokeRepeating("UpdateLoop", 0.1f, 0.02f);
		nearElementDist = float.PositiveInfinity;
		PlayerGlobalData.Instance.UIMANAGER.OnPause += OnPause;
		PlayerGlobalData.Instance.UIMANAGER.OnResume += OnResume;
		_characterActionsSet = PlayerGlobalData.Instance.PLAYER.PlayerInputs;
		// The selector is cleared and the spirit's usable and trigger are disabled so that
		// Interact digs instead of talking to the spirit.
		PlayerGlobalData.Instance.PLAYER.ClearSelector();
		_SpiritFragment.usable.enabled = false;
		_SpiritFragment.TriggerCollider.enabled = false;
		Invoke("ActivateDigging", 2f);
		if (_kigleanDetachPos == null)
		{
			_kigleanDetachPos = new GameObject();
		}
	}

	private void ActivateDigging()
	{
		canDig = true;
		PlayerGlobalData.Instance.UIMANAGER.gameView.ShowInteractButton("dig");
	}

	/// <summary>
	/// Stops the loop and detaches exit handling from both the minigame colliders and the
	/// neighborhood exit colliders, then places the spirit 0.15 units in front of the player before
	/// the base win.
	/// </summary>
	public override void WinMinigame()
	{
		CancelInvoke();
		CollisionEventsListener[] minigamesColliders = MinigamesColliders;
		for (int i = 0; i < minigamesColliders.Length; i++)
		{
			((Component)minigamesColliders[i]).gameObject.SetActive(false);
			minigamesColliders[i].onTriggerEnter -= OnMinigameExitZone;
		}
		minigamesColliders = PlayerGlobalData.Instance._neighborhoodManager.ZoneExitColliders;
		for (int i = 0; i < minigamesColliders.Length; i++)
		{
			((Component)minigamesColliders[i]).gameObject.SetActive(false);
			minigamesColliders[i].onTriggerEnter -= OnMinigameExitZone;
		}
		if (showObjective)
		{
			PlayerGlobalData.Instance.UIMANAGER.gameView.HideMinigameObjective();
			PlayerGlobalData.Instance.UIMANAGER.gameView.isShowingZoneObjective = false;
		}
		DestroySpawnedTrash();
		canDig = false;
		((Behaviour)this).enabled = false;
		SpiritFollowPlayer = false;
		isFollowingPlayer = false;
		global::UnityEngine.Vector3 vector = ((Component)PlayerGlobalData.Instance.PLAYER).transform.position;
		vector += ((Component)PlayerGlobalData.Instance.PLAYER.ForwardHelper).transform.forward.normalized * 0.15f;
		((Component)this).transform.position = vector;
		// The base win runs once the spirit no longer follows, so it does not detach it again: it
		// completes the spirit, closes the camera and ends the player's minigame control.
		base.WinMinigame();
		PlayerGlobalData.Instance.currentMinigame = null;
	}

	/// <summary>
	/// Stops any running dig and the spirit's own coroutines, then has the next dialogue treat the
	/// spirit as detached and look at this transform's position.
	/// </summary>
	public void ForceDetachEnd()
	{
		StopAllCoroutines();
		_SpiritFragment.StopAllCoroutines();
		isFollowingPlayer = false;
		PlayerGlobalData.Instance.PLAYER.nextDialogueWithDetachedSpirit = true;
		PlayerGlobalData.Instance.PLAYER.dialogueLookAtPos = ((Component)this).transform.position;
		((Component)_SpiritFragment).transform.DOScale(global::UnityEngine.Vector3.one, 0.25f).SetEase(Ease.OutBounce);
		_SpiritFragment._kibblinAnimationController.FlyExit();
		PlayerGlobalData.Instance.PLAYER.animControllerTEMP.ForceConversationAnim();
	}

	public void MinigameEndState()
	{
		for (int i = 0; i < ElementsToGather.Length; i++)
		{
			ElementsToGather[i].Hide();
		}
		RemoveHat();
		_SpiritFragment.usable.enabled = true;
		_SpiritFragment.TriggerCollider.enabled = true;
		PlayerGlobalData.Instance.UIMANAGER.OnPause -= OnPause;
		PlayerGlobalData.Instance.UIMANAGER.OnResume -= OnResume;
	}

	/// <summary>
	/// Shows one bag stage per threshold of 5, 10, 15 and 20 collected; for example, 12 shows at05
	/// and at10 and hides the rest.
	/// </summary>
	public void UpdateBagVisual()
	{
		((Component)at05).gameObject.SetActive(_gatheredMaterials >= 5);
		((Component)at10).gameObject.SetActive(_gatheredMaterials >= 10);
		((Component)at15).gameObject.SetActive(_gatheredMaterials >= 15);
		((Component)at20).gameObject.SetActive(_gatheredMaterials >= 20);
	}

	/// <summary>
	/// Returns every dirt mark to the pool and empties the list, so the cap count in DigSeq starts
	/// again from zero.
	/// </summary>
	public void DespawnAllDirt()
	{
		foreach (GameObject spawnedDirt in spawnedDirts)
		{
			SimplePool.Despawn(spawnedDirt);
		}
		spawnedDirts.Clear();
	}
}
