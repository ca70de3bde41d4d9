using System;

/// <summary>
/// The reward for a rank range in a league; -1 leaves a bound open. The other prizes differ per
/// gender.
/// </summary>
[Serializable]
public class DataDailyChallengeReward
{
    public string league;
    public int minimumRank;
    public int maximumRank;
    public DataReward RewardObject;
    public string maleRewards;
    public string femaleRewards;

    public DataDailyChallengeReward()
    {
    }

    public DataDailyChallengeReward(RawDataSheet.RawDataDailyChallengeReward data)
    {
        league = data.league;
        minimumRank = data.minimumRank;
        maximumRank = data.maximumRank;
        RewardObject = data.ToReward();
        maleRewards = data.maleRewards;
        femaleRewards = data.femaleRewards;
    }
}
