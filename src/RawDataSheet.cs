/*
 * Flat, serializable rows of the data sheet, one list per tab, plus the single ucLevelBounds
 * object. Every list and ucLevelBounds is created in its initializer, so a freshly constructed
 * sheet has no null tab. Rows that carry a reward inherit RawRewardColumns and turn those six
 * columns into a DataReward through ToReward. The rows only hold values; none of the types here
 * checks or links them.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The data sheet as it is shipped and downloaded: plain rows, one list per tab. ParsedDataSheet
/// turns it into the models the game reads.
/// </summary>
[Serializable]
public class RawDataSheet
{
	public int versionNumber;
	public string identifier;

	/// <summary>
	/// Each list starts empty, so code that walks a new sheet finds zero rows rather than null.
	/// </summary>
	public List<RawDataCharacter> characters = new List<RawDataCharacter>();
	public List<RawDataRide> rides = new List<RawDataRide>();
	public List<RawDataStatUpgrade> statUpgrades = new List<RawDataStatUpgrade>();
	public List<RawDataSetting> settings = new List<RawDataSetting>();
	public List<RawDataStoreItem> storeItems = new List<RawDataStoreItem>();
	public List<RawDataMonthlyLogin> monthlyLogin = new List<RawDataMonthlyLogin>();
	public List<RawDataWorld> worlds = new List<RawDataWorld>();
	/// <summary>
	/// These tabs hold the Data types directly instead of Raw rows, so whatever those types
	/// serialize is stored as it is.
	/// </summary>
	public List<DataLevel> levels = new List<DataLevel>();
	public List<DataPowerup> powerups = new List<DataPowerup>();
	public List<RawDataTrackPiece> trackPieces = new List<RawDataTrackPiece>();
	public List<RawDataStunt> stunts = new List<RawDataStunt>();
	public List<RawDataAchievement> achievements = new List<RawDataAchievement>();
	public List<RawUserLevelsData> userLevels = new List<RawUserLevelsData>();
	public List<DataPrizeWheel> prizeWheels = new List<DataPrizeWheel>();
	/// <summary>
	/// A single object rather than a list of rows, created up front so it is never null on a new
	/// sheet.
	/// </summary>
	public DataUCLevelBounds ucLevelBounds = new DataUCLevelBounds();
	public List<RawDataIAPPack> iapPacks = new List<RawDataIAPPack>();
	public List<RawDataGeneral> general = new List<RawDataGeneral>();
	public List<DataDestructable> destructables = new List<DataDestructable>();
	public List<DataCooldownTime> cooldownTimes = new List<DataCooldownTime>();
	public List<DataDailyChallengeLeagues> dailyChallengeLeagues = new List<DataDailyChallengeLeagues>();
	public List<RawDataDailyChallengeReward> dailyChallengeRewards = new List<RawDataDailyChallengeReward>();
	public List<DataChestRewardRow> chests = new List<DataChestRewardRow>();

	/// <summary>
	/// The reward columns shared by the rows that carry a reward.
	/// </summary>
	[Serializable]
	public class RawRewardColumns
	{
		/// <summary>
		/// ToReward hands these on in this order: diamonds, gold, tickets, xp, score, then
		/// otherPrizes.
		/// </summary>
		public int diamondAmount;
		public int goldAmount;
		public int ticketAmount;
		public int xpAmount;
		public int scoreAmount;
		/// <summary>
		/// Free-text extra prizes. RewardManager.Grant splits this text by reward type (character,
		/// ride, pack, ticket_refill, trackpiece, prizewheel), so its format must match
		/// DataReward's parser.
		/// </summary>
		public string otherPrizes;

		/// <summary>
		/// Builds a new DataReward on each call from the current field values, so changing the
		/// result never changes the row. A null otherPrizes is passed on unchanged.
		/// </summary>
		public DataReward ToReward()
		{
			return new DataReward(diamondAmount, goldAmount, ticketAmount, xpAmount, scoreAmount, otherPrizes);
		}
	}

	[Serializable]
	public class RawDataCharacter
	{
		public int id;
		public string identifier;
		public string characterName;
		public string translationKey;
		public string sex;
		public int startingBalance;
		public int startingBoost;
		public int startingSpecial;
		public int diamondCost;
		public int goldCost;
		public int goldUnlockLevel;
		public bool available;
		public string iap;
		public bool excludeReward;
		/// <summary>
		/// Names a ride by its identifier string; RawDataRide.fixedCharacter links the other way.
		/// </summary>
		public string fixedRide;
		public bool highlightEffect;
		public int packId;
	}

	[Serializable]
	public class RawDataRide
	{
		public int id;
		public string identifier;
		public string rideName;
		public string translationKey;
		public int startingAcceleration;
		public int startingSpeed;
		public int startingStrength;
		public int diamondCost;
		public int goldCost;
		public int goldUnlockLevel;
		public bool available;
		public string iap;
		public bool excludeReward;
		public string fixedCharacter;
		public bool highlightEffect;
		public string characterIconOverride;
		public int packId;
	}

	/// <summary>
	/// Both key and value are strings; any conversion of the value to another type happens wherever
	/// the setting is read.
	/// </summary>
	[Serializable]
	public class RawDataSetting
	{
		public string key;
		public string value;
	}

	/// <summary>
	/// One row per upgrade step. Each stat has a value, a matching Visual value and, per stat
	/// group, an IsAdvideo flag.
	/// </summary>
	[Serializable]
	public class RawDataStatUpgrade
	{
		public int upgradeStep;
		public int diamondCost;
		public int goldCost;
		public float balance1;
		public float balance1Visual;
		public bool balanceIsAdvideo;
		public float boost1;
		public float boost1Visual;
		public float boost2;
		public float boost2Visual;
		public bool boostIsAdvideo;
		public float special1;
		public float special1Visual;
		public float special2;
		public float special2Visual;
		public bool specialIsAdvideo;
		public float acceleration1;
		public float acceleration1Visual;
		public bool accelerationIsAdvideo;
		public float speed1;
		public float speed1Visual;
		public bool speedIsAdvideo;
		public float strength1;
		public float strength1Visual;
		public bool strengthIsAdvideo;
	}

	[Serializable]
	public class RawDataStoreItem
	{
		public int id;
		public string category;
		public string name;
		public int value;
		public string description;
		public int costDiamonds;
		public int costGold;
		public string iap;
		public string limitedOfferIap;
		public string limitedOfferKey;
		/// <summary>
		/// Kept as a string, unlike the integer costs.
		/// </summary>
		public string discount;
	}

	[Serializable]
	public class RawDataStunt
	{
		public string identifier;
		public string nameReadabilityOnly;
		public int score;
	}

	[Serializable]
	public class RawDataTrackPiece
	{
		public string identifier;
		public bool unlockedAtStart;
		public bool unlockable;
		public int amount;
	}

	[Serializable]
	public class RawDataWorld
	{
		public int id;
		public string worldName;
		public bool isAvailable;
	}

	/// <summary>
	/// Inherits the six reward columns. RewardManager's LevelUp case finds the row for the player's
	/// current experience and grants its reward.
	/// </summary>
	[Serializable]
	public class RawUserLevelsData : RawRewardColumns
	{
		public int level;
		public int requiredXp;
		public int maxTickets;
	}

	/// <summary>
	/// For a RewardSource.DailyBonus, RewardManager looks up the row for the player's
	/// DailyLoginCount.
	/// </summary>
	[Serializable]
	public class RawDataMonthlyLogin : RawRewardColumns
	{
		public int day;
	}

	[Serializable]
	public class RawDataAchievement : RawRewardColumns
	{
		public int id;
		public string socialIdentifier;
	}

	/// <summary>
	/// Looked up by identifier through DataSheet.General. For example, "advertisement_watchvideo"
	/// pays the main-menu video and "facebook_connect_reward" pays the Facebook login.
	/// </summary>
	[Serializable]
	public class RawDataGeneral : RawRewardColumns
	{
		public string identifier;
	}

	[Serializable]
	public class RawDataDailyChallengeReward : RawRewardColumns
	{
		/// <summary>
		/// The league is stored as a string, and the rank range is given by the minimum and maximum
		/// columns.
		/// </summary>
		public string league;
		public int minimumRank;
		public int maximumRank;
		/// <summary>
		/// The male and female rewards are kept as separate strings beside the shared reward
		/// columns.
		/// </summary>
		public string maleRewards;
		public string femaleRewards;
	}

	[Serializable]
	public class RawDataIAPPack
	{
		public int id;
		public string packType;
		public bool isActive;
		public string iap;
		public string iapOldPrice;
		public string limitedOfferIap;
		public string limitedOfferKey;
		public string titleKey;
		public string flavorTextKey;
		public string ribbonTextKey;
		public string packRewardKey;
		public bool genderSpecificReward;
		public bool shouldShowBanner;
		public bool highlightCell;
		public bool showPreviewStatPanel;
		public bool showAnimatedPreview;
		public bool showAutomatically;
	}
}
