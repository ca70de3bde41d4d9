using System;

/// <summary>
/// Character row from the data sheet; the three generic starting stats map to balance, boost and
/// special in that order.
/// </summary>
[Serializable]
public sealed class DataCharacter : DataSelectable
{
    public Sex sex;
    // For locking the character on a fixed ride
    public string fixedRide = string.Empty;

    public DataCharacter()
    {
    }

    public DataCharacter(RawDataSheet.RawDataCharacter data)
    {
        id = data.id;
        identifier = data.identifier;
        name = data.characterName;
        translationKey = data.translationKey;
        sex = data.sex == "Female" ? Sex.Female : Sex.Male;
        startingStatOne = data.startingBalance;
        startingStatTwo = data.startingBoost;
        startingStatThree = data.startingSpecial;
        diamondCost = data.diamondCost;
        goldCost = data.goldCost;
        goldUnlockLevel = data.goldUnlockLevel;
        available = data.available;
        iap = data.iap;
        excludeReward = data.excludeReward;
        fixedRide = data.fixedRide;
        highlightEffect = data.highlightEffect;

        // Use -1 if no packId
        cellPackIndex = data.packId == 0 ? -1 : data.packId;
    }

    #region Overrides

    public override string GetTranslationKey()
    {
        return translationKey;
    }

    public override string GetLargeImagePath()
    {
        return "GUI/Characters/Large/" + (string)identifier;
    }

    public override string GetSmallImagePath()
    {
        return "GUI/Characters/Small/" + (string)identifier;
    }
    #endregion
}
