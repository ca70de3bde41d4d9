/// <summary>
/// Four leagues with explicit values, rising from Bronze at 0 to Diamond at 3.
/// </summary>
public enum DailyChallengeLeague
{
    Bronze = 0,
    Silver = 1,
    Gold = 2,
    Diamond = 3
}
