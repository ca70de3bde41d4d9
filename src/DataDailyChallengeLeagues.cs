using System;

/// <summary>
/// A daily challenge league: the player level that unlocks it, its target distance and ante.
/// </summary>
[Serializable]
public class DataDailyChallengeLeagues
{
    public string identifier;
    public string league;
    public string localizationIdentifier;
    public int unlockedAtLevel;
    public int targetDistance;
    public int anteAmount;
}
