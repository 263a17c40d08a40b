/*
 * Dims a footer canvas group while no map pin is selected and makes it fully opaque once one is,
 * following the map controller's selection event.
 */
using UnityEngine;

public class InteractFooterItem : MonoBehaviour
{
	[SerializeField]
	private Map.MapController _mapController;

	[SerializeField]
	private CanvasGroup _canvasGroup;

	[SerializeField]
	private float _inactiveAlpha = 0.375f;

	private void OnEnable()
	{
		_mapController.PinSelectionChanged += OnPinSelectionChanged;
		// Each enable starts in the dimmed state, as though no pin were selected.
		OnPinSelectionChanged(null);
	}

	private void OnDisable()
	{
		_mapController.PinSelectionChanged -= OnPinSelectionChanged;
	}

	private void OnPinSelectionChanged(Map.Pins.PinData pinData)
	{
		_canvasGroup.alpha = ((pinData != null) ? 1f : _inactiveAlpha);
	}
}
