/*
 * Detects when the player crosses a wire mesh. OnPlayerGetNear records which side the player
 * starts on and polls UpdateDirection every 0.1 seconds. Once the player is clearly on the other
 * side, OnPassthrough notifies the player a single time. OnPlayerGetFar, or disabling the object,
 * stops the polling and clears that flag.
 */
using UnityEngine;

public class WireMeshEffect : MonoBehaviour
{
	public bool HideHelpPrompt;

	private Vector3 startingSideDir;

	private MousePlayerController _player;

	private bool hasPassed;

	public void OnPlayerGetNear(MousePlayerController player)
	{
		_player = player;
		startingSideDir = ((Vector3.Dot(base.transform.forward, (player.transform.position - base.transform.position).normalized) > 0f) ? base.transform.forward : (-base.transform.forward));
		hasPassed = false;
		InvokeRepeating("UpdateDirection", 0f, 0.1f);
	}

	public void UpdateDirection()
	{
		Vector3 normalized = (_player.transform.position - base.transform.position).normalized;
		float num = Vector3.Dot(startingSideDir, (_player.transform.position - base.transform.position).normalized);
		if (hasPassed)
		{
			return;
		}
		// The small negative margin of -0.025 keeps this from firing while the player is level
		// with the mesh plane.
		if (num < -0.025f)
		{
			OnPassthrough();
			return;
		}
		Debug.DrawLine(base.transform.position, base.transform.position + startingSideDir, Color.white, 0.1f);
		Debug.DrawLine(base.transform.position, base.transform.position + normalized, Color.yellow, 0.1f);
	}

	public void OnPassthrough()
	{
		hasPassed = true;
		_player.OnPassedThroughWireMesh();
	}

	public void OnDisable()
	{
		OnPlayerGetFar();
	}

	public void OnPlayerGetFar()
	{
		CancelInvoke();
		hasPassed = false;
	}
}
