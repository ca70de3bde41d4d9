using System;
using System.Collections.Generic;

[Serializable]
public class DataCharacterModel
{
	public List<DataCharacter> data = new List<DataCharacter>();

	public DataCharacterModel()
	{
	}

	public DataCharacterModel(List<DataCharacter> data)
	{
		this.data = data;
	}

	private PlayerData PlayerData
	{
		get
		{
			return GameController.PlayerData;
		}
	}

	public DataCharacter First
	{
		get
		{
			return this.data.Count > 0 ? this.data[0] : null;
		}
	}

	public List<DataCharacter> AvailableCharacters
	{
		get
		{
			return this.data.FindAll((DataCharacter c) => c.available);
		}
	}

	public DataCharacter GetCharacterByIdentifier(string identifier)
	{
		for (int i = 0; i < this.data.Count; i++)
		{
			if ((string)this.data[i].identifier == identifier)
			{
				return this.data[i];
			}
		}
		return null;
	}

	/// <summary>
	/// A character that costs nothing and is sold by no IAP is owned from the start.
	/// </summary>
	public List<DataCharacter> GetUnlockedByDefault()
	{
		return this.data.FindAll((DataCharacter c) => c.available && c.diamondCost == 0 && c.goldCost == 0 && string.IsNullOrEmpty(c.iap));
	}

	public List<DataCharacter> GetCharactersByIAP(string iap)
	{
		return this.data.FindAll((DataCharacter c) => !string.IsNullOrEmpty(c.iap) && (string)c.iap == iap);
	}

	/// <summary>
	/// The first available character, in sheet order, that chests may give and the player lacks;
	/// empty when there is none left.
	/// </summary>
	public string GetNextLockedCharacterIdentifierForChest()
	{
		for (int i = 0; i < this.data.Count; i++)
		{
			DataCharacter character = this.data[i];
			if (character.available && !character.excludeReward && this.PlayerData.CharacterUnlocks.GetCharacterById(character.identifier) == null)
			{
				return character.identifier;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// True when every stat of the character reaches the level's recommendation; with
	/// includeUpgrades the player's bought upgrades count, otherwise only the starting stats.
	/// </summary>
	public bool CheckRecommendedStats(string identifier, int levelIndex, bool includeUpgrades)
	{
		DataCharacter character = this.GetCharacterByIdentifier(identifier);
		if (character == null)
		{
			return false;
		}
		DataLevelModel levels = GameController.DataSheet.Levels;
		PlayerCharacterUnlockModel unlocks = this.PlayerData.CharacterUnlocks;
		int statOne = includeUpgrades ? unlocks.GetCurrentStatLevel(identifier, 1) : (int)character.startingStatOne;
		int statTwo = includeUpgrades ? unlocks.GetCurrentStatLevel(identifier, 2) : (int)character.startingStatTwo;
		int statThree = includeUpgrades ? unlocks.GetCurrentStatLevel(identifier, 3) : (int)character.startingStatThree;
		return statOne >= levels.GetRecommendedBalanceById(levelIndex) && statTwo >= levels.GetRecommendedBoostById(levelIndex) && statThree >= levels.GetRecommendedSpecialById(levelIndex);
	}
}
