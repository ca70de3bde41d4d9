using System;
using System.Collections.Generic;

[Serializable]
public class DataMonthlyLoginModel
{
	public List<DataMonthlyLogin> data = new List<DataMonthlyLogin>();

	public DataMonthlyLoginModel()
	{
	}

	public DataMonthlyLoginModel(List<DataMonthlyLogin> data)
	{
		this.data = data;
	}

	/// <summary>
	/// The reward row of a 1-based day, or null when the sheet has none.
	/// </summary>
	public DataMonthlyLogin GetMonthlyLoginDataForDay(int day)
	{
		for (int i = 0; i < this.data.Count; i++)
		{
			if (this.data[i].day == day)
			{
				return this.data[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The calendar shows the current month, local time.
	/// </summary>
	public int GetDaysInMonth()
	{
		DateTime now = DateTime.Now;
		return DateTime.DaysInMonth(now.Year, now.Month);
	}
}
