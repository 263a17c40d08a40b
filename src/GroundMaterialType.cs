/// <summary>
/// Ground the player walks on, which picks the footstep sounds in MouseAnimationEvents.
/// </summary>
public enum GroundMaterialType
{
    normal,
    metal,
    wood,
    water,
    grass,
    cloth,
    gravel
}
