/*
 * Looks up daily challenge reward rows by league name and rank band. It returns the row's reward
 * with otherPrizes replaced by the female or male prize list, according to the player's selected
 * gender. The diamond lookup reuses the same search and returns -1 when no row matches.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DataDailyChallengeRewardModel
{
	public List<DataDailyChallengeReward> collection = new List<DataDailyChallengeReward>();

	public DataDailyChallengeRewardModel()
	{
	}

	public DataDailyChallengeRewardModel(List<DataDailyChallengeReward> data)
	{
		this.collection = data;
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

	public DataReward GetRewardByRankAndLeague(int rank, DailyChallengeLeague league)
	{
		string leagueString = DataDailyChallengeLeaguesModel.GetLeagueString(league);
		for (int i = 0; i < this.collection.Count; i++)
		{
			DataDailyChallengeReward dataDailyChallengeReward = this.collection[i];
			if (dataDailyChallengeReward == null)
			{
				continue;
			}
			if (dataDailyChallengeReward.league != leagueString)
			{
				continue;
			}
			// A bound of -1 is open: minimum 4 with maximum -1 matches rank 4 and up. The first
			// matching row in list order wins, and the method returns null when none matches.
			if (rank >= dataDailyChallengeReward.minimumRank || dataDailyChallengeReward.minimumRank == -1)
			{
				if (rank <= dataDailyChallengeReward.maximumRank || dataDailyChallengeReward.maximumRank == -1)
				{
					return this.GetRewardObjectBasedOnGender(dataDailyChallengeReward);
				}
			}
		}
		return null;
	}

	public DataReward GetRewardObjectBasedOnGender(DataDailyChallengeReward dcReward)
	{
		// The row's RewardObject itself has its otherPrizes overwritten; any gender other than
		// Female gets the male list.
		DataReward rewardObject = dcReward.RewardObject;
		Sex selectedGender = this.PlayerData.CharacterSkinSelections.GetSelectedGender();
		if (selectedGender == Sex.Female)
		{
			rewardObject.otherPrizes = dcReward.femaleRewards;
		}
		else
		{
			rewardObject.otherPrizes = dcReward.maleRewards;
		}
		return rewardObject;
	}

	public int GetDiamondsByRankAndLeague(int rank, DailyChallengeLeague league)
	{
		DataReward rewardByRankAndLeague = this.GetRewardByRankAndLeague(rank, league);
		if (rewardByRankAndLeague == null)
		{
			return -1;
		}
		return rewardByRankAndLeague.diamondAmount;
	}
}
