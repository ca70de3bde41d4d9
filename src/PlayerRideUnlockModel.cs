using System;
using System.Collections.Generic;

/// <summary>
/// The rides the player owns and the stat upgrades bought for them. A stat's level is the
/// ride's starting stat plus its upgrade counter.
/// </summary>
[Serializable]
public class PlayerRideUnlockModel
{
    public List<PlayerRideUnlock> playerRideUnlocks = new List<PlayerRideUnlock>();

    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    private PlayerData PlayerData { get { return GameController.PlayerData; } }

    public PlayerRideUnlock GetRideById(string identifier)
    {
        for (int i = 0; i < playerRideUnlocks.Count; i++)
        {
            if (playerRideUnlocks[i].identifier == identifier)
            {
                return playerRideUnlocks[i];
            }
        }
        return null;
    }

    public bool HasUnlocked(string identifier)
    {
        return GetRideById(identifier) != null;
    }

    /// <summary>
    /// Starting stat plus bought upgrades; a ride not owned shows its starting stat, an
    /// unknown one 0.
    /// </summary>
    public int GetCurrentStatLevel(string identifier, int statNumber)
    {
        DataRide data = DataSheet.Rides.GetRideByIdentifier(identifier);
        if (data == null)
        {
            return 0;
        }
        int level = statNumber == 1 ? (int)data.startingStatOne : statNumber == 2 ? (int)data.startingStatTwo : statNumber == 3 ? (int)data.startingStatThree : 0;
        PlayerRideUnlock unlock = GetRideById(identifier);
        if (unlock != null)
        {
            level += unlock.GetUpgradeCounter(statNumber);
        }
        return level;
    }

    /// <summary>
    /// False when the ride is unknown or already owned.
    /// </summary>
    public bool UnlockRide(string identifier, string reason, string location)
    {
        if (string.IsNullOrEmpty(identifier) || HasUnlocked(identifier) || DataSheet.Rides.GetRideByIdentifier(identifier) == null)
        {
            return false;
        }
        playerRideUnlocks.Add(new PlayerRideUnlock { identifier = identifier });
        SpilWalletUtil.QueueWalletInventoryEvent(reason, location, identifier, 1, 1, SpilWalletUtil.TrackingItemType.Permanent);
        return true;
    }

    public void UnlockAllRides(string reason, string location)
    {
        List<DataRide> rides = DataSheet.Rides.AvailableRides;
        for (int i = 0; i < rides.Count; i++)
        {
            UnlockRide(rides[i].identifier, reason, location);
        }
    }

    /// <summary>
    /// Pays the ride's gold or diamond price and unlocks it; false when owned, unknown or
    /// not affordable.
    /// </summary>
    public bool PurchaseRide(string identifier, bool withGold, string reason, string location)
    {
        DataRide data = DataSheet.Rides.GetRideByIdentifier(identifier);
        if (data == null)
        {
            return false;
        }
        return PurchaseRideCustomAmount(identifier, withGold ? (int)data.goldCost : (int)data.diamondCost, withGold, reason, location);
    }

    public bool PurchaseRideCustomAmount(string identifier, int amount, bool withGold, string reason, string location)
    {
        if (HasUnlocked(identifier) || DataSheet.Rides.GetRideByIdentifier(identifier) == null)
        {
            return false;
        }
        bool paid = withGold ? (bool)PlayerData.Currencies.AddGold(-amount, reason, location) : PlayerData.Currencies.AddDiamonds(-amount, reason, location);
        if (!paid)
        {
            return false;
        }
        return UnlockRide(identifier, reason, location);
    }

    public bool PurchaseStatWithGold(string identifier, int statNumber, string reason, string location)
    {
        return PurchaseStat(identifier, statNumber, true, reason, location);
    }

    public bool PurchaseStatWithDiamond(string identifier, int statNumber, string reason, string location)
    {
        return PurchaseStat(identifier, statNumber, false, reason, location);
    }

    /// <summary>
    /// Buys the next level of a stat of an owned ride at the price of that level.
    /// </summary>
    private bool PurchaseStat(string identifier, int statNumber, bool withGold, string reason, string location)
    {
        PlayerRideUnlock unlock = GetRideById(identifier);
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
        PlayerRideUnlock unlock = GetRideById(identifier);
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
    public static PlayerRideUnlockModel Merge(PlayerRideUnlockModel primary, PlayerRideUnlockModel secondary)
    {
        PlayerRideUnlockModel returnData = new PlayerRideUnlockModel();
        List<PlayerRideUnlock>[] sides = { primary.playerRideUnlocks, secondary.playerRideUnlocks };
        foreach (List<PlayerRideUnlock> side in sides)
        {
            for (int i = 0; i < side.Count; i++)
            {
                PlayerRideUnlock existing = returnData.GetRideById(side[i].identifier);
                if (existing == null)
                {
                    existing = new PlayerRideUnlock { identifier = side[i].identifier };
                    returnData.playerRideUnlocks.Add(existing);
                }
                existing.MergeCounters(side[i]);
            }
        }
        return returnData;
    }
}
