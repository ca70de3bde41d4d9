using System;
using System.Collections.Generic;

/// <summary>
/// Campaign levels; a level is found by its id, which the player data keeps as selectedLevelIndex.
/// </summary>
[Serializable]
public class DataLevelModel
{
	public List<DataLevel> levels = new List<DataLevel>();

	public DataLevelModel()
	{
	}

	public DataLevelModel(List<DataLevel> levels)
	{
		this.levels = levels;
	}

	public DataLevel GetLevelById(int id)
	{
		for (int i = 0; i < this.levels.Count; i++)
		{
			if (this.levels[i].id == id)
			{
				return this.levels[i];
			}
		}
		return null;
	}

	public long[] GetStarScoreRequirements(int id)
	{
		DataLevel level = this.GetLevelById(id);
		return level == null || level.starTimes == null ? new long[0] : level.starTimes;
	}

	/// <summary>
	/// One star for each star time the run is at or under; a time of 0 or less is no run.
	/// </summary>
	public int GetLevelStarCountByTime(int id, float time)
	{
		if (time <= 0f)
		{
			return 0;
		}
		long[] requirements = this.GetStarScoreRequirements(id);
		int stars = 0;
		for (int i = 0; i < requirements.Length; i++)
		{
			if (time <= requirements[i])
			{
				stars++;
			}
		}
		return stars;
	}

	public int GetTicketsToPlayById(int id)
	{
		DataLevel level = this.GetLevelById(id);
		return level == null ? 0 : level.ticketsToPlay;
	}

	public int GetRequiredLevel(int id)
	{
		DataLevel level = this.GetLevelById(id);
		return level == null ? 0 : level.levelsToPlay;
	}

	public string GetLevelName(int id)
	{
		DataLevel level = this.GetLevelById(id);
		return level == null || level.levelName == null ? string.Empty : level.levelName;
	}

	/// <summary>
	/// The world of a level; 1 for an unknown level.
	/// </summary>
	public int GetWorldIndexForLevelIndex(int id)
	{
		DataLevel level = this.GetLevelById(id);
		return level == null ? 1 : level.worldId;
	}

	public int GetLevelCountForWorld(int worldId)
	{
		return this.levels.FindAll((DataLevel l) => l.worldId == worldId).Count;
	}

	/// <summary>
	/// The stars a world holds: each of its levels gives one per star time.
	/// </summary>
	public int GetTotalStarsForWorld(int worldId)
	{
		int stars = 0;
		for (int i = 0; i < this.levels.Count; i++)
		{
			if (this.levels[i].worldId == worldId && this.levels[i].starTimes != null)
			{
				stars += this.levels[i].starTimes.Length;
			}
		}
		return stars;
	}

	public string GetRecommendedRideById(int id)
	{
		DataLevel level = this.GetLevelById(id);
		return level == null ? string.Empty : level.recommendedRide;
	}

	public string GetRecommendedCharacterById(int id)
	{
		DataLevel level = this.GetLevelById(id);
		return level == null ? string.Empty : level.recommendedCharacter;
	}

	public string GetRecommendedMaleCharacterById(int id)
	{
		DataLevel level = this.GetLevelById(id);
		return level == null ? string.Empty : level.recommendedMaleCharacter;
	}

	public string GetRecommendedFemaleCharacterById(int id)
	{
		DataLevel level = this.GetLevelById(id);
		return level == null ? string.Empty : level.recommendedFemaleCharacter;
	}

	public int GetRecommendedBalanceById(int id)
	{
		DataLevel level = this.GetLevelById(id);
		return level == null ? 0 : level.recommendedBalance;
	}

	public int GetRecommendedBoostById(int id)
	{
		DataLevel level = this.GetLevelById(id);
		return level == null ? 0 : level.recommendedBoost;
	}

	public int GetRecommendedSpecialById(int id)
	{
		DataLevel level = this.GetLevelById(id);
		return level == null ? 0 : level.recommendedSpecial;
	}

	public int GetRecommendedAccelerationById(int id)
	{
		DataLevel level = this.GetLevelById(id);
		return level == null ? 0 : level.recommendedAcceleration;
	}

	public int GetRecommendedSpeedById(int id)
	{
		DataLevel level = this.GetLevelById(id);
		return level == null ? 0 : level.recommendedSpeed;
	}

	public int GetRecommendedStrengthById(int id)
	{
		DataLevel level = this.GetLevelById(id);
		return level == null ? 0 : level.recommendedStrength;
	}

	/// <summary>
	/// The ghost rides as the player's gender: a female player races a female ghost.
	/// </summary>
	public string GetGhostCharacterIdForLevelBasedOnGender(int id)
	{
		DataLevel level = this.GetLevelById(id);
		if (level == null)
		{
			return string.Empty;
		}
		bool isFemale = GameController.PlayerData.CharacterSkinSelections.GetSelectedGender() == Sex.Female;
		return isFemale ? level.ghostFemaleCharacter : level.ghostMaleCharacter;
	}

	public string GetGhostRideIdForLevel(int id)
	{
		DataLevel level = this.GetLevelById(id);
		return level == null ? string.Empty : level.ghostRide;
	}
}
