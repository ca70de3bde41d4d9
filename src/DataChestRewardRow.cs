using System;

/// <summary>
/// One possible chest reward: a type ("gold", "diamond", a character or ride identifier...) with
/// an amount and a chance per chest type.
/// </summary>
[Serializable]
public class DataChestRewardRow
{
    public string type;
    public int amount;
    public int chanceTime;
    public int chanceRace;
    public int chanceBronze;
    public int chanceSilver;
    public int chanceGold;

    public DataChestRewardRow()
    {
    }

    public DataChestRewardRow(string type, int amount)
    {
        this.type = type;
        this.amount = amount;
    }

    public int GetChanceForType(ChestType chestType)
    {
        switch (chestType)
        {
            case ChestType.Time: return chanceTime;
            case ChestType.Race: return chanceRace;
            case ChestType.Bronze: return chanceBronze;
            case ChestType.Silver: return chanceSilver;
            case ChestType.Gold: return chanceGold;
            default: return 0;
        }
    }

    // Two rows giving the same thing are the same reward, so a chest never lists one twice.
    public override bool Equals(object obj)
    {
        DataChestRewardRow other = obj as DataChestRewardRow;
        return other != null && other.type == type && other.amount == amount;
    }

    public override int GetHashCode()
    {
        return (type ?? string.Empty).GetHashCode() ^ amount;
    }
}
