/*
 * Gathers wallet changes per reason string and later reports each batch through
 * SpilEvents.TrackWalletInventoryEvent. Callers queue item or currency entries under a reason and
 * location, which creates a TrackingData batch the first time a reason is seen and appends to it
 * afterwards; SendWalletEvent then sends and removes that batch, while ResetWalletQueue discards
 * it unsent. The queue is one static dictionary shared by all callers, so two flows using the same
 * reason before it is sent end up in one batch. The class also holds the reason and location
 * strings, maps reward sources to reason text and throttles debug logging of pending batches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using SpilGames.Unity;
using SpilGames.Unity.Helpers.GameData;
using SpilGames.Unity.Helpers.PlayerData;
using UnityEngine;

/// <summary>
/// Used to send wallet currency and item events to the Spil server.
/// </summary>
public class SpilWalletUtil
{
	/// <summary>
	/// Each currency is sent with its enum name and its numeric value as tracking type: Gold 0,
	/// Diamond 1, Ticket 2.
	/// </summary>
	public enum CurrencyType
	{
		Gold = 0,
		Diamond,
		Ticket
	}

	/// <summary>
	/// Values start at 1 and are sent as the item's tracking type number.
	/// </summary>
	public enum TrackingItemType
	{
		Consumable = 1,
		Booster = 2,
		Permanent = 3
	}

	#region DEPRECATED Not sending wallet events for these anymore, server gets data from request anyways

	/// <summary>
	/// These copy the SDK's update-reason strings; GetRewardReasonString still returns several of
	/// them.
	/// </summary>
	[Obsolete] public static string Reason_RewardAds = PlayerDataUpdateReasons.RewardAds;
	[Obsolete] public static string Reason_ItemBought = PlayerDataUpdateReasons.ItemBought;
	[Obsolete] public static string Reason_ItemSold = PlayerDataUpdateReasons.ItemSold;
	[Obsolete] public static string Reason_EventReward = PlayerDataUpdateReasons.EventReward;
	[Obsolete] public static string Reason_LoginReward = PlayerDataUpdateReasons.LoginReward;
	[Obsolete] public static string Reason_IAP = PlayerDataUpdateReasons.IAP;
	[Obsolete] public static string Reason_ItemUpgrade = PlayerDataUpdateReasons.ItemUpgrade;
	[Obsolete] public static string Reason_BonusFeatures = PlayerDataUpdateReasons.BonusFeatures;
	[Obsolete] public static string Reason_Trade = PlayerDataUpdateReasons.Trade;
	[Obsolete] public static string Reason_ClientServerMismatch = PlayerDataUpdateReasons.ClientServerMismatch;
	[Obsolete] public static string Reason_ItemPickedUp = PlayerDataUpdateReasons.ItemPickedUp;
	[Obsolete] public static string Reason_ServerUpdate = PlayerDataUpdateReasons.ServerUpdate;

	#endregion

	#region Unchanged Events

	/// <summary>
	/// Reason_Merge is special: SendWalletEvent drops batches under it without sending them.
	/// </summary>
	public const string Reason_FreePowerup = "Free Powerup";
	public const string Reason_Merge = "Client-Server Merge";
	public const string Reason_Cheat = "Cheat";

	#endregion

	#region Reasons
	/// <summary>
	/// Reason strings serve both as dictionary keys for batches and as the reason sent with them,
	/// so two flows sharing one string share one batch.
	/// </summary>
	public const string Reason_StartNormalGame = "Start Normal Game";
	public const string Reason_StartEndlessGame = "Start Endless Game";
	public const string Reason_StartUserCreatedGame = "Start User Created Game";
	public const string Reason_RetryGame = "Retry Game";
	public const string Reason_RetryGameLastCheckpoint = "Retry Game From Last Checkpoint";
	public const string Reason_RetryGameDailyChallenge = "Retry Daily Challenge Ingame";
	public const string Reason_LivesRefilled = "Refill Lives";
	public const string Reason_LevelShare = "Shared Level";
	public const string Reason_DailyLogin = "Daily Login";
	public const string Reason_DailyChallengeRaceGhost = "Daily Challenge Race Ghost";
	public const string Reason_DailyChallengeAnte = "Daily Challenge Ante";
	public const string Reason_DailyChallengeObserveGhost = "Daily Challenge Observe Ghost";
	public const string Reason_AutomaticTicketRefill = "Automatic Ticket Refill";
	public const string Reason_PowerupUsed = "Powerup Used";
	public const string Reason_ChestOpen = "Chest Open";
	public const string Reason_StartDailyChallenge = "Start Daily Challenge Race";
	public const string Reason_TryOutPurchase = "Try-out Purchase";
	public const string Reason_TicketPurchase = "Ticket Purchase";
	public const string Reason_UnlockNextLevel = "Unlock Next Level";
	public const string Reason_DoubleRewards = "Chest Double Reward Button";
	public const string Reason_RewatchObserverMatchDailyChallenge = "Rewatch Observer Match ( Daily Challenge )";
	public const string Reason_DiamondsButtonSelection = "Diamonds Button ( Selection Screen )";
	public const string Reason_DiamondsButtonStore = "Diamonds Button ( Store Screen )";
	public const string Reason_DiamondsButtonMainMenu = "Diamonds Button ( Main Menu Screen )";
	public const string Reason_TryOutSelectionScreen = "Try-out Button ( Selection Screen )";
	public const string Reason_TryOutRecommended = "Try-out Button ( Recommended Popup )";
	public const string Reason_TryOutGameFailed = "Try-out Button ( Game Failed Screen )";
	public const string Reason_NotEnoughTickets = "Not Enough Tickets";
	public const string Reason_SpinAgain = "Spin Again Button";
	public const string Reason_TicketRefillOutOfLives = "Ticket Refill ( Out of lives screen )";
	public const string Reason_CoinDoublerResultsScreen = "Coin Doubler ( Results screen )";
    public const string Reason_MultiplayerRetry = "Multiplayer Retry Button";
	public const string Reason_UpgradeStat = "Stat Upgrade";
	public const string Reason_PromoComingFromGameplay = "Promo Popup ( Coming from gameplay )";
	public const string Reason_BottomLimitedOfferButtons = "Bottom Limited Offer Buttons";
	#endregion

    #region Locations
    /// <summary>
    /// A location string is stored with a batch when the batch is created and sent along with it.
    /// </summary>
    public const string Location_Merge = "Merge";
	public const string Location_Cheat = "Cheat";
	public const string Location_Menu = "Menu";
	public const string Location_OutOfLives = "Out of Lives";
	public const string Location_GameOverOutOfLives = "Game Over Out of Lives";
	public const string Location_Store = "Store";
	public const string Location_InitialUnlock = "Default Unlock";
	public const string Location_IAPPackUnlock = "IAP Pack Unlock";
	public const string Location_TestComplete = "Level Test Complete";
	public const string Location_Ingame = "Ingame";
	public const string Location_DailyChallenge = "DailyChallenge";
	public const string Location_CharacterSelect = "Character Selection";
    public const string Location_RideSelect = "Ride Selection";
	public const string Location_PackSelect = "Pack Selection";
	public const string Location_Paused = "Game Paused";
	public const string Location_Results = "Game Results";
	public const string Location_DailyChallenge_Results = "Game Daily Challenge Results";
	public const string Location_ChestScreenAfterResults = "Game Chest Screen After Results";
    public const string Location_LevelSelect = "Level Select";
    public const string Location_Powerup = "Powerup";
    public const string Location_IAPPackView = "IAP Pack View";
    public const string Location_PushNotification = "Push Notification";
    public const string Location_TryOutOffer = "Try Out Offer";
    public const string Location_AddCurrencyViaPopup = "Add Currency Via Popup";
	public const string Location_UnlockAllWorldsPopup = "Unlock All Worlds Popup";
	public const string Location_LimitedTimeOfferOneHour = "Limited time offer ( 1 Hour promotion )";
    #endregion

    /// <summary>
    /// Pending batches keyed by reason; an entry lives from the first queue call for that reason
    /// until SendWalletEvent or ResetWalletQueue removes it.
    /// </summary>
    private static Dictionary<string, TrackingData> trackingQueue = new Dictionary<string, TrackingData>();

    /// <summary>
    /// One pending batch: the location given when it was created, plus item and currency entries in
    /// the order they were queued.
    /// </summary>
    private class TrackingData
    {
        private List<TrackingItem> trackingItems = new List<TrackingItem>();
        private List<TrackingCurrency> trackingCurrencies = new List<TrackingCurrency>();
        private string location;

        public TrackingData(string location)
        {
            this.location = location;
        }

        public string Location { get { return location; } }

        public List<TrackingItem> TrackingItems { get { return trackingItems; } }

        public List<TrackingCurrency> TrackingCurrencies { get { return trackingCurrencies; } }

        /// <summary>
        /// Appends a currency entry with balance and change as given; e.g. Diamond with amount 15
        /// and delta -5 gives name "Diamond", currentBalance 15, delta -5, type 1.
        /// </summary>
        public void TrackCurrency(CurrencyType currencyType, int amount, int delta)
		{
            var trackingCurrency = new TrackingCurrency
            {
                name = currencyType.ToString(),
                currentBalance = amount,
                delta = delta,
                type = (int) currencyType
            };

			trackingCurrencies.Add(trackingCurrency);
		}

		/// <summary>
		/// Appends an item entry; the identifier becomes the name and the enum becomes its number,
		/// e.g. Booster gives type 2.
		/// </summary>
		public void TrackItem(string identifier, int amount, int delta, TrackingItemType type)
		{
			var trackingItem = new TrackingItem
			{
				name = identifier,
				amount = amount,
				delta = delta,
				type = (int) type
			};

			trackingItems.Add(trackingItem);
		}
    }

    /// <summary>
    /// Adds an item entry to the batch for this reason. The location is used only when the batch is
    /// new; later calls with a different location append to the existing batch and their location
    /// is ignored.
    /// </summary>
    public static void QueueWalletInventoryEvent(string reason, string location, string identifier, int amount, int delta, TrackingItemType type)
    {
        TrackingData data;

        if (!trackingQueue.ContainsKey(reason))
        {
            data = new TrackingData(location);
            trackingQueue.Add(reason, data);
        }
        else
        {
            data = trackingQueue[reason];
        }

        data.TrackItem(identifier, amount, delta, type);
    }

	/// <summary>
	/// Currency counterpart of QueueWalletInventoryEvent with the same create-or-append rule, so
	/// one batch can mix item and currency entries.
	/// </summary>
	public static void QueueWalletCurrencyEvent(string reason, string location, CurrencyType currencyType, int amount, int delta)
	{
		TrackingData data;

		if (!trackingQueue.ContainsKey(reason))
		{
			data = new TrackingData(location);
			trackingQueue.Add(reason, data);
		}
		else
		{
			data = trackingQueue[reason];
		}

		data.TrackCurrency(currencyType, amount, delta);
	}

	/// <summary>
	/// Sends the batch for this reason once and removes it, so a second call without new queueing
	/// does nothing; an unknown reason returns quietly.
	/// </summary>
	public static void SendWalletEvent(string reason)
    {
        if (!trackingQueue.ContainsKey(reason))
        {
            return;
        }

        var data = trackingQueue[reason];

		//Merge Events are no longer sent, as discussed with Spil. Since we will no longer rely on the merge.
		if(reason != Reason_Merge)
		{
	        SpilEvents.TrackWalletInventoryEvent(reason, data.Location, data.TrackingCurrencies, data.TrackingItems);
		}
        
        // Removal happens for Reason_Merge as well, so merge batches are cleared without being
        // sent.
        trackingQueue.Remove(reason);
    }

	/// <summary>
	/// Drops a pending batch unsent; an unknown reason is ignored.
	/// </summary>
	public static void ResetWalletQueue(string reason)
	{
		if (trackingQueue.ContainsKey(reason))
		{
			trackingQueue.Remove(reason);
		}
	}

	/// <summary>
	/// Turns a reward source into reason text; some cases add the location or the chest kind, and
	/// any unmapped source falls back to "Reward".
	/// </summary>
	public static string GetRewardReasonString(RewardSource source, string location)
	{
		switch (source)
		{
			case RewardSource.FacebookConnect:
				return "Facebook Connect";
			case RewardSource.Video:
				return Reason_RewardAds;
			case RewardSource.DailyBonus:
				return Reason_DailyLogin;
			case RewardSource.SpinAgainPrizeWheel:
				return Reason_RewardAds + " - Spin Again";
			case RewardSource.PrizeWheel:
				return "Prize Wheel";
			case RewardSource.LevelUp:
				return "Level Up";
			case RewardSource.DailyChallenge:
				return "Daily Challenge";
			case RewardSource.IAP:
				return Reason_IAP;
			case RewardSource.Purchase:
				return Reason_ItemBought;
			case RewardSource.Achievement:
				return "Achievement Unlocked";
			case RewardSource.ChestRewardDoubler:
				// E.g. with location "Game Results" this gives the RewardAds reason followed by "
				// - Double Rewards - Game Results".
				return Reason_RewardAds + " - Double Rewards - " + location;
			case RewardSource.Chest:
			{
				// Chest names follow the active chest type held by RewardManager; a type without a
				// case gives plain "Chest".
				switch (RewardManager.activeRewardChestType)
				{
					case ChestType.Time:
						return "Chest Time";
					case ChestType.Race:
						return "Chest Race";
					case ChestType.Bronze:
						return "Chest Bronze";
					case ChestType.Silver:
						return "Chest Silver";
					case ChestType.Gold:
						return "Chest Gold";
				}
				return "Chest";
			}
		}

		return "Reward";
	}

    /// <summary>
	/// Log queues that exist
	/// </summary>
	public static void LogQueues()
	{
		// Once more than maxQueueLogCount lines have been logged, calls return until
		// queueResetDuration of unscaled time has passed since the last logged line, and then the
		// counter resets. E.g. after 51 lines with the last at 100 s, calls return until after 400
		// s.
		if (queueLogCounter > maxQueueLogCount)
        {
            if (Time.unscaledTime > queueLogTimestamp + queueResetDuration)
            {
                queueLogCounter = 0;
                queueLogTimestamp = 0f;
            }
            else
            {
                return;
            }
        }

        // Each pending batch counts as one line and moves the timestamp, so a single call with
        // many batches can run past the limit before the check applies again.
        if (trackingQueue.Count > 0)
        {
            foreach (var queue in trackingQueue)
            {
                Debug.Log("Queue exists! Reason = " + queue.Key + ", Location = " + queue.Value.Location);
                queueLogCounter++;
                queueLogTimestamp = Time.unscaledTime;
            }
        }
	}
    
	/// <summary>
	/// Throttle state for LogQueues; the timestamp is in unscaled seconds, which keep advancing
	/// regardless of the game's time scale.
	/// </summary>
	static float queueLogTimestamp = 0;
	static float queueResetDuration = 5 * 60; // 5 minutes in seconds
	static int queueLogCounter = 0;
	static int maxQueueLogCount = 50;
}
