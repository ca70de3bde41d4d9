using System;
using System.Collections.Generic;

[Serializable]
public class DataRideModel
{
	public List<DataRide> data = new List<DataRide>();

	public DataRideModel()
	{
	}

	public DataRideModel(List<DataRide> data)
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

	public DataRide First
	{
		get
		{
			return this.data.Count > 0 ? this.data[0] : null;
		}
	}

	public List<DataRide> AvailableRides
	{
		get
		{
			return this.data.FindAll((DataRide r) => r.available);
		}
	}

	public DataRide GetRideByIdentifier(string identifier)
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
	/// A ride that costs nothing and is sold by no IAP is owned from the start.
	/// </summary>
	public List<DataRide> GetUnlockedByDefault()
	{
		return this.data.FindAll((DataRide r) => r.available && r.diamondCost == 0 && r.goldCost == 0 && string.IsNullOrEmpty(r.iap));
	}

	public List<DataRide> GetRidesByIAP(string iap)
	{
		return this.data.FindAll((DataRide r) => !string.IsNullOrEmpty(r.iap) && (string)r.iap == iap);
	}

	/// <summary>
	/// The first available ride, in sheet order, that chests may give and the player lacks;
	/// empty when there is none left.
	/// </summary>
	public string GetNextLockedRideIdentifierForChestReward()
	{
		for (int i = 0; i < this.data.Count; i++)
		{
			DataRide ride = this.data[i];
			if (ride.available && !ride.excludeReward && this.PlayerData.RideUnlocks.GetRideById(ride.identifier) == null)
			{
				return ride.identifier;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// True when every stat of the ride reaches the level's recommendation; with
	/// includeUpgrades the player's bought upgrades count, otherwise only the starting stats.
	/// </summary>
	public bool CheckRecommendedStats(string identifier, int levelIndex, bool includeUpgrades)
	{
		DataRide ride = this.GetRideByIdentifier(identifier);
		if (ride == null)
		{
			return false;
		}
		DataLevelModel levels = GameController.DataSheet.Levels;
		PlayerRideUnlockModel unlocks = this.PlayerData.RideUnlocks;
		int statOne = includeUpgrades ? unlocks.GetCurrentStatLevel(identifier, 1) : (int)ride.startingStatOne;
		int statTwo = includeUpgrades ? unlocks.GetCurrentStatLevel(identifier, 2) : (int)ride.startingStatTwo;
		int statThree = includeUpgrades ? unlocks.GetCurrentStatLevel(identifier, 3) : (int)ride.startingStatThree;
		return statOne >= levels.GetRecommendedAccelerationById(levelIndex) && statTwo >= levels.GetRecommendedSpeedById(levelIndex) && statThree >= levels.GetRecommendedStrengthById(levelIndex);
	}
}
