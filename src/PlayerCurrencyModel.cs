/*
 * Holds the player's gold, diamonds and tickets and changes them through AddGold, AddDiamonds and
 * AddTickets. Each rejects a change that would take its balance below zero, clamps the result,
 * adds the real change to a per-currency diff, queues a wallet event and sends an add or spend
 * analytics event. With saveAutomatically they call OnCurrencyChanged, which stamps the update
 * time, saves the player data and raises the static onUserCurrencyDataUpdated event; without it
 * only the timestamp moves. Merge rebuilds the balances from a second model's amounts plus this
 * side's accumulated diffs.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using UR.Data.Player;

[Serializable]
public class PlayerCurrencyModel
{
    public PlayerCurrencyData currencyData = new PlayerCurrencyData();

    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    private PlayerData PlayerData { get { return GameController.PlayerData; } }

    //----_----_---_---_-----_----_----_
    // Events
    //----_----_---_---_-----_----_----_

    public delegate void OnUserCurrencyUpdateHandler(int playerGold, int playerDiamonds, int playerTickets);

    /// <summary>
    /// The event is static, so every subscriber hears changes from any instance, including the
    /// temporary one built by Merge.
    /// </summary>
    public static event OnUserCurrencyUpdateHandler onUserCurrencyDataUpdated;

    //----_----_---_---_-----_----_----_
    // GOLD
    //----_----_---_---_-----_----_----_

    public ObscuredBool HasEnoughGoldForValue(int goldCost)
    {
        // Passing a negated delta turns this into a check that the balance plus delta stays at or
        // above zero, e.g. 50 gold with a cost of 60 gives -10 and false.
        return (currencyData.goldAmount - goldCost) >= 0;
    }

    public ObscuredBool HasEnoughDiamondsForValue(int diamondCost)
    {
        return (currencyData.diamondAmount - diamondCost) >= 0;
    }

    public ObscuredBool HasEnoughTicketsForValue(int ticketcost)
    {
        // VIP subscribers pass the ticket check whatever their balance.
        if (PlayerData.HasVIPSubscription)
        {
            return true;
        }

        return (currencyData.ticketAmount - ticketcost) >= 0;
    }

    public ObscuredBool AddGold(int delta, string reason, string location, bool trackDifference = true, bool saveAutomatically = true)
    {
        int previousGoldAmount = currencyData.goldAmount;

        //Make sure we prohibit negativity because that results in an overflow
        if (HasEnoughGoldForValue(-delta) == false)
        {
            return false;
        }

        int newGoldAmount = Mathf.Clamp((previousGoldAmount + delta), 0, int.MaxValue);

        if (trackDifference)
        {
            // The diff is the change actually applied rather than delta, so it stays correct when
            // clamping cuts a step short; Merge later replays these diffs onto the other side's
            // balance.
            int diff = newGoldAmount - previousGoldAmount;
            currencyData.diffGoldSinceUpdate += diff;
        }

        currencyData.goldAmount = newGoldAmount;

        // The wallet event receives the new balance together with the requested delta.
        SpilWalletUtil.QueueWalletCurrencyEvent(reason, location, SpilWalletUtil.CurrencyType.Gold, newGoldAmount, delta);

        if (saveAutomatically)
        {
            // Gold saves online and raises the UI event at once, without waiting for the save to
            // finish.
            OnCurrencyChanged(true, false);
        }
        else
        {
            // Without an automatic save only the timestamp changes; nothing is saved and no UI
            // event fires, so the caller has to persist and refresh, e.g. through
            // RaiseUpdateCurrencyEventManually.
            currencyData.latestUpdateTimeUTC = DateTime.UtcNow.Ticks;
        }

        //Track the event when gold is added
        if (delta > 0)
        {
            UREvents.AddGoldEvent(delta, reason, location);
        }

        //Or track when some is spend
        else if (delta < 0)
        {
            // The spend event receives delta unchanged, so its amount is negative.
            UREvents.SpendGoldEvent(delta, reason, location);
        }

        return true;
    }

    public bool AddDiamonds(int delta, string reason, string location, bool trackDifference = true, bool saveAutomatically = true)
    {
        int previousDiamonds = currencyData.diamondAmount;

        //Make sure we prohibit negativity because that results in an overflow
        if (HasEnoughDiamondsForValue(-delta) == false)
        {
            return false;
        }

        int newDiamonds = Mathf.Clamp((previousDiamonds + delta), 0, int.MaxValue);

        if (trackDifference)
        {
            int diff = newDiamonds - previousDiamonds;
            currencyData.diffDiamondsSinceUpdate += diff;
        }

        currencyData.diamondAmount = newDiamonds;

        SpilWalletUtil.QueueWalletCurrencyEvent(reason, location, SpilWalletUtil.CurrencyType.Diamond, newDiamonds, delta);

        if (saveAutomatically)
        {
            // Diamonds save online and raise the UI event only from the save callback, so
            // listeners see the new balance after the save completes.
            OnCurrencyChanged(true, true);
        }
        else
        {
            currencyData.latestUpdateTimeUTC = DateTime.UtcNow.Ticks;
        }

        //Track the event when diamonds are added
        if(delta > 0)
        {
            UREvents.AddDiamondEvent(delta, reason, location);
        }

        //Or track when some is spend
        else if(delta < 0)
        {
            UREvents.SpendDiamondEvent(delta, reason, location);
        }

        return true;
    }

    public bool AddTickets(int delta, string reason, string location, bool trackDifference = true, bool saveAutomatically = true)
    {
        int previousTicketAmount = currencyData.ticketAmount;

        // For a VIP subscriber this check always passes, so a spend larger than the balance is
        // clamped to zero below, e.g. 2 tickets minus 5 leaves 0 and records a diff of -2.
        if (HasEnoughTicketsForValue(-delta) == false)
        {
            return false;
        }

        int maxTickets = GameController.PlayerData.Experience.PlayerMaxTickets;
        // Tickets are capped by the level-based maximum, e.g. 8 tickets plus 5 with a maximum of
        // 10 gives 10 and a tracked diff of 2.
        int newTicketAmount = Mathf.Clamp((previousTicketAmount + delta), 0, maxTickets);

        if (trackDifference)
        {
            int diff = newTicketAmount - previousTicketAmount;
            currencyData.diffTicketsSinceUpdate += diff;
        }

        currencyData.ticketAmount = newTicketAmount;

        SpilWalletUtil.QueueWalletCurrencyEvent(reason, location, SpilWalletUtil.CurrencyType.Ticket, newTicketAmount, delta);

        if (saveAutomatically)
        {
            // Tickets are saved locally only, and the UI event fires at once.
            OnCurrencyChanged(false, false);
        }
        else
        {
            currencyData.latestUpdateTimeUTC = DateTime.UtcNow.Ticks;
        }

        //Track the event when tickets are added
        if (delta > 0)
        {
            UREvents.AddTicketsEvent(delta, reason, location);
        }

        //Or track when some is spend
        else if (delta < 0)
        {
            UREvents.SpendTicketsEvent(delta, reason, location);
        }

        return true;
    }

    //----_----_---_---_-----_----_----_
    // Resource manipulation
    //----_----_---_---_-----_----_----_

    private void OnCurrencyChanged(bool saveOnline, bool waitForSave)
    {
        //Update the latest update stamps, overwrite the timestamp
        currencyData.latestUpdateTimeUTC = DateTime.UtcNow.Ticks;

        // waitForSave decides whether listeners fire right after the save call or from its
        // completion callback, with the amounts current at that moment.
        if (waitForSave == false)
        {
            //Make sure you save all relevant information locally, which is the difference from the previous call,
            //And get notified when it's saved, if something earlier lead to a save reload
            Singleton<GameController>.Instance.SavePlayerData(saveOnline);

            //Update UI instantly
            if(onUserCurrencyDataUpdated != null)
            {
                onUserCurrencyDataUpdated(
                    currencyData.goldAmount,
                    currencyData.diamondAmount,
                    currencyData.ticketAmount
                );
            }
        }
        else
        {
            //Make sure you save all relevant information locally, which is the difference from the previous call,
            //And get notified when it's saved, if something earlier lead to a save reload
            Singleton<GameController>.Instance.SavePlayerData(saveOnline, (success) =>
            {
                //Update UI after save is completed (on callback when saving online too)
                if(onUserCurrencyDataUpdated != null)
                {
                    onUserCurrencyDataUpdated(
                        currencyData.goldAmount,
                        currencyData.diamondAmount,
                        currencyData.ticketAmount
                    );
                }
            });
        }
    }

    public void RaiseUpdateCurrencyEventManually()
    {
        //Update UI instantly
        if (onUserCurrencyDataUpdated != null)
        {
            onUserCurrencyDataUpdated(
                currencyData.goldAmount,
                currencyData.diamondAmount,
                currencyData.ticketAmount
            );
        }
    }

    public static PlayerCurrencyModel Merge(PlayerCurrencyModel primary, PlayerCurrencyModel secondary)
    {
        PlayerCurrencyModel returnData = new PlayerCurrencyModel();

        string debug = "Merging currency. \n";
        debug += "Tickets = " + secondary.currencyData.ticketAmount + " + " + primary.currencyData.diffTicketsSinceUpdate + "\n";
        debug += "Gold = " + secondary.currencyData.goldAmount + " + " + primary.currencyData.diffGoldSinceUpdate + "\n";
        debug += "Diamonds = " + secondary.currencyData.diamondAmount + " + " + primary.currencyData.diffDiamondsSinceUpdate + "\n";
        Debug.Log(debug);

        // Each balance is the second model's amount plus the diff this side accumulated, floored
        // at zero, e.g. server gold 100 with a local diff of -30 gives 70, while a diff of -130
        // would give 0.
        int goldMerge = Mathf.Max(0, secondary.currencyData.goldAmount + primary.currencyData.diffGoldSinceUpdate); 
        int diamondMerge = Mathf.Max(0, secondary.currencyData.diamondAmount + primary.currencyData.diffDiamondsSinceUpdate);
        int ticketMerge = Mathf.Max(0, secondary.currencyData.ticketAmount + primary.currencyData.diffTicketsSinceUpdate);

        returnData.currencyData.goldAmount = goldMerge;
        returnData.currencyData.diamondAmount = diamondMerge;
        returnData.currencyData.ticketAmount = ticketMerge;

        // The wallet events report the change relative to the primary's own balance, e.g. local
        // gold 120 merged to 70 reports -50.
        int actualGoldDif = goldMerge - primary.currencyData.goldAmount;
        int actualDiamondDif = diamondMerge - primary.currencyData.diamondAmount;
        int actualTicketDif = ticketMerge - primary.currencyData.ticketAmount;

        SpilWalletUtil.QueueWalletCurrencyEvent("Client-Server Merge", "Merge", SpilWalletUtil.CurrencyType.Gold, goldMerge, actualGoldDif);
        SpilWalletUtil.QueueWalletCurrencyEvent("Client-Server Merge", "Merge", SpilWalletUtil.CurrencyType.Diamond, diamondMerge, actualDiamondDif);
        SpilWalletUtil.QueueWalletCurrencyEvent("Client-Server Merge", "Merge", SpilWalletUtil.CurrencyType.Ticket, ticketMerge, actualTicketDif);

        //Update UI instantly on currency merge when client time is used, because data only stored locally = currently used data.
        if (onUserCurrencyDataUpdated != null)
        {
            // Listeners receive the merged amounts before the returned model reaches the caller.
            onUserCurrencyDataUpdated(
                returnData.currencyData.goldAmount,
                returnData.currencyData.diamondAmount,
                returnData.currencyData.ticketAmount
            );
        }

        return returnData;
    }
}
