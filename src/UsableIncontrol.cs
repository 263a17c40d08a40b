using InControl;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class UsableIncontrol : MonoBehaviour
{
    public ProximitySelector selector;
    private MousePlayerController _player;
    void Start()
    {
        _player = PlayerGlobalData.Instance.PLAYER;
    }

    public void Update()
    {
        // Fires once when Interact is pressed, and only in the Game
        // state.
        if (PlayerGlobalData.Instance.GAMESTATE == PlayerGlobalData.GameState.Game && _player.PlayerInputs.Interact.WasPressed) selector.UseCurrentSelection();

    }
}
