/*
 * Shows a panel with the selected pin's title and subtitle, as returned by the pin data, and shows
 * the interaction group only for interactable pins. Hiding deactivates the panel, and subclasses
 * can override GetTitle and GetSubtitle to change the text.
 */
using Map.Pins;
using TMPro;
using UnityEngine;

namespace Map
{
	public class SelectionDetails : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _nameField;

		[SerializeField]
		private TextMeshProUGUI _descriptionField;
		
		[SerializeField]
		private RectTransform _interactableGroup;

		public void Construct()
		{
			Hide();
		}

		public void Show(PinData pinData)
		{
			_nameField.text = GetTitle(pinData);
			_descriptionField.text = GetSubtitle(pinData);
			_interactableGroup.gameObject.SetActive(pinData.Interactable());
			
			gameObject.SetActive(true);
		}

		protected virtual string GetTitle(PinData pinData)
		{
			return pinData.KeyTitle() ;
		}

		protected virtual string GetSubtitle(PinData pinData)
		{
			return pinData.KeySubtitle();
		}
		
		public void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}
