/*
 * Defines the InControl actions for menu navigation: four directions, a vertical secondary scroll,
 * submit, cancel, close and page left/right. The constructor creates the actions and their
 * combined axes but adds no bindings, which exist only once CreateActions is called. The same
 * direction actions feed both the two-axis Move and the one-axis MoveX and MoveY, so one press
 * shows up in all of them.
 */
using InControl;
using UnityEngine;

public class MenuActionsSet : PlayerActionSet
{
    public PlayerAction MoveLeft, MoveRight, MoveUp, MoveDown;
    public PlayerAction MoveSecondaryUp, MoveSecondaryDown;
    public PlayerAction Submit, Cancel, Close;

    public PlayerAction PageLeft;
    public PlayerAction PageRight;
    
    public PlayerTwoAxisAction Move;

    /// <summary>
    /// One-axis views of the same buttons, negative first. MoveX is right minus left, MoveY is up
    /// minus down, and MoveSecondaryY is secondary up minus secondary down.
    /// </summary>
    public PlayerOneAxisAction MoveX, MoveY, MoveSecondaryY;

    public MenuActionsSet()
    {
        MoveLeft  = CreatePlayerAction( "Left" );
        MoveRight = CreatePlayerAction( "Right" );
        MoveUp    = CreatePlayerAction( "Up" );
        MoveDown  = CreatePlayerAction( "Down" );

        MoveSecondaryUp = CreatePlayerAction("Move Up Secondary");
        MoveSecondaryDown = CreatePlayerAction("Move Down Secondary");

        Submit = CreatePlayerAction("Submit");
        Cancel = CreatePlayerAction("Cancel");
        Close = CreatePlayerAction("Close");
        
        Move = CreateTwoAxisPlayerAction( MoveLeft, MoveRight, MoveDown, MoveUp );
        // Only Move is switched to raw output, while MoveX, MoveY and MoveSecondaryY keep the
        // default setting.
        Move.Raw = true;

        PageLeft = CreatePlayerAction("PageLeft");
        PageRight = CreatePlayerAction("PageRight");
        
        MoveX = CreateOneAxisPlayerAction(MoveLeft, MoveRight);
        MoveY = CreateOneAxisPlayerAction(MoveDown, MoveUp);

        MoveSecondaryY = CreateOneAxisPlayerAction(MoveSecondaryDown, MoveSecondaryUp);
    }
    public void CreateActions()
    {
        MoveLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
        MoveLeft.AddDefaultBinding(InputControlType.DPadLeft);
        MoveLeft.AddDefaultBinding(Key.A);
        
        MoveRight.AddDefaultBinding(InputControlType.LeftStickRight);
        MoveRight.AddDefaultBinding(InputControlType.DPadRight);
        MoveRight.AddDefaultBinding(Key.D);
        
        MoveDown.AddDefaultBinding(InputControlType.LeftStickDown);
        MoveDown.AddDefaultBinding(InputControlType.DPadDown);
        MoveDown.AddDefaultBinding(Key.S);
        
        MoveUp.AddDefaultBinding(InputControlType.LeftStickUp);
        MoveUp.AddDefaultBinding(InputControlType.DPadUp);
        MoveUp.AddDefaultBinding(Key.W);
        
        
        // Scrolling the wheel up or pushing the right stick up drives MoveSecondaryY positive, and
        // the opposite directions drive it negative.
        MoveSecondaryUp.AddDefaultBinding(Mouse.PositiveScrollWheel);
        MoveSecondaryUp.AddDefaultBinding(InputControlType.RightStickUp);
        
        MoveSecondaryDown.AddDefaultBinding(Mouse.NegativeScrollWheel);
        MoveSecondaryDown.AddDefaultBinding(InputControlType.RightStickDown);
        
        Submit.AddDefaultBinding(Key.Space);
        Cancel.AddDefaultBinding(Key.X);

        Submit.AddDefaultBinding(InputControlType.Action1);
        Cancel.AddDefaultBinding(InputControlType.Action2);
        
        // Close is kept apart from Cancel. It answers to Escape and the RightCommand, Menu,
        // Options and Plus controls, while Cancel uses X and Action2.
        Close.AddDefaultBinding(Key.Escape);
        Close.AddDefaultBinding(InputControlType.RightCommand);
        Close.AddDefaultBinding(InputControlType.Menu);
        Close.AddDefaultBinding(InputControlType.Options);
        Close.AddDefaultBinding(InputControlType.Plus);
        
        
        PageLeft.AddDefaultBinding(Key.Q);
        PageLeft.AddDefaultBinding(InputControlType.LeftBumper);
        
        PageRight.AddDefaultBinding(Key.E);
        PageRight.AddDefaultBinding(InputControlType.RightBumper);
    }
}
