using System;
using System.Collections.Generic;

[Serializable]
public class DataStatUpgradeModel
{
	public List<DataStatUpgrade> data = new List<DataStatUpgrade>();

	public DataStatUpgradeModel()
	{
	}

	public DataStatUpgradeModel(List<DataStatUpgrade> data)
	{
		this.data = data;
	}

	/// <summary>
	/// The row of an upgrade step, or null past the last step.
	/// </summary>
	public DataStatUpgrade GetStatUpgradeForLevel(int level)
	{
		for (int i = 0; i < this.data.Count; i++)
		{
			if (this.data[i].upgradeStep == level)
			{
				return this.data[i];
			}
		}
		return null;
	}

	/// <summary>
	/// True when that stat's step can be had for watching a video.
	/// </summary>
	public bool IsFreeUpgrade(int level, int statNumber, bool isCharacter)
	{
		DataStatUpgrade upgrade = this.GetStatUpgradeForLevel(level);
		if (upgrade == null)
		{
			return false;
		}
		DataStatUpgrade.StatEffect statEffect = upgrade.GetStatEffect(isCharacter, statNumber);
		return statEffect != null && statEffect.isAdVideo;
	}

	/// <summary>
	/// 0 when the step does not exist; buying checks for the step itself.
	/// </summary>
	public int GetGoldCostForUpgrade(int level)
	{
		DataStatUpgrade upgrade = this.GetStatUpgradeForLevel(level);
		return upgrade == null ? 0 : (int)upgrade.goldCost;
	}

	public int GetDiamondCostForUpgrade(int level)
	{
		DataStatUpgrade upgrade = this.GetStatUpgradeForLevel(level);
		return upgrade == null ? 0 : (int)upgrade.diamondCost;
	}
}
