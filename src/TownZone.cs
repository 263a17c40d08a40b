/// <summary>
/// The town's districts; Null stands for no district (e.g. a marker entry with no target zone).
/// </summary>
public enum TownZone
{
    Null,
    Hub,
    North,
    East,
    West,
    South
}
