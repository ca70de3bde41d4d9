using System;
using System.Collections.Generic;

[Serializable]
public class DataUserLevelModel
{
	public List<DataUserLevel> data = new List<DataUserLevel>();

	public DataUserLevelModel()
	{
	}

	public DataUserLevelModel(List<DataUserLevel> data)
	{
		this.data = data;
		this.data.Sort((DataUserLevel a, DataUserLevel b) => ((int)a.level).CompareTo((int)b.level));
	}

	public int MaximumLevel
	{
		get
		{
			return this.data.Count > 0 ? (int)this.data[this.data.Count - 1].level : 1;
		}
	}

	public int MaximumLevelXP
	{
		get
		{
			return this.data.Count > 0 ? (int)this.data[this.data.Count - 1].requiredXp : 0;
		}
	}

	/// <summary>
	/// The highest level whose required XP is reached; the first level below every requirement.
	/// </summary>
	public DataUserLevel GetUserLevelByXP(int xp)
	{
		if (this.data.Count == 0)
		{
			return new DataUserLevel { level = 1 };
		}
		DataUserLevel result = this.data[0];
		for (int i = 1; i < this.data.Count; i++)
		{
			if (xp >= this.data[i].requiredXp)
			{
				result = this.data[i];
			}
		}
		return result;
	}

	/// <summary>
	/// Progress from the current level to the next, 0 to 1; 1 at the maximum level.
	/// </summary>
	public float GetNextLevelProgressByXP(int xp)
	{
		DataUserLevel current = this.GetUserLevelByXP(xp);
		int index = this.data.IndexOf(current);
		if (index < 0 || index + 1 >= this.data.Count)
		{
			return 1f;
		}
		int from = current.requiredXp;
		int to = this.data[index + 1].requiredXp;
		if (to <= from)
		{
			return 1f;
		}
		return UnityEngine.Mathf.Clamp01((float)(xp - from) / (to - from));
	}
}
