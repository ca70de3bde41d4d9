/*
 * Ride entry built from a raw sheet row by copying its fields onto the shared DataSelectable base,
 * or a placeholder that only names a pack slot. Its image paths point at ride art unless a
 * character icon override sends them to character art.
 */
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public sealed class DataRide : DataSelectable
{
    // For locking ride on world boat
    public string fixedCharacter = string.Empty;
    public string characterIconOverride = string.Empty;

    public DataRide(RawDataSheet.RawDataRide data)
    {
        id = data.id;
        identifier = data.identifier;
        name = data.rideName;
        translationKey = data.translationKey;
        startingStatOne = data.startingAcceleration;
        startingStatTwo = data.startingSpeed;
        startingStatThree = data.startingStrength;
        diamondCost = data.diamondCost;
        goldCost = data.goldCost;
        goldUnlockLevel = data.goldUnlockLevel;
        available = data.available;
        iap = data.iap;
        excludeReward = data.excludeReward;
        fixedCharacter = data.fixedCharacter;
        highlightEffect = data.highlightEffect;
        characterIconOverride = data.characterIconOverride;

        // Use -1 if no packId
        if (data.packId == 0)
        {
            // A packId of 0 means no pack and is stored as -1.
            cellPackIndex = -1;
        }
        else // Else use given one
        {
            cellPackIndex = data.packId;
        }
    }

    /// <summary>
    /// Placeholder whose identifier is "pack" plus the index, e.g. 3 gives "pack3"; every other
    /// field keeps its default.
    /// </summary>
    public DataRide(int cellPackIndex)
    {
        identifier = "pack" + cellPackIndex;
        this.cellPackIndex = cellPackIndex;
    }

    #region Overrides

    public override string GetTranslationKey()
    {
        return translationKey;
    }

    public override string GetLargeImagePath()
    {
        // An empty override gives "GUI/Rides/Large/" plus the identifier; otherwise the override
        // is used as the name of a character image.
        if(string.IsNullOrEmpty(characterIconOverride))
        {
            return "GUI/Rides/Large/" + (string)identifier;
        }

        return "GUI/Characters/Large/" + characterIconOverride;
        
    }

    public override string GetSmallImagePath()
    {
        if (string.IsNullOrEmpty(characterIconOverride))
        {
            return "GUI/Rides/Small/" + (string)identifier;
        }

        return "GUI/Characters/Small/" + characterIconOverride;
    }
    #endregion
}
