/*
 * League table whose data constructor sorts rows by descending unlockedAtLevel. Level lookups scan
 * forward and stop at the first row the level reaches, which is the highest league reached. Other
 * lookups match the first row whose league name equals the enum's string, and return -1 or an
 * empty string when none matches. CheckAndRewardLeagueIfAvailable compares the league identifiers
 * of the new and previous levels. On a change, it appends the new identifier to the level-up
 * rewards and records the previous level's league as unlocked today.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DataDailyChallengeLeaguesModel
{
	public List<DataDailyChallengeLeagues> collection = new List<DataDailyChallengeLeagues>();

	public DataDailyChallengeLeaguesModel()
	{
	}

	public DataDailyChallengeLeaguesModel(List<DataDailyChallengeLeagues> data)
	{
		this.collection = data;
		// Rows at levels 1, 10 and 25 become 25, 10, 1, so level 12 meets the 10 row first. The
		// default constructor leaves collection unsorted.
		this.collection.Sort((DataDailyChallengeLeagues p1, DataDailyChallengeLeagues p2) => p2.unlockedAtLevel.CompareTo(p1.unlockedAtLevel));
	}

	private PlayerData PlayerData
	{
		get
		{
			return DataManager.PlayerData;
		}
	}

	/// <summary>
	/// Any enum value outside the four named leagues maps to "NONE", which matches a row only if
	/// the sheet uses that name.
	/// </summary>
	public static string GetLeagueString(DailyChallengeLeague leagueEnum)
	{
		switch (leagueEnum)
		{
		case DailyChallengeLeague.Bronze:
			return "Bronze";
		case DailyChallengeLeague.Silver:
			return "Silver";
		case DailyChallengeLeague.Gold:
			return "Gold";
		case DailyChallengeLeague.Diamond:
			return "Diamond";
		default:
			return "NONE";
		}
	}

	/// <summary>
	/// Null or unrecognised names map to Bronze, so an empty lookup result reads as Bronze too.
	/// </summary>
	public static DailyChallengeLeague GetLeagueEnum(string leagueString)
	{
		if (leagueString != null)
		{
			if (leagueString == "Bronze")
			{
				return DailyChallengeLeague.Bronze;
			}
			if (leagueString == "Silver")
			{
				return DailyChallengeLeague.Silver;
			}
			if (leagueString == "Gold")
			{
				return DailyChallengeLeague.Gold;
			}
			if (leagueString == "Diamond")
			{
				return DailyChallengeLeague.Diamond;
			}
		}
		return DailyChallengeLeague.Bronze;
	}

	/// <summary>
	/// Returns the identifier of the first row the level reaches, or an empty string below every
	/// row. Unlike the league lookups, it does not skip rows with an empty league name.
	/// </summary>
	public string GetIdentifierForPlayerLevel(int playerLevel)
	{
		for (int i = 0; i < this.collection.Count; i++)
		{
			DataDailyChallengeLeagues dataDailyChallengeLeagues = this.collection[i];
			if (dataDailyChallengeLeagues != null)
			{
				if (playerLevel >= dataDailyChallengeLeagues.unlockedAtLevel)
				{
					return dataDailyChallengeLeagues.identifier;
				}
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Same scan, but it skips rows without a league name; for example, level 12 against rows at 25
	/// and 10 returns the 10 row's league.
	/// </summary>
	public string GetLeagueStringForPlayerLevel(int playerLevel)
	{
		string result = string.Empty;
		for (int i = 0; i < this.collection.Count; i++)
		{
			DataDailyChallengeLeagues dataDailyChallengeLeagues = this.collection[i];
			if (dataDailyChallengeLeagues == null)
			{
				continue;
			}
			if (!string.IsNullOrEmpty(dataDailyChallengeLeagues.league))
			{
				if (playerLevel >= dataDailyChallengeLeagues.unlockedAtLevel)
				{
					result = dataDailyChallengeLeagues.league;
					break;
				}
			}
		}
		return result;
	}

	public int GetTargetDistanceForLeague(DailyChallengeLeague league)
	{
		string leagueString = DataDailyChallengeLeaguesModel.GetLeagueString(league);
		for (int i = 0; i < this.collection.Count; i++)
		{
			DataDailyChallengeLeagues dataDailyChallengeLeagues = this.collection[i];
			if (dataDailyChallengeLeagues == null)
			{
				continue;
			}
			if (dataDailyChallengeLeagues.league != leagueString)
			{
				continue;
			}
			return dataDailyChallengeLeagues.targetDistance;
		}
		return -1;
	}

	public bool IsAnteFeatureEnabledForLeague(DailyChallengeLeague league)
	{
		return this.GetAnteAmountForLeague(league) != -1;
	}

	public int GetAnteAmountForLeague(DailyChallengeLeague league)
	{
		string leagueString = DataDailyChallengeLeaguesModel.GetLeagueString(league);
		for (int i = 0; i < this.collection.Count; i++)
		{
			DataDailyChallengeLeagues dataDailyChallengeLeagues = this.collection[i];
			if (dataDailyChallengeLeagues == null)
			{
				continue;
			}
			if (dataDailyChallengeLeagues.league != leagueString)
			{
				continue;
			}
			// A zero ante is reported as -1, so "no ante" and "no matching row" look the same,
			// which is what IsAnteFeatureEnabledForLeague tests.
			int anteAmount = dataDailyChallengeLeagues.anteAmount;
			if (anteAmount == 0)
			{
				return -1;
			}
			return anteAmount;
		}
		return -1;
	}

	public int GetLevelRequiredForLeague(DailyChallengeLeague league)
	{
		string leagueString = DataDailyChallengeLeaguesModel.GetLeagueString(league);
		for (int i = 0; i < this.collection.Count; i++)
		{
			DataDailyChallengeLeagues dataDailyChallengeLeagues = this.collection[i];
			if (dataDailyChallengeLeagues == null)
			{
				continue;
			}
			if (dataDailyChallengeLeagues.league != leagueString)
			{
				continue;
			}
			return dataDailyChallengeLeagues.unlockedAtLevel;
		}
		return -1;
	}

	/// <summary>
	/// Uses the current player level. The first row that passes, in descending order, is the
	/// highest unlocked league; it falls back to Bronze. Each check rescans collection for the
	/// first row with that name.
	/// </summary>
	public DailyChallengeLeague GetHighestUnlockedLeague()
	{
		for (int i = 0; i < this.collection.Count; i++)
		{
			DataDailyChallengeLeagues dataDailyChallengeLeagues = this.collection[i];
			if (dataDailyChallengeLeagues == null)
			{
				continue;
			}
			if (this.LeagueIsUnlockedForCurrentLevel(dataDailyChallengeLeagues.league))
			{
				return DataDailyChallengeLeaguesModel.GetLeagueEnum(dataDailyChallengeLeagues.league);
			}
		}
		return DailyChallengeLeague.Bronze;
	}

	/// <summary>
	/// When no named row is reached, the empty string becomes Bronze through GetLeagueEnum.
	/// </summary>
	public DailyChallengeLeague GetLeagueUnlockedForLevel(int playerLevel)
	{
		string leagueString = string.Empty;
		for (int i = 0; i < this.collection.Count; i++)
		{
			DataDailyChallengeLeagues dataDailyChallengeLeagues = this.collection[i];
			if (dataDailyChallengeLeagues == null)
			{
				continue;
			}
			if (!string.IsNullOrEmpty(dataDailyChallengeLeagues.league))
			{
				if (playerLevel >= dataDailyChallengeLeagues.unlockedAtLevel)
				{
					leagueString = dataDailyChallengeLeagues.league;
					break;
				}
			}
		}
		return DataDailyChallengeLeaguesModel.GetLeagueEnum(leagueString);
	}

	public string GetLocalizationStringForLeague(DailyChallengeLeague league)
	{
		string leagueString = DataDailyChallengeLeaguesModel.GetLeagueString(league);
		if (string.IsNullOrEmpty(leagueString))
		{
			UnityEngine.Debug.LogErrorFormat("Unable to find leage {0} , please check your datasheet settings!!", new object[]
			{
				league
			});
			return string.Empty;
		}
		for (int i = 0; i < this.collection.Count; i++)
		{
			DataDailyChallengeLeagues dataDailyChallengeLeagues = this.collection[i];
			if (dataDailyChallengeLeagues == null)
			{
				continue;
			}
			if (dataDailyChallengeLeagues.league == leagueString)
			{
				return dataDailyChallengeLeagues.localizationIdentifier;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// The first row with a matching name decides; with none, it logs an error and reports locked.
	/// </summary>
	private bool LeagueIsUnlockedForLevel(string leagueString, int playerLevel)
	{
		for (int i = 0; i < this.collection.Count; i++)
		{
			DataDailyChallengeLeagues dataDailyChallengeLeagues = this.collection[i];
			if (dataDailyChallengeLeagues == null)
			{
				continue;
			}
			if (dataDailyChallengeLeagues.league != leagueString)
			{
				continue;
			}
			return playerLevel >= dataDailyChallengeLeagues.unlockedAtLevel;
		}
		UnityEngine.Debug.LogErrorFormat("Can't seem to find league {0} , make sure the datasheet values are correctly set!", new object[]
		{
			leagueString
		});
		return false;
	}

	public bool LeagueIsUnlockedForCurrentLevel(string leagueString)
	{
		int playerLevel = this.PlayerData.Experience.PlayerLevel;
		return this.LeagueIsUnlockedForLevel(leagueString, playerLevel);
	}

	public bool LeagueIsUnlockedForCurrentLevel(DailyChallengeLeague league)
	{
		int playerLevel = this.PlayerData.Experience.PlayerLevel;
		// Converts the enum to its name through the public overload below.
		return this.LeagueIsUnlockedForLevel(league, playerLevel);
	}

	public bool LeagueIsUnlockedForLevel(DailyChallengeLeague league, int playerLevel)
	{
		string leagueString = DataDailyChallengeLeaguesModel.GetLeagueString(league);
		return this.LeagueIsUnlockedForLevel(leagueString, playerLevel);
	}

	/// <summary>
	/// When the level reaches a new league, appends its identifier to otherPrizes and records the
	/// league of the previous level as unlocked today.
	/// </summary>
	internal DataReward CheckAndRewardLeagueIfAvailable(int playerLevel, DataReward levelUpRewards)
	{
		string identifierForPlayerLevel = this.GetIdentifierForPlayerLevel(playerLevel);
		// Only a change of league identifier between the previous and new level counts; staying
		// inside one league, or being below every row, returns the rewards untouched.
		if (string.IsNullOrEmpty(identifierForPlayerLevel) || identifierForPlayerLevel == this.GetIdentifierForPlayerLevel(this.PlayerData.Experience.PreviousLevel))
		{
			return levelUpRewards;
		}
		// The rewards object is changed in place. With rows at 1 (A) and 10 (B), going from level
		// 9 to 10 turns otherPrizes "x" into "x, B"; a null otherPrizes gives ", B".
		levelUpRewards.otherPrizes = string.Format("{0}, {1}", levelUpRewards.otherPrizes, identifierForPlayerLevel);
		int previousLevel = this.PlayerData.Experience.PreviousLevel;
		string leagueStringForPlayerLevel = this.GetLeagueStringForPlayerLevel(previousLevel);
		// Records the league of the level being left, found with the name-aware scan, not the new
		// league.
		this.PlayerData.PreviousDailyChallengeLeaguesRanksUnlockedToday.Add(leagueStringForPlayerLevel);
		return levelUpRewards;
	}
}
