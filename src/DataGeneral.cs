using System;

/// <summary>
/// General row: a named reward (star rewards, ticket costs, pack contents...).
/// </summary>
[Serializable]
public class DataGeneral
{
    public string identifier;
    public DataReward rewardData;

    public DataGeneral()
    {
    }

    public DataGeneral(RawDataSheet.RawDataGeneral data)
    {
        identifier = data.identifier;
        rewardData = data.ToReward();
    }
}
