/*
 * Sorts chest reward rows into one pool per chest type and builds a reward for a given chest.
 * Constructors hand the rows to InitChests, which files each row under every chest type whose
 * chance field is nonzero, and the draw methods call it again until a nonempty list has been
 * split. GenerateRandomChestRewards asks the settings sheet how many rewards a chest gives. It
 * fills that many distinct rows with weighted draws from GetRandomChestRow for Time, Race and
 * Bronze chests, or the next locked character or ride for Silver and Gold. If nothing was
 * gathered, it falls back to a single gold row.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[Serializable]
public class DataChestModel
{
	public List<DataChestRewardRow> data;

	/// <summary>
	/// A row can sit in several pools at once. Only these five keys exist, so indexing with any
	/// other ChestType throws KeyNotFoundException.
	/// </summary>
	private Dictionary<ChestType, List<DataChestRewardRow>> chestRewards = new Dictionary<ChestType, List<DataChestRewardRow>>()
	{
		{
			ChestType.Time,
			new List<DataChestRewardRow>()
		},
		{
			ChestType.Race,
			new List<DataChestRewardRow>()
		},
		{
			ChestType.Bronze,
			new List<DataChestRewardRow>()
		},
		{
			ChestType.Silver,
			new List<DataChestRewardRow>()
		},
		{
			ChestType.Gold,
			new List<DataChestRewardRow>()
		}
	};

	/// <summary>
	/// Set only once a nonempty list has been split, so a model built empty is split on first use
	/// after data is assigned through the public field.
	/// </summary>
	private bool didInitChests;

	public DataChestModel()
	{
		this.data = new List<DataChestRewardRow>();
		this.InitChests();
	}

	public DataChestModel(List<DataChestRewardRow> data)
	{
		this.data = new List<DataChestRewardRow>();
		this.data = data;
		this.InitChests();
	}

	private ParsedDataSheet DataSheet
	{
		get
		{
			return GameController.DataSheet;
		}
	}

	private void InitChests()
	{
		if (this.didInitChests)
		{
			return;
		}
		// Leaving the flag false here is what lets a later draw retry the split.
		if (this.data == null || this.data.Count == 0)
		{
			return;
		}
		this.didInitChests = true;
		for (int i = 0; i < this.data.Count; i++)
		{
			if (this.data[i].chanceTime != 0)
			{
				this.chestRewards[ChestType.Time].Add(this.data[i]);
			}
			if (this.data[i].chanceRace != 0)
			{
				this.chestRewards[ChestType.Race].Add(this.data[i]);
			}
			if (this.data[i].chanceBronze != 0)
			{
				this.chestRewards[ChestType.Bronze].Add(this.data[i]);
			}
			if (this.data[i].chanceSilver != 0)
			{
				this.chestRewards[ChestType.Silver].Add(this.data[i]);
			}
			if (this.data[i].chanceGold != 0)
			{
				this.chestRewards[ChestType.Gold].Add(this.data[i]);
			}
		}
	}

	public DataReward GenerateRandomChestRewards(ChestType chestType)
	{
		if (!this.didInitChests)
		{
			this.InitChests();
		}
		if (this.data == null || this.data.Count == 0)
		{
			return new DataReward();
		}
		int chestRewardCount = this.DataSheet.Settings.GetChestRewardCount(chestType);
		List<DataChestRewardRow> rows = new List<DataChestRewardRow>(chestRewardCount);
		// Duplicate or null draws add nothing, so tries are capped at five per wanted reward. For
		// example, a count of 3 allows 15 tries, and a pool with only two distinct rows ends with
		// two.
		int attemptsLeft = chestRewardCount * 5;
		while (rows.Count != chestRewardCount && attemptsLeft > 0)
		{
			DataChestRewardRow dataChestRewardRow = null;
			switch (chestType)
			{
			case ChestType.Time:
			case ChestType.Race:
			case ChestType.Bronze:
				dataChestRewardRow = this.GetRandomChestRow(chestType);
				break;
			case ChestType.Silver:
				// Silver and Gold ignore the pools and build a fresh row of amount 1 on each try;
				// Contains then decides, by the row type's equality, whether it counts as new.
				dataChestRewardRow = new DataChestRewardRow(this.DataSheet.Characters.GetNextLockedCharacterIdentifierForChest(), 1);
				break;
			case ChestType.Gold:
				dataChestRewardRow = new DataChestRewardRow(this.DataSheet.Rides.GetNextLockedRideIdentifierForChestReward(), 1);
				break;
			}
			if (dataChestRewardRow != null && !rows.Contains(dataChestRewardRow))
			{
				rows.Add(dataChestRewardRow);
			}
			attemptsLeft--;
		}
		// When no row was gathered, the gold amount comes from settings and falls back to 1 if the
		// value is missing, not a number or not positive. For example, "50" gives 50 gold and "-5"
		// gives 1.
		if (rows.Count == 0)
		{
			int goldAmount = 1;
			int parsedAmount = 0;
			string value = GameController.DataSheet.Settings.Get("chest_duplicate_gold_compensation");
			if (!string.IsNullOrEmpty(value))
			{
				if (int.TryParse(value, out parsedAmount) && parsedAmount > 0)
				{
					goldAmount = parsedAmount;
				}
			}
			rows.Add(new DataChestRewardRow("gold", goldAmount));
		}
		return new DataReward(rows);
	}

	/// <summary>
	/// Weighted pick: it sums the pool's chances, rolls once, then walks a running sum until it
	/// passes the roll. With chances 10, 30 and 60, a roll of 35 passes at 40 and returns the
	/// second row. It returns null for an empty pool, or when no running sum ever exceeds the roll.
	/// </summary>
	public DataChestRewardRow GetRandomChestRow(ChestType chestType)
	{
		if (!this.didInitChests)
		{
			this.InitChests();
		}
		List<DataChestRewardRow> rows = this.chestRewards[chestType];
		if (rows == null || rows.Count == 0)
		{
			Debug.LogError("Chest not found!");
			return null;
		}
		int chanceSum = 0;
		int i;
		for (i = 0; i < rows.Count; i++)
		{
			chanceSum += rows[i].GetChanceForType(chestType);
		}
		// The int overload excludes the upper bound, so the roll lies in 0 to chanceSum - 1.
		int roll = UnityEngine.Random.Range(0, chanceSum);
		chanceSum = 0;
		i = 0;
		while (i < rows.Count)
		{
			chanceSum += rows[i].GetChanceForType(chestType);
			if (chanceSum > roll)
			{
				return rows[i];
			}
			i++;
		}
		return null;
	}
}
