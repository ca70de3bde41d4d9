using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

[Serializable]
public class DataSettingModel
{
	public List<DataSetting> data = new List<DataSetting>();

	public DataSettingModel()
	{
	}

	public DataSettingModel(List<DataSetting> data)
	{
		this.data = data;
	}

	/// <summary>
	/// The raw text of a setting, or an empty string when the sheet lacks the key.
	/// </summary>
	public string Get(string key)
	{
		for (int i = 0; i < this.data.Count; i++)
		{
			if (this.data[i].key == key)
			{
				return this.data[i].value ?? string.Empty;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// 0 when the key is missing or not a number.
	/// </summary>
	public int GetInt(string key)
	{
		int result;
		return int.TryParse(this.Get(key).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
	}

	/// <summary>
	/// "true" (any case) and "1" are true; anything else, or a missing key, is false.
	/// </summary>
	public bool GetBool(string key)
	{
		string value = this.Get(key).Trim();
		return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Reads chest_{type}_reward_count, e.g. chest_bronze_reward_count; at least 1.
	/// </summary>
	public int GetChestRewardCount(ChestType chestType)
	{
		int count = this.GetInt("chest_" + chestType.ToString().ToLowerInvariant() + "_reward_count");
		return count > 0 ? count : 1;
	}

	/// <summary>
	/// The star times of a level made in the level creator, from ugc_star_requirements.
	/// </summary>
	public long[] GetUCLStarRequirements()
	{
		List<string> parts = this.GetCommaSeparated("ugc_star_requirements");
		List<long> result = new List<long>();
		for (int i = 0; i < parts.Count; i++)
		{
			long value;
			if (long.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				result.Add(value);
			}
		}
		return result.ToArray();
	}

	public string GetRandomOverrideGhostCharacter()
	{
		return this.GetRandomInCommaSeparatedString("ghost_override_characters");
	}

	public string GetRandomOverrideGhostRide()
	{
		return this.GetRandomInCommaSeparatedString("ghost_override_rides");
	}

	/// <summary>
	/// The number at index in a comma separated setting; -1 past the end or when it is no number.
	/// </summary>
	public int GetNumberInCommaSeparatedString(string key, int index)
	{
		List<string> parts = this.GetCommaSeparated(key);
		int result;
		if (index < 0 || index >= parts.Count || !int.TryParse(parts[index], NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
		{
			return -1;
		}
		return result;
	}

	/// <summary>
	/// The promo at index in promo_order (names of PromoType); Unkown past the end.
	/// </summary>
	public PromoType GetPromotypeForIndex(int index)
	{
		return this.GetEnumInCommaSeparatedString("promo_order", index, PromoType.Unkown);
	}

	/// <summary>
	/// The popup at index in results_popup_order (names of ResultsPopupType); None past the end.
	/// </summary>
	public ResultsPopupType GetResultsPopupTypeForIndex(int index)
	{
		return this.GetEnumInCommaSeparatedString("results_popup_order", index, ResultsPopupType.None);
	}

	private T GetEnumInCommaSeparatedString<T>(string key, int index, T fallback) where T : struct
	{
		List<string> parts = this.GetCommaSeparated(key);
		T result;
		if (index < 0 || index >= parts.Count || !Enum.TryParse(parts[index], true, out result))
		{
			return fallback;
		}
		return result;
	}

	private List<string> GetCommaSeparated(string key)
	{
		List<string> result = new List<string>();
		string[] parts = this.Get(key).Split(',');
		for (int i = 0; i < parts.Length; i++)
		{
			string part = parts[i].Trim();
			if (part.Length > 0)
			{
				result.Add(part);
			}
		}
		return result;
	}

	private string GetRandomInCommaSeparatedString(string key)
	{
		List<string> parts = this.GetCommaSeparated(key);
		if (parts.Count == 0)
		{
			return string.Empty;
		}
		return parts[UnityEngine.Random.Range(0, parts.Count)];
	}
}
