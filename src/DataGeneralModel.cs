/*
 * Looks up general sheet rows by identifier and turns their reward data into lists of single
 * rewards, with two caches. The expanding cache replaces the CH_ALL and RI_ALL keys with every
 * available character or ride. GetStarsRewarded counts how many consecutive star requirements a
 * result meets. The XP and gold totals add the reward rows named by the mode's format, such as
 * "bonus_star2_reward".
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class DataGeneralModel
{
	public List<DataGeneral> collection = new List<DataGeneral>();

	/// <summary>
	/// Filled in the constructor from rows with a nonempty identifier; a repeated identifier makes
	/// Add throw.
	/// </summary>
	private Dictionary<string, DataGeneral> cachedCollection = new Dictionary<string, DataGeneral>();

	/// <summary>
	/// Separate caches are needed because the same identifier yields different lists with and
	/// without expansion. Cached lists are returned as they are, so every caller shares one list.
	/// </summary>
	private Dictionary<string, List<SingleReward>> cachedSingleRewardCollection = new Dictionary<string, List<SingleReward>>();

	private Dictionary<string, List<SingleReward>> cachedExpandedSingleRewardCollection = new Dictionary<string, List<SingleReward>>();

	public DataGeneralModel()
	{
	}

	public DataGeneralModel(List<DataGeneral> data)
	{
		this.cachedCollection.Clear();
		this.collection = data;
		foreach (DataGeneral dataGeneral in this.collection)
		{
			if (dataGeneral != null && !string.IsNullOrEmpty(dataGeneral.identifier))
			{
				this.cachedCollection.Add(dataGeneral.identifier, dataGeneral);
			}
		}
	}

	private ParsedDataSheet DataSheet
	{
		get
		{
			return GameController.DataSheet;
		}
	}

	private PlayerData PlayerData
	{
		get
		{
			return GameController.PlayerData;
		}
	}

	/// <summary>
	/// Misses fall back to a linear scan whose match is cached; returns null when absent, and a
	/// null identifier makes TryGetValue throw.
	/// </summary>
	public DataGeneral GetById(string identifier)
	{
		DataGeneral result = null;
		if (!this.cachedCollection.TryGetValue(identifier, out result))
		{
			for (int i = 0; i < this.collection.Count; i++)
			{
				DataGeneral dataGeneral = this.collection[i];
				if (dataGeneral.identifier == identifier)
				{
					result = dataGeneral;
					this.cachedCollection.Add(identifier, result);
					break;
				}
			}
		}
		return result;
	}

	public List<SingleReward> GetSingleRewardCollectionById(string identifier, bool expandMagicKeys = false)
	{
		Dictionary<string, List<SingleReward>> cache = (!expandMagicKeys) ? this.cachedSingleRewardCollection : this.cachedExpandedSingleRewardCollection;
		List<SingleReward> rewards;
		if (cache.TryGetValue(identifier, out rewards))
		{
			return rewards;
		}
		DataGeneral dataGeneral = this.GetById(identifier);
		// A missing row or reward data gives an empty list, which is cached like any other result.
		if (dataGeneral == null || dataGeneral.rewardData == null)
		{
			rewards = new List<SingleReward>();
		}
		else
		{
			rewards = dataGeneral.rewardData.CreateRewardCollection();
		}
		if (expandMagicKeys)
		{
			int i = 0;
			// For example, [a, CH_ALL, b] with characters c1 and c2 becomes [a, b, c1, c2], and
			// the loop rechecks index 1, which now holds b.
			while (i < rewards.Count)
			{
				// The magic key is replaced by one reward per available character, appended at the
				// end; the entry that follows the key moves up to the index, so the index stays.
				if (rewards[i].rewardValue == "CH_ALL")
				{
					rewards.RemoveAt(i);
					using (List<DataCharacter>.Enumerator enumerator = this.DataSheet.Characters.AvailableCharacters.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							DataCharacter dataCharacter = enumerator.Current;
							rewards.Add(new SingleReward("character", dataCharacter.identifier));
						}
					}
				}
				else if (rewards[i].rewardValue == "RI_ALL")
				{
					rewards.RemoveAt(i);
					using (List<DataRide>.Enumerator enumerator = this.DataSheet.Rides.AvailableRides.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							DataRide dataRide = enumerator.Current;
							rewards.Add(new SingleReward("ride", dataRide.identifier));
						}
					}
				}
				else
				{
					i++;
				}
			}
		}
		// Deduplicates by rewardValue alone, keeping the first occurrence. A character listed
		// directly and again through CH_ALL appears once, and rewards of different types that
		// share a value also collapse.
		HashSet<string> seenValues = new HashSet<string>();
		int j = 0;
		while (j < rewards.Count)
		{
			if (seenValues.Contains(rewards[j].rewardValue))
			{
				rewards.RemoveAt(j);
			}
			else
			{
				seenValues.Add(rewards[j].rewardValue);
				j++;
			}
		}
		cache.Add(identifier, rewards);
		return rewards;
	}

	/// <summary>
	/// Searches the unexpanded list, so CH_ALL and RI_ALL match only as literal values.
	/// </summary>
	public bool RewardIsInRewardKey(string rewardKey, string identifier)
	{
		List<SingleReward> singleRewardCollectionById = this.GetSingleRewardCollectionById(rewardKey, false);
		for (int i = 0; i < singleRewardCollectionById.Count; i++)
		{
			SingleReward singleReward = singleRewardCollectionById[i];
			if (singleReward == null)
			{
				continue;
			}
			if (singleReward.rewardValue == identifier)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Counts stars from the first requirement and stops at the first one missed. With requirements
	/// [100, 60, 30] and a value of 50, the first two pass and the third fails, giving 2 stars.
	/// </summary>
	public int GetStarsRewarded(GameMode levelType, float value)
	{
		long[] requirements = null;
		if (levelType == GameMode.Normal)
		{
			// Only Normal and UserCreated get a requirement array; any other mode leaves it null
			// and earns no stars.
			requirements = this.DataSheet.Levels.GetStarScoreRequirements(this.PlayerData.selectedLevelIndex);
		}
		if (levelType == GameMode.UserCreated)
		{
			requirements = this.DataSheet.Settings.GetUCLStarRequirements();
		}
		int stars;
		for (stars = 0; requirements != null && stars < requirements.Length; stars++)
		{
			if (!this.CheckStarAwarded(levelType, value, requirements[stars]))
			{
				break;
			}
		}
		return stars;
	}

	private bool CheckStarAwarded(GameMode levelType, float value, long requirement)
	{
		// For Normal and UserCreated, a star is earned when the value is at or below the
		// requirement, so a lower value is better.
		return ((levelType != GameMode.Normal && levelType != GameMode.UserCreated) || value <= requirement) && (levelType == GameMode.Normal || levelType == GameMode.UserCreated || value >= requirement);
	}

	/// <summary>
	/// Each star number reads its own reward row's XP; star numbers outside 1 to 3 give 0.
	/// </summary>
	public ObscuredInt GetSingleXPRewardForStar(int starNumber, GameMode levelType)
	{
		string levelTypeStringFormat = this.GetLevelTypeStringFormat(levelType);
		if (starNumber == 1)
		{
			string id = string.Format(levelTypeStringFormat, "1");
			DataReward rewardData = this.DataSheet.General.GetById(id).rewardData;
			return rewardData.xpAmount;
		}
		if (starNumber == 2)
		{
			string id2 = string.Format(levelTypeStringFormat, "2");
			DataReward rewardData2 = this.DataSheet.General.GetById(id2).rewardData;
			return rewardData2.xpAmount;
		}
		if (starNumber != 3)
		{
			return 0;
		}
		string id3 = string.Format(levelTypeStringFormat, "3");
		DataReward rewardData3 = this.DataSheet.General.GetById(id3).rewardData;
		return rewardData3.xpAmount;
	}

	public ObscuredInt GetTotalXPRewardForStars(int starCount, GameMode levelType)
	{
		// Daily challenges earn no star XP, whatever the star count.
		if (levelType == GameMode.DailyChallenge)
		{
			return 0;
		}
		string levelTypeStringFormat = this.GetLevelTypeStringFormat(levelType);
		ObscuredInt total = 0;
		// Each star adds its own row, and counts above 3 stop at three rows; 2 stars in Bonus sum
		// bonus_star1_reward and bonus_star2_reward.
		if (starCount > 0)
		{
			string id = string.Format(levelTypeStringFormat, "1");
			DataReward rewardData = this.DataSheet.General.GetById(id).rewardData;
			total += rewardData.xpAmount;
		}
		if (starCount > 1)
		{
			string id2 = string.Format(levelTypeStringFormat, "2");
			DataReward rewardData2 = this.DataSheet.General.GetById(id2).rewardData;
			total += rewardData2.xpAmount;
		}
		if (starCount > 2)
		{
			string id3 = string.Format(levelTypeStringFormat, "3");
			DataReward rewardData3 = this.DataSheet.General.GetById(id3).rewardData;
			total += rewardData3.xpAmount;
		}
		return total;
	}

	public ObscuredInt GetTotalGoldRewardForStars(int starCount, GameMode levelType)
	{
		// Unlike XP, gold has no DailyChallenge exception; that mode uses the fallback
		// "level_star{0}_reward" rows.
		string levelTypeStringFormat = this.GetLevelTypeStringFormat(levelType);
		ObscuredInt total = 0;
		if (starCount > 0)
		{
			string id = string.Format(levelTypeStringFormat, "1");
			DataReward rewardData = this.DataSheet.General.GetById(id).rewardData;
			total += rewardData.goldAmount;
		}
		if (starCount > 1)
		{
			string id2 = string.Format(levelTypeStringFormat, "2");
			DataReward rewardData2 = this.DataSheet.General.GetById(id2).rewardData;
			total += rewardData2.goldAmount;
		}
		if (starCount > 2)
		{
			string id3 = string.Format(levelTypeStringFormat, "3");
			DataReward rewardData3 = this.DataSheet.General.GetById(id3).rewardData;
			total += rewardData3.goldAmount;
		}
		return total;
	}

	/// <summary>
	/// Returns -1 when the row or its reward data is missing, otherwise the reward's ticket amount.
	/// </summary>
	public int GetTicketCostByIdentifier(string identifier)
	{
		DataGeneral dataGeneral = this.GetById(identifier);
		if (dataGeneral == null)
		{
			return -1;
		}
		if (dataGeneral.rewardData == null)
		{
			return -1;
		}
		int ticketAmount = dataGeneral.rewardData.ticketAmount;
		return ticketAmount;
	}

	public string GetLevelTypeStringFormat(GameMode levelType)
	{
		// Normal and Multiplayer share the level rows, Bonus and UserCreated have their own, and
		// every other mode falls back to the level rows.
		return (levelType != GameMode.Normal && levelType != GameMode.Multiplayer) ? ((levelType != GameMode.Bonus) ? ((levelType != GameMode.UserCreated) ? "level_star{0}_reward" : "ugc_level_star{0}_reward") : "bonus_star{0}_reward") : "level_star{0}_reward";
	}
}
