/*
 * Holds every tab of the data sheet as a typed model and builds them from a RawDataSheet. Tabs
 * whose raw rows need converting go through Convert with a row constructor. Tabs whose raw rows
 * already have the model's row type go through Copy. The level bounds tab is a single object taken
 * as is. Null tabs and null rows are dropped, so every model is built from a non-null list.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The data sheet as the game reads it: one model per tab, built from a RawDataSheet. It is saved
/// and loaded whole with JsonUtility, so every model keeps its rows in public fields.
/// </summary>
[Serializable]
public class ParsedDataSheet
{
	public int versionNumber;
	public string identifier;

	/// <summary>
	/// Field initializers give every model an empty value when the sheet is built without a raw
	/// sheet.
	/// </summary>
	public DataCharacterModel Characters = new DataCharacterModel();
	public DataRideModel Rides = new DataRideModel();
	public DataStatUpgradeModel StatUpgrades = new DataStatUpgradeModel();
	public DataSettingModel Settings = new DataSettingModel();
	public DataStoreItemModel StoreItems = new DataStoreItemModel();
	public DataMonthlyLoginModel MonthlyLoginData = new DataMonthlyLoginModel();
	public DataLevelModel Levels = new DataLevelModel();
	public DataPowerupModel Powerups = new DataPowerupModel();
	public DataTrackPieceModel TrackPieces = new DataTrackPieceModel();
	public DataStuntModel Stunts = new DataStuntModel();
	public DataAchievementModel Achievements = new DataAchievementModel();
	public DataUserLevelModel UserLevels = new DataUserLevelModel();
	public DataPrizeWheelModel PrizeWheel = new DataPrizeWheelModel();
	public DataUCLevelBounds UCLevelBounds = new DataUCLevelBounds();
	public DataIAPPackModel IAPPacks = new DataIAPPackModel();
	public DataGeneralModel General = new DataGeneralModel();
	public DataDestructableModel Destructables = new DataDestructableModel();
	public DataCooldownTimesModel CooldownTimes = new DataCooldownTimesModel();
	public DataDailyChallengeLeaguesModel DailyChallengeLeagues = new DataDailyChallengeLeaguesModel();
	public DataDailyChallengeRewardModel DailyChallengeRewards = new DataDailyChallengeRewardModel();
	public DataChestModel Chests = new DataChestModel();

	public ParsedDataSheet()
	{
	}

	/// <summary>
	/// Reads every tab from raw, so raw itself must not be null.
	/// </summary>
	public ParsedDataSheet(RawDataSheet raw)
	{
		versionNumber = raw.versionNumber;
		identifier = raw.identifier;

		Characters = new DataCharacterModel(Convert(raw.characters, r => new DataCharacter(r)));
		Rides = new DataRideModel(Convert(raw.rides, r => new DataRide(r)));
		StatUpgrades = new DataStatUpgradeModel(Convert(raw.statUpgrades, r => new DataStatUpgrade(r)));
		Settings = new DataSettingModel(Convert(raw.settings, r => new DataSetting(r)));
		StoreItems = new DataStoreItemModel(Convert(raw.storeItems, r => new DataStoreItem(r)));
		MonthlyLoginData = new DataMonthlyLoginModel(Convert(raw.monthlyLogin, r => new DataMonthlyLogin(r)));
		// Copy gives the model a new list, but its rows are the same objects as in raw.
		Levels = new DataLevelModel(Copy(raw.levels));
		Powerups = new DataPowerupModel(Copy(raw.powerups));
		TrackPieces = new DataTrackPieceModel(Convert(raw.trackPieces, r => new DataTrackPiece(r)));
		Stunts = new DataStuntModel(Convert(raw.stunts, r => new DataStunt(r)));
		Achievements = new DataAchievementModel(Convert(raw.achievements, r => new DataAchievement(r)));
		UserLevels = new DataUserLevelModel(Convert(raw.userLevels, r => new DataUserLevel(r)));
		PrizeWheel = new DataPrizeWheelModel(Copy(raw.prizeWheels));
		// A single object rather than a list, so a missing one is replaced by default bounds
		// instead of an empty list.
		UCLevelBounds = raw.ucLevelBounds ?? new DataUCLevelBounds();
		IAPPacks = new DataIAPPackModel(Convert(raw.iapPacks, r => new DataIAPPack(r)));
		General = new DataGeneralModel(Convert(raw.general, r => new DataGeneral(r)));
		Destructables = new DataDestructableModel(Copy(raw.destructables));
		CooldownTimes = new DataCooldownTimesModel(Copy(raw.cooldownTimes));
		DailyChallengeLeagues = new DataDailyChallengeLeaguesModel(Copy(raw.dailyChallengeLeagues));
		DailyChallengeRewards = new DataDailyChallengeRewardModel(Convert(raw.dailyChallengeRewards, r => new DataDailyChallengeReward(r)));
		Chests = new DataChestModel(Copy(raw.chests));
	}

	/// <summary>
	/// A missing tab gives an empty list, so every model always has rows to look in.
	/// </summary>
	private static List<TOut> Convert<TIn, TOut>(List<TIn> rows, Func<TIn, TOut> convert)
	{
		List<TOut> result = new List<TOut>();
		// A null tab returns the empty list here rather than null.
		if (rows == null)
		{
			return result;
		}
		for (int i = 0; i < rows.Count; i++)
		{
			// Null rows are skipped. Example: a raw tab of three rows with one null gives a model
			// of two rows.
			if (rows[i] != null)
			{
				result.Add(convert(rows[i]));
			}
		}
		return result;
	}

	private static List<T> Copy<T>(List<T> rows)
	{
		// The identity conversion reuses Convert's null handling without changing any row.
		return Convert(rows, r => r);
	}
}
