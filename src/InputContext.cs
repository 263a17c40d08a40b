/// <summary>
/// Which action set a rebindable action belongs to: the player's game actions or the menu actions.
/// </summary>
public enum InputContext
{
    game,
    menu
}
