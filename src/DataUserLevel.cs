/*
 * Player level entry holding its XP requirement, ticket cap and level reward.
 */
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class DataUserLevel
{
    public ObscuredInt level;
    public ObscuredInt requiredXp;
    public ObscuredInt maxTickets;
    public DataReward rewardData;

    /// <summary>
    /// Leaves every field at its default, so rewardData stays null.
    /// </summary>
    public DataUserLevel()
    {

    }

    public DataUserLevel(RawDataSheet.RawUserLevelsData raw)
    {
        level = raw.level;
        requiredXp = raw.requiredXp;
        maxTickets = raw.maxTickets;
        // The raw reward columns go through the six-argument DataReward constructor, so
        // otherPrizes keeps the sheet's text unchanged.
        rewardData = new DataReward(raw.diamondAmount, raw.goldAmount, raw.ticketAmount, raw.xpAmount, raw.scoreAmount, raw.otherPrizes);
    }
}
