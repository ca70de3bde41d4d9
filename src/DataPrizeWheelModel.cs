/*
 * Holds the prize wheels of the data sheet; GetById returns the wheel with that identifier, or
 * null when none matches.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DataPrizeWheelModel
{
	public List<DataPrizeWheel> data = new List<DataPrizeWheel>();

	public DataPrizeWheelModel()
	{
	}

	public DataPrizeWheelModel(List<DataPrizeWheel> data)
	{
		this.data = data;
	}

	public DataPrizeWheel GetById(string identifier)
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
}
