/*
 * Tracks which IAP packs the player owns and grants pack rewards on purchase. Ownership checks
 * treat an active VIP subscription as owning every pack, which also changes what gets recorded and
 * merged. PurchasePack looks up the pack's reward collection in the data sheet and dispatches each
 * reward by type to currencies, experience or unlocks. A countdown, seeded from data-sheet
 * settings, is decremented by callers and signals when a pack should be shown automatically.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class PlayerPackDataModel
{
	public List<PlayerPackData> playerBoughtPacks = new List<PlayerPackData>();

	/// <summary>
	/// Excluded from serialization, so a freshly built instance starts with true.
	/// </summary>
	[NonSerialized]
	public bool showPackForReturningPlayer = true;

	public int shouldShowPackCountdown;

	private PlayerData PlayerData { get { return GameController.PlayerData; }}
	private ParsedDataSheet DataSheet { get { return GameController.DataSheet; }}

	/// <summary>
	/// The field is still 0 here, so the initial setting is always applied. With no data sheet that
	/// value is -1, which ShouldShowPackAutomatically already counts as due.
	/// </summary>
	public PlayerPackDataModel()
	{
		if (shouldShowPackCountdown == 0)
		{
			shouldShowPackCountdown = GetPackShowCooldownInitialSetting();
		}
	}
	
	/// <summary>
	/// Stores the given list itself, not a copy, and leaves the countdown at 0.
	/// </summary>
	public PlayerPackDataModel(List<PlayerPackData> data)
	{
		playerBoughtPacks = data;
	}

	/// <summary>
	/// An empty or missing setting returns 6, and a non-numeric one returns 0 because TryParse
	/// resets the out variable on failure. With no data sheet the result is -1.
	/// </summary>
	public int GetPackShowCooldownTotalSetting()
	{
		if (DataSheet == null) return -1;

		int defaultNumber = 6;
		string output = this.DataSheet.Settings.Get("pack_showcooldown_total");
		if (string.IsNullOrEmpty(output) || !int.TryParse(output, out defaultNumber)) return defaultNumber;
		
		return defaultNumber;
	}

	/// <summary>
	/// Same parsing rules as the total setting, applied to the initial cooldown.
	/// </summary>
	public int GetPackShowCooldownInitialSetting()
	{
		if (DataSheet == null) return -1;

		int defaultNumber = 6;
		string output = this.DataSheet.Settings.Get("pack_showcooldown_initial");
		if (string.IsNullOrEmpty(output) || !int.TryParse(output, out defaultNumber)) return defaultNumber;
		
		return defaultNumber;
	}

	public bool DidBuyPack(int packId)
	{
		// Because of this, during VIP PurchasePack records nothing and Merge adds nothing from the
		// secondary copy.
		if (PlayerData.HasVIPSubscription)
		{
			return true;
		}

		for (int i = 0; i < playerBoughtPacks.Count; ++i)
		{
			if (playerBoughtPacks[i].identifier == packId)
			{
				return true;
			}
		}

		return false;
	}

	public bool DidPlayerBuyPackContents(DataIAPPack pack)
	{
		if (DidBuyPack(pack.id))
		{
			return true;
		}

		// For virtual packs IAP packs we check if user bought IAP packs for virtual rewards 
		switch (DataSheet.IAPPacks.GetPackTypeById(pack.id))
		{
			case DataIAPPackModel.PackType.Offer:
				return false;
			case DataIAPPackModel.PackType.Character:
				return DidBuyPack(9);
			case DataIAPPackModel.PackType.Ride:
				return DidBuyPack(8);
			case DataIAPPackModel.PackType.CharacterRide:
				return DidBuyPack(9) && DidBuyPack(8);
			case DataIAPPackModel.PackType.Undefined:
			default: return false;
		}
	}

	/// <summary>
	/// Searches the contents of every owned pack in the data sheet for the given prize identifier.
	/// </summary>
	public bool DidBuyOtherPrizeInPack(string identifier)
	{
		if (PlayerData.HasVIPSubscription)
		{
			return true;
		}

		for (int i = 0; i < playerBoughtPacks.Count; ++i)
		{
			if (playerBoughtPacks == null) continue;

			bool didBuyPack = DataSheet.IAPPacks.ExistsInPack(playerBoughtPacks[i].identifier, identifier);
			if (didBuyPack) return true;
		}

		return false;
	}

	/// <summary>
	/// Unknown pack ids are ignored. The pack is recorded only once, but its rewards are granted on
	/// every call, including repeat purchases of a pack already owned.
	/// </summary>
	public void PurchasePack(int identifier, DateTime timestamp, string reason, string location, bool saveAutomatically = true)
	{
		DataIAPPack pack = DataSheet.IAPPacks.GetById(identifier);
		if (pack == null) return; // Pack was not found!

		PlayerPackData packData = new PlayerPackData(identifier, timestamp.Ticks);
		if (!DidBuyPack(identifier)) // Add this purchase to the saved packs.
		{
			playerBoughtPacks.Add(packData);
		}

		string rewardCollectionKey = pack.packRewardKey;
		if (string.IsNullOrEmpty(rewardCollectionKey))
		{
			return;
		}

		// Give player the rewards contained in this pack
		var packRewards = DataSheet.General.GetSingleRewardCollectionById(rewardCollectionKey, false);
		// Numeric reward values go through int.Parse, which throws on non-numeric text. Reward
		// types not listed are skipped.
		for (int i = 0; i < packRewards.Count; ++i)
		{
			var sr = packRewards[i];

			switch (sr.rewardType)
			{
				case "diamond": PlayerData.Currencies.AddDiamonds(int.Parse(sr.rewardValue),     reason, location, true, false); break;
				case "gold":    PlayerData.Currencies.AddGold(int.Parse(sr.rewardValue),         reason, location, true, false); break;
				case "ticket":  PlayerData.Currencies.AddTickets(int.Parse(sr.rewardValue),      reason, location, true, false); break;
				case "xp":      PlayerData.Experience.AddExperience(int.Parse(sr.rewardValue),   true,                        true); break;

				case "character":
					// Progress is set before the character id is checked, so it is set even when
					// the id is invalid. The ride case does the same.
					AchievementUtil.SetAchievementProgress(UphillRushAchievement.UR_BFF, 100);

					if (sr.rewardValue == "CH_ALL")
					{
						PlayerData.CharacterUnlocks.UnlockAllCharacters(reason, location);
					}
					else
					{
						var character = DataSheet.Characters.GetCharacterByIdentifier(sr.rewardValue);
						if (character == null)
						{
							UnityEngine.Debug.LogErrorFormat("Invalid character ID to unlock {0}", sr.rewardValue);
						}
						else
						{
							PlayerData.CharacterUnlocks.UnlockCharacter(character.identifier, reason, location);
						}
					}      
					
				break;
				
				case "ride":

					AchievementUtil.SetAchievementProgress(UphillRushAchievement.UR_FirstRide, 100);

					if (sr.rewardValue == "RI_ALL")
					{
						PlayerData.RideUnlocks.UnlockAllRides(reason, location);
					}
					else
					{
						var ride = DataSheet.Rides.GetRideByIdentifier(sr.rewardValue);
						if (ride == null)
						{
							UnityEngine.Debug.LogErrorFormat("Invalid ride ID to unlock {0}", sr.rewardValue);
						}
						else
						{
							PlayerData.RideUnlocks.UnlockRide(ride.identifier, reason, location);
						}
					}
				break;

				case "trackpiece":

					if (sr.rewardValue == "TP_ALL")
					{
						PlayerData.TrackPieces.UnlockAllPieces(reason, location);
					}
					else
					{
						DataTrackPiece trackPiece = DataSheet.TrackPieces.GetById(sr.rewardValue);
						if (trackPiece == null)
						{
							UnityEngine.Debug.LogErrorFormat("Invalid track piece ID to unlock {0}", sr.rewardValue);
						}
						else
						{
							PlayerData.TrackPieces.UnlockPiece(trackPiece.identifier, reason, location);
						}
					}

					break;
			}
		}
	}
	
	/// <summary>
	/// The output wraps primary's own list, so secondary packs are appended to primary's list as
	/// well. The flag and the countdown come from primary only. A secondary pack is added only when
	/// its id is not already owned.
	/// </summary>
	public static PlayerPackDataModel Merge(PlayerPackDataModel primary, PlayerPackDataModel secondary)
	{
		PlayerPackDataModel output = new PlayerPackDataModel(primary.playerBoughtPacks);
		output.showPackForReturningPlayer = primary.showPackForReturningPlayer;
		output.shouldShowPackCountdown = primary.shouldShowPackCountdown;
		for (int i = 0; i < secondary.playerBoughtPacks.Count; ++i)
		{
			int identifier = secondary.playerBoughtPacks[i].identifier;
			if (!output.DidBuyPack(identifier))
			{
				output.playerBoughtPacks.Add(secondary.playerBoughtPacks[i]);
			}
		}

		return output;
	}

	public void ResetPackCountdown()
	{
		shouldShowPackCountdown = GetPackShowCooldownTotalSetting();
	}

	/// <summary>
	/// Example: with an initial setting of 6, six decrements bring the countdown to 0 and
	/// ShouldShowPackAutomatically returns true. ResetPackCountdown then restarts it from the total
	/// setting.
	/// </summary>
	public void DecrementShowPackCountdown()
	{
		shouldShowPackCountdown--;
	}

	public bool ShouldShowPackAutomatically()
	{
		return shouldShowPackCountdown <= 0;
	}
}
