/*
 * Supplies the generic unlock model with its ride list and a data lookup in DataSheet.Rides. Each
 * public method forwards to a base method, which does the checks, the payment and the wallet
 * events.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The rides the player owns and the stat upgrades bought for them.
/// </summary>
[Serializable]
public class PlayerRideUnlockModel : PlayerSelectableUnlockModel<PlayerRideUnlock>
{
    /// <summary>
    /// Exposed as Unlocks, so base methods add to and read this serialized list directly.
    /// </summary>
    public List<PlayerRideUnlock> playerRideUnlocks = new List<PlayerRideUnlock>();

    protected override List<PlayerRideUnlock> Unlocks { get { return playerRideUnlocks; } }

    protected override DataSelectable GetData(string identifier)
    {
        // A null result marks the ride as unknown, and base unlocks and purchases then refuse it.
        return DataSheet.Rides.GetRideByIdentifier(identifier);
    }

    public PlayerRideUnlock GetRideById(string identifier)
    {
        return GetUnlockById(identifier);
    }

    public bool UnlockRide(string identifier, string reason, string location)
    {
        return Unlock(identifier, reason, location);
    }

    public void UnlockAllRides(string reason, string location)
    {
        List<DataRide> rides = DataSheet.Rides.AvailableRides;
        for (int i = 0; i < rides.Count; i++)
        {
            // Unlock skips rides that are already owned or unknown, so repeating this adds
            // nothing.
            Unlock(rides[i].identifier, reason, location);
        }
    }

    public bool PurchaseRide(string identifier, bool withGold, string reason, string location)
    {
        return Purchase(identifier, withGold, reason, location);
    }

    public bool PurchaseRideCustomAmount(string identifier, int amount, bool withGold, string reason, string location)
    {
        return PurchaseCustomAmount(identifier, amount, withGold, reason, location);
    }

    public bool PurchaseStatWithDiamond(string identifier, int statNumber, string reason, string location)
    {
        // Needs an owned ride and a stat number from 1 to 3. The price is the StatUpgrades entry
        // for the current stat level plus one.
        return PurchaseStatWithDiamonds(identifier, statNumber, reason, location);
    }

    public static PlayerRideUnlockModel Merge(PlayerRideUnlockModel primary, PlayerRideUnlockModel secondary)
    {
        return Merge<PlayerRideUnlockModel>(primary, secondary);
    }
}
