using System;
using System.Collections.Generic;

[Serializable]
public class DataAchievementModel
{
	public List<DataAchievement> data = new List<DataAchievement>();

	public DataAchievementModel()
	{
	}

	public DataAchievementModel(List<DataAchievement> data)
	{
		this.data = data;
	}

	public DataAchievement GetById(int id)
	{
		for (int i = 0; i < this.data.Count; i++)
		{
			if (this.data[i].id == id)
			{
				return this.data[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The platform's achievement id, or an empty string for an unknown mission.
	/// </summary>
	public string GetSocialIdentifierById(int id)
	{
		DataAchievement achievement = this.GetById(id);
		return achievement == null ? string.Empty : achievement.socialIdentifier;
	}
}
