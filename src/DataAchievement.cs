using System;

/// <summary>
/// A mission: its id (an UphillRushAchievement value), the platform's achievement id and reward.
/// </summary>
[Serializable]
public class DataAchievement
{
    public int id;
    public string socialIdentifier;
    public DataReward rewardData;

    public DataAchievement()
    {
    }

    public DataAchievement(RawDataSheet.RawDataAchievement data)
    {
        id = data.id;
        socialIdentifier = data.socialIdentifier;
        rewardData = data.ToReward();
    }
}
