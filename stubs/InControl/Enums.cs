// Stand-in for InControl's enums (keys, mouse controls, pad controls, binding kinds, device styles):
// part of the working input replacement.
namespace InControl
{
    public enum Key
    {
        None, Shift, Alt, Command, Control,
        LeftShift, LeftAlt, LeftCommand, LeftControl, RightShift, RightAlt, RightCommand, RightControl,
        Escape, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Backquote, Minus, Equals, Backspace, Tab, LeftBracket, RightBracket, Backslash, Semicolon, Quote,
        Return, Comma, Period, Slash, Space, Insert, Delete, Home, End, PageUp, PageDown,
        LeftArrow, UpArrow, RightArrow, DownArrow,
        Pad0, Pad1, Pad2, Pad3, Pad4, Pad5, Pad6, Pad7, Pad8, Pad9
    }

    public enum Mouse
    {
        None, LeftButton, RightButton, MiddleButton,
        NegativeX, PositiveX, NegativeY, PositiveY, PositiveScrollWheel, NegativeScrollWheel
    }

    // Named values only; numbers are this stand-in's own except Create = 117, which src forbids from
    // rebinding as (InputControlType)117 next to the other system buttons (Share, Capture, Home...):
    // the PS5 pad's Create button (its Share).
    public enum InputControlType
    {
        None = 0,
        LeftStickUp = 1, LeftStickDown = 2, LeftStickLeft = 3, LeftStickRight = 4, LeftStickButton = 5,
        RightStickUp = 6, RightStickDown = 7, RightStickLeft = 8, RightStickRight = 9, RightStickButton = 10,
        DPadUp = 11, DPadDown = 12, DPadLeft = 13, DPadRight = 14,
        LeftTrigger = 15, RightTrigger = 16, LeftBumper = 17, RightBumper = 18,
        Action1 = 19, Action2 = 20, Action3 = 21, Action4 = 22,
        Back = 100, Start = 101, Select = 102, System = 103, Options = 104, Pause = 105, Menu = 106,
        Share = 107, Home = 108, View = 109, Power = 110, Capture = 111, Plus = 112, Minus = 113,
        Mute = 114, Command = 115, LeftCommand = 116, Create = 117, RightCommand = 118, TouchPadButton = 119,
        LeftSL = 130, LeftSR = 131, RightSL = 132, RightSR = 133,
        LeftStickX = 200, LeftStickY = 201, RightStickX = 202, RightStickY = 203
    }

    public enum BindingSourceType { None, DeviceBindingSource, KeyBindingSource, MouseBindingSource, UnknownDeviceBindingSource }

    public enum BindingSourceRejectionType { None, DuplicateBindingOnAction, DuplicateBindingOnActionSet }

    public enum InputDeviceStyle
    {
        Unknown, Xbox360, XboxOne, XboxSeriesX, PlayStation2, PlayStation3, PlayStation4, PlayStation5,
        NintendoSwitchJoyCon, NintendoSwitchPro
    }
}
