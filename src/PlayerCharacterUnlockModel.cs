using System;
using System.Collections.Generic;

/// <summary>
/// The characters the player owns and the stat upgrades bought for them. A stat's level is the
/// character's starting stat plus its upgrade counter.
/// </summary>
[Serializable]
public class PlayerCharacterUnlockModel
{
    public List<PlayerCharacterUnlock> playerCharacterUnlocks = new List<PlayerCharacterUnlock>();

    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    private PlayerData PlayerData { get { return GameController.PlayerData; } }

    public PlayerCharacterUnlock GetCharacterById(string identifier)
    {
        for (int i = 0; i < playerCharacterUnlocks.Count; i++)
        {
            if (playerCharacterUnlocks[i].identifier == identifier)
            {
                return playerCharacterUnlocks[i];
            }
        }
        return null;
    }

    public bool HasUnlocked(string identifier)
    {
        return GetCharacterById(identifier) != null;
    }

    /// <summary>
    /// Starting stat plus bought upgrades; a character not owned shows its starting stat, an
    /// unknown one 0.
    /// </summary>
    public int GetCurrentStatLevel(string identifier, int statNumber)
    {
        DataCharacter data = DataSheet.Characters.GetCharacterByIdentifier(identifier);
        if (data == null)
        {
            return 0;
        }
        int level = statNumber == 1 ? (int)data.startingStatOne : statNumber == 2 ? (int)data.startingStatTwo : statNumber == 3 ? (int)data.startingStatThree : 0;
        PlayerCharacterUnlock unlock = GetCharacterById(identifier);
        if (unlock != null)
        {
            level += unlock.GetUpgradeCounter(statNumber);
        }
        return level;
    }

    /// <summary>
    /// False when the character is unknown or already owned.
    /// </summary>
    public bool UnlockCharacter(string identifier, string reason, string location)
    {
        if (string.IsNullOrEmpty(identifier) || HasUnlocked(identifier) || DataSheet.Characters.GetCharacterByIdentifier(identifier) == null)
        {
            return false;
        }
        playerCharacterUnlocks.Add(new PlayerCharacterUnlock { identifier = identifier });
        SpilWalletUtil.QueueWalletInventoryEvent(reason, location, identifier, 1, 1, SpilWalletUtil.TrackingItemType.Permanent);
        return true;
    }

    public void UnlockAllCharacters(string reason, string location)
    {
        List<DataCharacter> characters = DataSheet.Characters.AvailableCharacters;
        for (int i = 0; i < characters.Count; i++)
        {
            UnlockCharacter(characters[i].identifier, reason, location);
        }
    }

    /// <summary>
    /// Pays the character's gold or diamond price and unlocks it; false when owned, unknown or
    /// not affordable.
    /// </summary>
    public bool PurchaseCharacter(string identifier, bool withGold, string reason, string location)
    {
        DataCharacter data = DataSheet.Characters.GetCharacterByIdentifier(identifier);
        if (data == null)
        {
            return false;
        }
        return PurchaseCharacterCustomAmount(identifier, withGold ? (int)data.goldCost : (int)data.diamondCost, withGold, reason, location);
    }

    public bool PurchaseCharacterCustomAmount(string identifier, int amount, bool withGold, string reason, string location)
    {
        if (HasUnlocked(identifier) || DataSheet.Characters.GetCharacterByIdentifier(identifier) == null)
        {
            return false;
        }
        bool paid = withGold ? (bool)PlayerData.Currencies.AddGold(-amount, reason, location) : PlayerData.Currencies.AddDiamonds(-amount, reason, location);
        if (!paid)
        {
            return false;
        }
        return UnlockCharacter(identifier, reason, location);
    }

    public bool PurchaseStatWithGold(string identifier, int statNumber, string reason, string location)
    {
        return PurchaseStat(identifier, statNumber, true, reason, location);
    }

    public bool PurchaseStatWithDiamonds(string identifier, int statNumber, string reason, string location)
    {
        return PurchaseStat(identifier, statNumber, false, reason, location);
    }

    /// <summary>
    /// Buys the next level of a stat of an owned character at the price of that level.
    /// </summary>
    private bool PurchaseStat(string identifier, int statNumber, bool withGold, string reason, string location)
    {
        PlayerCharacterUnlock unlock = GetCharacterById(identifier);
        if (unlock == null || statNumber < 1 || statNumber > 3)
        {
            return false;
        }
        int nextLevel = GetCurrentStatLevel(identifier, statNumber) + 1;
        DataStatUpgrade upgrade = DataSheet.StatUpgrades.GetStatUpgradeForLevel(nextLevel);
        if (upgrade == null)
        {
            return false;
        }
        bool paid = withGold ? (bool)PlayerData.Currencies.AddGold(-(int)upgrade.goldCost, reason, location) : PlayerData.Currencies.AddDiamonds(-(int)upgrade.diamondCost, reason, location);
        if (!paid)
        {
            return false;
        }
        unlock.SetUpgradeCounter(statNumber, unlock.GetUpgradeCounter(statNumber) + 1);
        SpilWalletUtil.QueueWalletInventoryEvent(reason, location, identifier + "_stat" + statNumber, unlock.GetUpgradeCounter(statNumber), 1, SpilWalletUtil.TrackingItemType.Permanent);
        return true;
    }

    /// <summary>
    /// Raises a stat's upgrade counter to counter without paying; false when not owned or already
    /// that high.
    /// </summary>
    public bool UnlockStatTo(string identifier, int statNumber, int counter, string reason, string location)
    {
        PlayerCharacterUnlock unlock = GetCharacterById(identifier);
        if (unlock == null || statNumber < 1 || statNumber > 3 || unlock.GetUpgradeCounter(statNumber) >= counter)
        {
            return false;
        }
        int delta = counter - unlock.GetUpgradeCounter(statNumber);
        unlock.SetUpgradeCounter(statNumber, counter);
        SpilWalletUtil.QueueWalletInventoryEvent(reason, location, identifier + "_stat" + statNumber, counter, delta, SpilWalletUtil.TrackingItemType.Permanent);
        return true;
    }

    /// <summary>
    /// Owns what either side owns, with the larger upgrade counters.
    /// </summary>
    public static PlayerCharacterUnlockModel Merge(PlayerCharacterUnlockModel primary, PlayerCharacterUnlockModel secondary)
    {
        PlayerCharacterUnlockModel returnData = new PlayerCharacterUnlockModel();
        List<PlayerCharacterUnlock>[] sides = { primary.playerCharacterUnlocks, secondary.playerCharacterUnlocks };
        foreach (List<PlayerCharacterUnlock> side in sides)
        {
            for (int i = 0; i < side.Count; i++)
            {
                PlayerCharacterUnlock existing = returnData.GetCharacterById(side[i].identifier);
                if (existing == null)
                {
                    existing = new PlayerCharacterUnlock { identifier = side[i].identifier };
                    returnData.playerCharacterUnlocks.Add(existing);
                }
                existing.MergeCounters(side[i]);
            }
        }
        return returnData;
    }
}
