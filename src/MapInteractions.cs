/*
 * Turns an interaction with a teleport-type map pin into a teleport: it hides the map through the
 * UI manager, then moves the player to the pin's zone and spawn point.
 */
using UnityEngine;

public class MapInteractions : MonoBehaviour
{
	[SerializeField]
	private Map.MapController _mapController;

	[SerializeField]
	private UI_Manager _manager;

	private void OnEnable()
	{
		_mapController.PinInteraction += OnPinInteraction;
	}

	private void OnDisable()
	{
		_mapController.PinInteraction -= OnPinInteraction;
	}

	private void OnPinInteraction(Map.Pins.PinData pinData)
	{
		if (pinData.PinType.InteractionType == PinInteractionType.Teleport)
		{
			_manager.HideMap();
			PlayerGlobalData.Instance.PLAYER.TeleportPlayerTo(pinData.Teleport_Zone, pinData.Teleport_SpawnPoint);
		}
	}
}
