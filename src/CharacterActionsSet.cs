/*
 * Declares the player's in-game input actions as an InControl PlayerActionSet and gives each one
 * default keyboard, mouse or gamepad bindings. The constructor creates every named action and
 * pairs the four move and four look directions into the Move and Look two-axis actions. It then
 * calls InitBindings, so a new instance is ready to read. Default bindings are the ones InControl
 * restores when the set's bindings are reset.
 */
using InControl;
using UnityEngine;

public class CharacterActionsSet : PlayerActionSet
{
    public PlayerAction MoveLeft, MoveRight, MoveUp, MoveDown;
    public PlayerAction LookLeft, LookRight, LookUp, LookDown;
    public PlayerAction Interact, Crouch, Shock;
    public PlayerAction EletricMode;
    public PlayerAction SpeakFollower;
    public PlayerAction OpenMenu, OpenMap;
    public PlayerAction PhotoMode;
    public PlayerAction Squeak;

    public PlayerAction RecenterCamera;
    
    /// <summary>
    /// Move and Look each read their four direction actions as one 2D value and hold no bindings of
    /// their own.
    /// </summary>
    public PlayerTwoAxisAction Move, Look;


    public CharacterActionsSet()
    {
        MoveLeft  = CreatePlayerAction( "Move Left" );
        MoveRight = CreatePlayerAction( "Move Right" );
        MoveUp    = CreatePlayerAction( "Move Up" );
        MoveDown  = CreatePlayerAction( "Move Down" );
        
        // The look directions are registered under the names "Move ... Secondary", not "Look ...".
        // The name string, not the field name, is what identifies each action inside the set.
        LookLeft  = CreatePlayerAction( "Move Left Secondary" );
        LookRight = CreatePlayerAction( "Move Right Secondary" );
        LookUp    = CreatePlayerAction( "Move Up Secondary" );
        LookDown  = CreatePlayerAction( "Move Down Secondary" );

        Interact = CreatePlayerAction("Interact");
        Crouch = CreatePlayerAction("Crouch");
        
        SpeakFollower = CreatePlayerAction("SpeakFollower" );


        // Arguments run negative X, positive X, negative Y, positive Y. Holding D alone gives Move
        // an X of +1, holding A and D together cancels X to 0, and W alone gives a Y of +1.
        Move = CreateTwoAxisPlayerAction( MoveLeft, MoveRight, MoveDown, MoveUp );
        Look = CreateTwoAxisPlayerAction( LookLeft, LookRight, LookDown, LookUp);
        
        Shock = CreatePlayerAction("Shock");
        EletricMode = CreatePlayerAction("ElecMode");

        OpenMenu = CreatePlayerAction("Menu");
        OpenMap = CreatePlayerAction("Map");

        PhotoMode = CreatePlayerAction("Photo");
        
        Squeak = CreatePlayerAction("Squeak");

        RecenterCamera = CreatePlayerAction("Recenter");

        InitBindings();
    }


    public void InitBindings()
    {
        LookLeft.AddDefaultBinding(InputControlType.RightStickLeft);
        LookDown.AddDefaultBinding(InputControlType.RightStickDown);
        LookRight.AddDefaultBinding(InputControlType.RightStickRight);
        LookUp.AddDefaultBinding(InputControlType.RightStickUp);

        
        // Mouse movement is bound to the same look actions as the right stick, so Look responds to
        // whichever device moves.
        LookLeft.AddDefaultBinding(Mouse.NegativeX);
        LookRight.AddDefaultBinding(Mouse.PositiveX);
        LookDown.AddDefaultBinding(Mouse.NegativeY);
        LookUp.AddDefaultBinding(Mouse.PositiveY);

        
        MoveLeft.AddDefaultBinding(Key.A);
        MoveRight.AddDefaultBinding(Key.D);
        MoveDown.AddDefaultBinding(Key.S);
        MoveUp.AddDefaultBinding(Key.W);
        
        MoveLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
        MoveRight.AddDefaultBinding(InputControlType.LeftStickRight);
        MoveDown.AddDefaultBinding(InputControlType.LeftStickDown);
        MoveUp.AddDefaultBinding(InputControlType.LeftStickUp);
        
        // Interact gets Space here and gamepad Action1 further down, so either one triggers it.
        Interact.AddDefaultBinding(Key.Space);
        
        EletricMode.AddDefaultBinding(InputControlType.LeftTrigger);
        EletricMode.AddDefaultBinding(Key.LeftControl);
        
        Squeak.AddDefaultBinding(Mouse.RightButton);
        Squeak.AddDefaultBinding(InputControlType.Action4);

        RecenterCamera.AddDefaultBinding(Key.R);
        RecenterCamera.AddDefaultBinding(InputControlType.RightTrigger);

        Crouch.AddDefaultBinding(Key.Shift);
        Crouch.AddDefaultBinding(InputControlType.Action2);
        
        Interact.AddDefaultBinding(InputControlType.Action1);
        
        SpeakFollower.AddDefaultBinding(Key.T);
        SpeakFollower.AddDefaultBinding(InputControlType.DPadUp);

        Shock.AddDefaultBinding(Mouse.LeftButton);
        Shock.AddDefaultBinding(InputControlType.Action3);

        PhotoMode.AddDefaultBinding(InputControlType.DPadDown);
        PhotoMode.AddDefaultBinding(Key.V);

        OpenMenu.AddDefaultBinding(InputControlType.RightCommand);
        OpenMenu.AddDefaultBinding(Key.Escape);
        OpenMenu.AddDefaultBinding(InputControlType.RightCommand);
        OpenMenu.AddDefaultBinding(InputControlType.Menu);
        OpenMenu.AddDefaultBinding(InputControlType.Options);
        OpenMenu.AddDefaultBinding(InputControlType.Plus);
        OpenMap.AddDefaultBinding(InputControlType.LeftCommand);
        OpenMap.AddDefaultBinding(Key.M);
    }
}
