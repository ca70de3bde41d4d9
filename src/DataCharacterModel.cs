/*
 * A character-specific front to the generic selectable model: each member forwards to a base
 * member, supplying the player's character unlocks or the level's recommended stats where the base
 * needs them.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DataCharacterModel : DataSelectableModel<DataCharacter>
{
	public DataCharacterModel()
	{
	}

	public DataCharacterModel(List<DataCharacter> data) : base(data)
	{
	}

	public List<DataCharacter> AvailableCharacters
	{
		get
		{
			return this.Available;
		}
	}

	public DataCharacter GetCharacterByIdentifier(string identifier)
	{
		return this.GetByIdentifier(identifier);
	}

	public List<DataCharacter> GetCharactersByIAP(string iap)
	{
		return this.GetByIAP(iap);
	}

	public string GetNextLockedCharacterIdentifierForChest()
	{
		return this.GetNextLockedForChest(this.PlayerData.CharacterUnlocks);
	}

	/// <summary>
	/// levelIndex serves as the id for all three recommended-stat lookups, which are passed in
	/// balance, boost, special order, the order of the character's stats.
	/// </summary>
	public bool CheckRecommendedStats(string identifier, int levelIndex, bool includeUpgrades)
	{
		DataLevelModel levels = GameController.DataSheet.Levels;
		return this.CheckRecommendedStats(this.PlayerData.CharacterUnlocks, identifier, includeUpgrades, levels.GetRecommendedBalanceById(levelIndex), levels.GetRecommendedBoostById(levelIndex), levels.GetRecommendedSpecialById(levelIndex));
	}
}
