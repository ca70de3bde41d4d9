/*
 * Holds cooldown durations by identifier, backed by a lookup cache, and restarts time-limited
 * offer cooldowns in the player's data. StartTimeLimitedOffers runs only when TutorialState is -1.
 * It walks IAP packs and then store items, skipping entries that have no limitedOfferKey, that
 * were already bought (when asked) or that still have more than 1200 seconds left (when asked). It
 * restarts the cooldown of each entry that remains.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DataCooldownTimesModel
{
	public List<DataCooldownTime> collection = new List<DataCooldownTime>();

	private Dictionary<string, DataCooldownTime> cachedCooldowntimesDict = new Dictionary<string, DataCooldownTime>();

	public DataCooldownTimesModel()
	{
	}

	/// <summary>
	/// Dictionary.Add throws on a repeated identifier, so the list must hold unique identifiers.
	/// </summary>
	public DataCooldownTimesModel(List<DataCooldownTime> cooldownTimes)
	{
		this.cachedCooldowntimesDict.Clear();
		this.collection = cooldownTimes;
		foreach (DataCooldownTime dataCooldownTime in this.collection)
		{
			this.cachedCooldowntimesDict.Add(dataCooldownTime.identifier, dataCooldownTime);
		}
	}

	private PlayerData PlayerData
	{
		get
		{
			return GameController.PlayerData;
		}
	}

	private ParsedDataSheet DataSheet
	{
		get
		{
			return GameController.DataSheet;
		}
	}

	/// <summary>
	/// Misses fall back to a linear scan of collection, and the first match is cached. This covers
	/// entries in a collection assigned after construction. Returns null when nothing matches.
	/// </summary>
	private DataCooldownTime GetCooldowntimeById(string identifier)
	{
		DataCooldownTime result = null;
		if (!this.cachedCooldowntimesDict.TryGetValue(identifier, out result))
		{
			for (int i = 0; i < this.collection.Count; i++)
			{
				DataCooldownTime dataCooldownTime = this.collection[i];
				if (dataCooldownTime.identifier == identifier)
				{
					result = dataCooldownTime;
					this.cachedCooldowntimesDict.Add(identifier, dataCooldownTime);
					break;
				}
			}
		}
		return result;
	}

	public TimeSpan GetTimeById(string identifier)
	{
		DataCooldownTime cooldowntimeById = this.GetCooldowntimeById(identifier);
		if (cooldowntimeById != null)
		{
			// The seconds are cast to int, so any fraction is dropped; an unknown identifier gives
			// a zero TimeSpan.
			return new TimeSpan(0, 0, (int)cooldowntimeById.timeInSeconds);
		}
		return default(TimeSpan);
	}

	public int GetSecondsById(string identifier)
	{
		DataCooldownTime cooldowntimeById = this.GetCooldowntimeById(identifier);
		if (cooldowntimeById != null)
		{
			return (int)cooldowntimeById.timeInSeconds;
		}
		return 0;
	}

	public void StartTimeLimitedOffers(bool ignoreIfHasAlreadyBought = true, bool onlyResetAfterThreshold = true)
	{
		if (TutorialManager.TutorialState != -1)
		{
			return;
		}
		for (int i = 0; i < this.DataSheet.IAPPacks.data.Count; i++)
		{
			DataIAPPack dataIAPPack = this.DataSheet.IAPPacks.data[i];
			string limitedOfferKey = dataIAPPack.limitedOfferKey;
			if (string.IsNullOrEmpty(limitedOfferKey))
			{
				continue;
			}
			string iap = dataIAPPack.iap;
			if (ignoreIfHasAlreadyBought && this.PlayerData.lastBoughtOffersPerGameVersion.Contains(iap))
			{
				continue;
			}
			// An offer with more than 1200 seconds (20 minutes) left keeps running: 1500 seconds
			// left is skipped, while 900 left is restarted.
			if (onlyResetAfterThreshold && this.PlayerData.CooldownTimes.GetTimeLeftInSecondsOnCooldown(limitedOfferKey) > 1200)
			{
				continue;
			}
			this.PlayerData.CooldownTimes.SetCooldownUtcNow(limitedOfferKey);
		}
		// Store items go through the same three filters as IAP packs.
		for (int j = 0; j < this.DataSheet.StoreItems.data.Count; j++)
		{
			DataStoreItem dataStoreItem = this.DataSheet.StoreItems.data[j];
			if (string.IsNullOrEmpty(dataStoreItem.limitedOfferKey))
			{
				continue;
			}
			string iap = dataStoreItem.iap;
			if (ignoreIfHasAlreadyBought && this.PlayerData.lastBoughtOffersPerGameVersion.Contains(iap))
			{
				continue;
			}
			if (onlyResetAfterThreshold && this.PlayerData.CooldownTimes.GetTimeLeftInSecondsOnCooldown(dataStoreItem.limitedOfferKey) > 1200)
			{
				continue;
			}
			this.PlayerData.CooldownTimes.SetCooldownUtcNow(dataStoreItem.limitedOfferKey);
		}
	}

	/// <summary>
	/// Clears both the rated flag and the record of which rate-app teases were shown.
	/// </summary>
	public void ResetRateAppState()
	{
		this.PlayerData.DidUserRateApp = false;
		this.PlayerData.shownIdsForRateAppTeases.Clear();
	}
}
