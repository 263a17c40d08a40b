/// <summary>
/// The actions the controls menu can rebind; RebindController maps each to its PlayerAction, and
/// none maps to no action.
/// </summary>
public enum RebindableActions
{
    none,
    interact,
    crouch,
    shock,
    elecmode,
    speakfollower,
    photo,
    recenter,
    map,
    menu,
    squeak,
    submit,
    cancel,
    pageleft,
    pageright,
    left,
    right,
    down,
    up,
    leftMenu,
    upMenu,
    downMenu,
    rightMenu
}
