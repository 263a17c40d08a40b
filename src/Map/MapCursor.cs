/*
 * Dims the cursor to quarter opacity when there is no selection, and makes it full opacity and a
 * quarter larger while a pin is selected.
 */
using UnityEngine;

namespace Map
{
	public class MapCursor : MonoBehaviour
	{
		[SerializeField]
		private CanvasGroup _canvasGroup;
		
		public void Construct()
		{
			SetHasSelection(false);
		}

		public void SetHasSelection(bool hasSelection)
		{
			_canvasGroup.alpha = hasSelection ? 1f : 0.25f;
			transform.localScale = hasSelection ? Vector3.one * 1.25f : Vector3.one;
		}
}
}
