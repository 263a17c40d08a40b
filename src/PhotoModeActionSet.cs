/*
 * Defines the InControl actions for photo mode: camera pan, orbit, zoom and rotation, sticker
 * placement and scaling, border and effect cycling, pose changes, and toggles for the interface
 * and sticker mode. The constructor creates every action, builds the Pan and Orbit two-axis
 * actions, then calls CreateActions itself, so the defaults are in place as soon as the set
 * exists. Several inputs are given to more than one action. Each action reads its bindings on its
 * own, so such an input sets every action it is bound to.
 */
using InControl;

public class PhotoModeActionSet : PlayerActionSet
{
    public PlayerAction PanLeft, PanRight, PanUp, PanDown;
    public PlayerAction OrbitLeft, OrbitRight, OrbitUp, OrbitDown;
    public PlayerAction ZoomIn, ZoomOut;
    public PlayerAction NextBorder, PrevBorder;
    public PlayerAction NextEffect, PrevEffect;
    public PlayerAction RotateLeft, RotateRight;
    public PlayerAction ScaleUp, ScaleDown;
    public PlayerAction SubmitSticker, Cancel, ToggleInterface, StickerMode, ResetCam;
    public PlayerAction ChangePose, NextSticker, PreviousSticker;

    /// <summary>
    /// Pan and Orbit each combine four direction actions into one 2D value.
    /// </summary>
    public PlayerTwoAxisAction Pan, Orbit;

    public PhotoModeActionSet()
    {
        PanLeft = this.CreatePlayerAction("PanLeft");
        PanRight = CreatePlayerAction("PanRight");
        PanUp = CreatePlayerAction("PanUp");
        PanDown = CreatePlayerAction("PanDown");

        OrbitLeft  = CreatePlayerAction("OrbitLeft");
        OrbitRight = CreatePlayerAction("OrbitRight");
        OrbitUp    = CreatePlayerAction("OrbitUp");
        OrbitDown  = CreatePlayerAction("OrbitDown");

        RotateLeft = CreatePlayerAction("RotateLeft");
        RotateRight = CreatePlayerAction("RotateRight");
        ZoomIn = CreatePlayerAction("ZoomIn");
        ZoomOut = CreatePlayerAction("ZoomOut");

        ScaleUp = CreatePlayerAction("ScaleUp");
        ScaleDown = CreatePlayerAction("ScaleDown");

        NextBorder = CreatePlayerAction("NextBorder");
        PrevBorder = CreatePlayerAction("PrevBorder");

        NextEffect = CreatePlayerAction("NextEffect");
        PrevEffect = CreatePlayerAction("PrevEffect");


        ResetCam = CreatePlayerAction("ResetCam");
        ChangePose = CreatePlayerAction("ChangePose");

        SubmitSticker = CreatePlayerAction("Photo Submit");
        Cancel = CreatePlayerAction("Photo Cancel");
        ToggleInterface = CreatePlayerAction("Photo Toggle Interface");
        StickerMode = CreatePlayerAction("Photo Toggle Stickers");

        NextSticker = CreatePlayerAction("Photo next Sticker");
        PreviousSticker = CreatePlayerAction("Photo prev Sticker");


        // Arguments run left, right, down, up. W or the left stick pushed up gives Pan a Y of +1,
        // and A gives an X of -1.
        Pan = CreateTwoAxisPlayerAction(PanLeft, PanRight, PanDown, PanUp);
        Orbit = CreateTwoAxisPlayerAction(OrbitLeft, OrbitRight, OrbitDown, OrbitUp);

        CreateActions();
    }

