using System;

/// <summary>
/// The reward for a day of the month in the daily login calendar.
/// </summary>
[Serializable]
public class DataMonthlyLogin
{
    public int day;
    public DataReward rewardData;

    public DataMonthlyLogin()
    {
    }

    public DataMonthlyLogin(RawDataSheet.RawDataMonthlyLogin data)
    {
        day = data.day;
        rewardData = data.ToReward();
    }
}
