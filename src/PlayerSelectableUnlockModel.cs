using System;
using System.Collections.Generic;

/// <summary>
/// The characters or rides the player owns and the stat upgrades bought for them. A stat's level is
/// the item's starting stat plus its upgrade counter.
/// </summary>
[Serializable]
public abstract class PlayerSelectableUnlockModel<TUnlock> where TUnlock : PlayerSelectableUnlock, new()
{
    protected abstract List<TUnlock> Unlocks { get; }

    protected abstract DataSelectable GetData(string identifier);

    protected ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    private PlayerData PlayerData { get { return GameController.PlayerData; } }

    protected TUnlock GetUnlockById(string identifier)
    {
        for (int i = 0; i < Unlocks.Count; i++)
        {
            if (Unlocks[i].identifier == identifier)
            {
                return Unlocks[i];
            }
        }
        return null;
    }

    public bool HasUnlocked(string identifier)
    {
        return GetUnlockById(identifier) != null;
    }

    /// <summary>
    /// Starting stat plus bought upgrades; an item not owned shows its starting stat, an unknown
    /// one 0.
    /// </summary>
    public int GetCurrentStatLevel(string identifier, int statNumber)
    {
        DataSelectable data = GetData(identifier);
        if (data == null)
        {
            return 0;
        }
        int level = statNumber == 1 ? (int)data.startingStatOne : statNumber == 2 ? (int)data.startingStatTwo : statNumber == 3 ? (int)data.startingStatThree : 0;
        TUnlock unlock = GetUnlockById(identifier);
        if (unlock != null)
        {
            level += unlock.GetUpgradeCounter(statNumber);
        }
        return level;
    }

    /// <summary>
    /// False when the item is unknown or already owned.
    /// </summary>
    protected bool Unlock(string identifier, string reason, string location)
    {
        if (string.IsNullOrEmpty(identifier) || HasUnlocked(identifier) || GetData(identifier) == null)
        {
            return false;
        }
        Unlocks.Add(new TUnlock { identifier = identifier });
        SpilWalletUtil.QueueWalletInventoryEvent(reason, location, identifier, 1, 1, SpilWalletUtil.TrackingItemType.Permanent);
        return true;
    }

    /// <summary>
    /// Pays the item's gold or diamond price and unlocks it; false when owned, unknown or not
    /// affordable.
    /// </summary>
    protected bool Purchase(string identifier, bool withGold, string reason, string location)
    {
        DataSelectable data = GetData(identifier);
        if (data == null)
        {
            return false;
        }
        return PurchaseCustomAmount(identifier, withGold ? (int)data.goldCost : (int)data.diamondCost, withGold, reason, location);
    }

    protected bool PurchaseCustomAmount(string identifier, int amount, bool withGold, string reason, string location)
    {
        if (HasUnlocked(identifier) || GetData(identifier) == null)
        {
            return false;
        }
        bool paid = withGold ? (bool)PlayerData.Currencies.AddGold(-amount, reason, location) : PlayerData.Currencies.AddDiamonds(-amount, reason, location);
        if (!paid)
        {
            return false;
        }
        return Unlock(identifier, reason, location);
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
    /// Buys the next level of a stat of an owned item at the price of that level.
    /// </summary>
    private bool PurchaseStat(string identifier, int statNumber, bool withGold, string reason, string location)
    {
        TUnlock unlock = GetUnlockById(identifier);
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
        TUnlock unlock = GetUnlockById(identifier);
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
    protected static T Merge<T>(T primary, T secondary) where T : PlayerSelectableUnlockModel<TUnlock>, new()
    {
        T returnData = new T();
        List<TUnlock>[] sides = { primary.Unlocks, secondary.Unlocks };
        foreach (List<TUnlock> side in sides)
        {
            for (int i = 0; i < side.Count; i++)
            {
                TUnlock existing = returnData.GetUnlockById(side[i].identifier);
                if (existing == null)
                {
                    existing = new TUnlock { identifier = side[i].identifier };
                    returnData.Unlocks.Add(existing);
                }
                existing.MergeCounters(side[i]);
            }
        }
        return returnData;
    }
}
