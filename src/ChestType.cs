/// <summary>
/// Chest kinds with explicit values, with zero given to Unknown, so reordering members keeps each
/// number.
/// </summary>
public enum ChestType
{
    Unknown = 0,
    Time = 1,
    Race = 2,
    Bronze = 3,
    Silver = 4,
    Gold = 5
}