    public void CreateActions()
    {
        PanLeft.AddDefaultBinding(Key.A);
        PanLeft.AddDefaultBinding(Key.LeftArrow);
        PanLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
        
        
        PanRight.AddDefaultBinding(Key.D);
        PanRight.AddDefaultBinding(Key.RightArrow);
        PanRight.AddDefaultBinding(InputControlType.LeftStickRight);


        PanDown.AddDefaultBinding(Key.S);
        PanDown.AddDefaultBinding(Key.DownArrow);
        PanDown.AddDefaultBinding(InputControlType.LeftStickDown);
        
        PanUp.AddDefaultBinding(Key.W);
        PanUp.AddDefaultBinding(Key.UpArrow);
        PanUp.AddDefaultBinding(InputControlType.LeftStickUp);


        // Orbit uses mouse movement and the right stick, kept separate from Pan, which uses the
        // keys, arrows and left stick.
        OrbitLeft.AddDefaultBinding(Mouse.NegativeX);
        OrbitLeft.AddDefaultBinding(InputControlType.RightStickLeft);
        
        OrbitDown.AddDefaultBinding(Mouse.NegativeY);
        OrbitDown.AddDefaultBinding(InputControlType.RightStickDown);
        
        OrbitRight.AddDefaultBinding(Mouse.PositiveX);
        OrbitRight.AddDefaultBinding(InputControlType.RightStickRight);
        
        OrbitUp.AddDefaultBinding(Mouse.PositiveY);
        OrbitUp.AddDefaultBinding(InputControlType.RightStickUp);


        // F also triggers ChangePose below, and Action1 also triggers ZoomOut, so those presses
        // set two actions at once.
        SubmitSticker.AddDefaultBinding(Key.Space);
        SubmitSticker.AddDefaultBinding(Key.F);
        SubmitSticker.AddDefaultBinding(InputControlType.Action1);

        Cancel.AddDefaultBinding(Key.Escape);
        Cancel.AddDefaultBinding(InputControlType.Action2);
        
        
        NextSticker.AddDefaultBinding(Key.PageUp);
        NextSticker.AddDefaultBinding(InputControlType.DPadRight);
        
        PreviousSticker.AddDefaultBinding(Key.PageDown);
        PreviousSticker.AddDefaultBinding(InputControlType.DPadLeft);

        ToggleInterface.AddDefaultBinding(Key.H);
        ToggleInterface.AddDefaultBinding(InputControlType.DPadUp);

        // The scroll wheel drives zoom and sticker scale together: scrolling up sets ZoomIn and
        // ScaleUp, and scrolling down sets ZoomOut and ScaleDown.
        ZoomIn.AddDefaultBinding(Mouse.PositiveScrollWheel);
        ZoomIn.AddDefaultBinding(InputControlType.Action4);
        
        ScaleUp.AddDefaultBinding(Mouse.PositiveScrollWheel);
        ScaleUp.AddDefaultBinding(InputControlType.RightBumper);
        
        ZoomOut.AddDefaultBinding(Mouse.NegativeScrollWheel);
        ZoomOut.AddDefaultBinding(InputControlType.Action1);
        
        ScaleDown.AddDefaultBinding(Mouse.NegativeScrollWheel);
        ScaleDown.AddDefaultBinding(InputControlType.LeftBumper);

     
		// Rotation uses Q and E on the keyboard and the two triggers on a gamepad.
		RotateLeft.AddDefaultBinding(Key.Q);
		RotateLeft.AddDefaultBinding(InputControlType.LeftTrigger);
		RotateRight.AddDefaultBinding(Key.E);
		RotateRight.AddDefaultBinding(InputControlType.RightTrigger);

        StickerMode.AddDefaultBinding(Key.Tab);
        StickerMode.AddDefaultBinding(InputControlType.Action3);


        // The bumpers are shared with scaling: RightBumper sets NextBorder and ScaleUp, and
        // LeftBumper sets PrevBorder and ScaleDown.
        NextBorder.AddDefaultBinding(Key.Y);
        NextBorder.AddDefaultBinding(InputControlType.RightBumper);

        PrevBorder.AddDefaultBinding(Key.T);
        PrevBorder.AddDefaultBinding(InputControlType.LeftBumper);


        // Effects cycle on the same keys and D-pad buttons as stickers. PageUp and DPadRight also
        // set NextSticker, and PageDown and DPadLeft also set PreviousSticker.
        NextEffect.AddDefaultBinding(Key.PageUp);
        NextEffect.AddDefaultBinding(InputControlType.DPadRight);


        PrevEffect.AddDefaultBinding(Key.PageDown);
        PrevEffect.AddDefaultBinding(InputControlType.DPadLeft);
      

    
        // Clicking the left stick resets the camera, and clicking the right stick changes the
        // pose.
        ResetCam.AddDefaultBinding(Key.R);
        ResetCam.AddDefaultBinding(InputControlType.LeftStickButton);

        ChangePose.AddDefaultBinding(Key.F);
        ChangePose.AddDefaultBinding(InputControlType.RightStickButton);
    }
}
