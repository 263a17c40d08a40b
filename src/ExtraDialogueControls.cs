/*
 * Holds a dialogue key trigger, player data and two flags, and its LateUpdate does nothing.
 */
using PixelCrushers.Wrappers;
using UnityEngine;

public class ExtraDialogueControls : MonoBehaviour
{
 
    public UIButtonKeyTrigger uiButtonTrigger;
    public PlayerGlobalData _playerGlobalData;

    public bool cancel, interact;

	public void LateUpdate()
	{
    }
}
