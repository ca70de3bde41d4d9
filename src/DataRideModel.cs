/*
 * Gives the rides tab its ride-specific look-ups by passing the player's ride unlocks and a
 * level's recommendations to the shared DataSelectableModel methods.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DataRideModel : DataSelectableModel<DataRide>
{
	public DataRideModel()
	{
	}

	public DataRideModel(List<DataRide> data) : base(data)
	{
	}

	public List<DataRide> AvailableRides
	{
		get
		{
			return this.Available;
		}
	}

	public DataRide GetRideByIdentifier(string identifier)
	{
		return this.GetByIdentifier(identifier);
	}

	public List<DataRide> GetRidesByIAP(string iap)
	{
		return this.GetByIAP(iap);
	}

	public string GetNextLockedRideIdentifierForChestReward()
	{
		return this.GetNextLockedForChest(this.PlayerData.RideUnlocks);
	}

	public bool CheckRecommendedStats(string identifier, int levelIndex, bool includeUpgrades)
	{
		DataLevelModel levels = GameController.DataSheet.Levels;
		// The level's recommended acceleration, speed and strength are checked as the ride's stats
		// one, two and three; an unknown level yields 0 for each.
		return this.CheckRecommendedStats(this.PlayerData.RideUnlocks, identifier, includeUpgrades, levels.GetRecommendedAccelerationById(levelIndex), levels.GetRecommendedSpeedById(levelIndex), levels.GetRecommendedStrengthById(levelIndex));
	}
}
