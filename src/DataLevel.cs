using System;

/// <summary>
/// A campaign level: its world, what it costs and needs, the star times (fastest first beaten
/// gives more stars) and the riders recommended for it and used by its ghost.
/// </summary>
[Serializable]
public class DataLevel
{
    public int id;
    public int worldId;
    public string levelName;
    public int levelsToPlay;
    public int ticketsToPlay;
    // Time in seconds needed for star 1, 2 and 3; lower is better.
    public long[] starTimes = new long[0];

    public string recommendedCharacter;
    public string recommendedMaleCharacter;
    public string recommendedFemaleCharacter;
    public string recommendedRide;
    public int recommendedBalance;
    public int recommendedBoost;
    public int recommendedSpecial;
    public int recommendedAcceleration;
    public int recommendedSpeed;
    public int recommendedStrength;

    public string ghostMaleCharacter;
    public string ghostFemaleCharacter;
    public string ghostRide;
}
