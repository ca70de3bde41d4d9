/*
 * Looks up destructible objects by identifier through a cache filled in the data constructor. It
 * returns each object's score and breaking strength, with 0 for unknown identifiers. The destroy
 * text is a translation keyed directly by the identifier. The index lookup gives the object's list
 * position.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class DataDestructableModel
{
	public List<DataDestructable> destructables = new List<DataDestructable>();

	private Dictionary<string, DataDestructable> cachedDestructablesDict = new Dictionary<string, DataDestructable>();

	public DataDestructableModel()
	{
	}

	/// <summary>
	/// Dictionary.Add throws on a repeated identifier, so the list must hold unique identifiers.
	/// </summary>
	public DataDestructableModel(List<DataDestructable> data)
	{
		this.cachedDestructablesDict.Clear();
		this.destructables = data;
		foreach (DataDestructable dataDestructable in data)
		{
			this.cachedDestructablesDict.Add(dataDestructable.identifier, dataDestructable);
		}
	}

	/// <summary>
	/// Misses fall back to a linear scan, and the first match is cached; returns null when nothing
	/// matches.
	/// </summary>
	private DataDestructable GetDestructableById(string id)
	{
		DataDestructable result = null;
		if (!this.cachedDestructablesDict.TryGetValue(id, out result))
		{
			for (int i = 0; i < this.destructables.Count; i++)
			{
				DataDestructable dataDestructable = this.destructables[i];
				if (dataDestructable.identifier == id)
				{
					this.cachedDestructablesDict.Add(dataDestructable.identifier, dataDestructable);
					result = dataDestructable;
					break;
				}
			}
		}
		return result;
	}

	public ObscuredInt GetScoreById(string identifier)
	{
		DataDestructable destructableById = this.GetDestructableById(identifier);
		if (destructableById != null)
		{
			return destructableById.score;
		}
		return 0;
	}

	public string GetDestroyTextById(string identifier)
	{
		return TSLocalization.GetTranslation(identifier, false);
	}

	public ObscuredInt GetStrengthById(string identifier)
	{
		DataDestructable destructableById = this.GetDestructableById(identifier);
		if (destructableById != null)
		{
			return destructableById.strengthToBreak;
		}
		return 0;
	}

	/// <summary>
	/// Scans the list without the cache, since the cache stores no positions; -1 when absent,
	/// converted implicitly to ObscuredInt.
	/// </summary>
	public ObscuredInt GetDestructableIndexById(string identifier)
	{
		for (int i = 0; i < this.destructables.Count; i++)
		{
			if (this.destructables[i].identifier == identifier)
			{
				return i;
			}
		}
		return -1;
	}
}
