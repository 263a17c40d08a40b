/// <summary>
/// What using a map pin does; Teleport sends the player to the pin's zone and spawn point.
/// </summary>
public enum PinInteractionType
{
    None,
    Teleport
}
