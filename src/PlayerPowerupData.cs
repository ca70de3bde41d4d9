using System;

/// <summary>
/// How many of a powerup the player holds, and the change since the last server update.
/// </summary>
[Serializable]
public class PlayerPowerupData
{
    public string powerupType;
    public int powerupAmount;
    public int diffpowerupSinceUpdate;
    // DateTime ticks, UTC
    public long latestUpdateTimeUTC;

    public PlayerPowerupData()
    {
    }

    public PlayerPowerupData(string powerupType, int amount)
    {
        this.powerupType = powerupType;
        powerupAmount = amount;
    }

    public bool HasEnoughPowerupForValue(int value)
    {
        return powerupAmount - value >= 0;
    }
}
