using System;
using System.Collections.Generic;

/// <summary>
/// The rows of the characters or the rides tab, with the look-ups both models share.
/// </summary>
[Serializable]
public abstract class DataSelectableModel<T> where T : DataSelectable
{
	public List<T> data = new List<T>();

	protected DataSelectableModel()
	{
	}

	protected DataSelectableModel(List<T> data)
	{
		this.data = data;
	}

	protected PlayerData PlayerData
	{
		get
		{
			return GameController.PlayerData;
		}
	}

	public T First
	{
		get
		{
			return this.data.Count > 0 ? this.data[0] : null;
		}
	}

	protected List<T> Available
	{
		get
		{
			return this.data.FindAll((T r) => r.available);
		}
	}

	protected T GetByIdentifier(string identifier)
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
	/// A row that costs nothing and is sold by no IAP is owned from the start.
	/// </summary>
	public List<T> GetUnlockedByDefault()
	{
		return this.data.FindAll((T r) => r.available && r.diamondCost == 0 && r.goldCost == 0 && string.IsNullOrEmpty(r.iap));
	}

	protected List<T> GetByIAP(string iap)
	{
		return this.data.FindAll((T r) => !string.IsNullOrEmpty(r.iap) && (string)r.iap == iap);
	}

	/// <summary>
	/// The first available row, in sheet order, that chests may give and the player lacks;
	/// empty when there is none left.
	/// </summary>
	protected string GetNextLockedForChest<TUnlock>(PlayerSelectableUnlockModel<TUnlock> unlocks) where TUnlock : PlayerSelectableUnlock, new()
	{
		for (int i = 0; i < this.data.Count; i++)
		{
			T row = this.data[i];
			if (row.available && !row.excludeReward && !unlocks.HasUnlocked(row.identifier))
			{
				return row.identifier;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// True when every stat of the row reaches the level's recommendation (in stat order); with
	/// includeUpgrades the player's bought upgrades count, otherwise only the starting stats.
	/// </summary>
	protected bool CheckRecommendedStats<TUnlock>(PlayerSelectableUnlockModel<TUnlock> unlocks, string identifier, bool includeUpgrades, int one, int two, int three) where TUnlock : PlayerSelectableUnlock, new()
	{
		T row = this.GetByIdentifier(identifier);
		if (row == null)
		{
			return false;
		}
		int statOne = includeUpgrades ? unlocks.GetCurrentStatLevel(identifier, 1) : (int)row.startingStatOne;
		int statTwo = includeUpgrades ? unlocks.GetCurrentStatLevel(identifier, 2) : (int)row.startingStatTwo;
		int statThree = includeUpgrades ? unlocks.GetCurrentStatLevel(identifier, 3) : (int)row.startingStatThree;
		return statOne >= one && statTwo >= two && statThree >= three;
	}
}
