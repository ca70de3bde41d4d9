/*
 * Holds the powerup rows of the data sheet, looked up by identifier or drawn at random without
 * repeats.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DataPowerupModel
{
	public List<DataPowerup> data = new List<DataPowerup>();

	public DataPowerupModel()
	{
	}

	public DataPowerupModel(List<DataPowerup> data)
	{
		this.data = data;
	}

	public DataPowerup GetPowerupByIdentifier(string identifier)
	{
		for (int i = 0; i < this.data.Count; i++)
		{
			if (this.data[i].identifier == identifier)
			{
				return this.data[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Up to count different powerups in random order.
	/// </summary>
	public List<DataPowerup> GetUniqueRandomPowerups(int count)
	{
		// Draws from a copy so data keeps all its rows; removing each pick prevents duplicates,
		// and asking for 5 of 3 rows yields all 3.
		List<DataPowerup> pool = new List<DataPowerup>(this.data);
		List<DataPowerup> result = new List<DataPowerup>();
		while (result.Count < count && pool.Count > 0)
		{
			int index = UnityEngine.Random.Range(0, pool.Count);
			result.Add(pool[index]);
			pool.RemoveAt(index);
		}
		return result;
	}
}
