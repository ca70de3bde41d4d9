/*
 * Holds the stunt rows of the data sheet and gives each stunt's score and display text by
 * identifier.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class DataStuntModel
{
	public List<DataStunt> data = new List<DataStunt>();

	public DataStuntModel()
	{
	}

	public DataStuntModel(List<DataStunt> data)
	{
		this.data = data;
	}

	private DataStunt GetById(string identifier)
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

	public string GetStuntTextById(string identifier)
	{
		// The text is the translation of the identifier itself; the stunt row is not read.
		return TSLocalization.GetTranslation(identifier, false);
	}

	public ObscuredInt GetScoreById(string identifier)
	{
		DataStunt stunt = this.GetById(identifier);
		if (stunt != null)
		{
			return stunt.score;
		}
		// An unknown stunt scores 0.
		return 0;
	}
}
