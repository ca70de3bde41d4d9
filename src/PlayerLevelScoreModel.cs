/*
 * Keeps the player's per-level records (best time, score, diamond flag) in a serialized list and
 * answers queries over it. Lookups go through GetById, which caches the last hit and drops records
 * whose fastest time is zero, so those count as absent. Star totals come from stored times through
 * the level data sheet, plus a console star value when it is set. Merge combines two saved copies
 * and keeps the faster time for each level.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using UnityEngine;

#pragma warning disable 0168

[Serializable]
public class PlayerLevelScoreModel
{
	
	public List<PlayerLevelScore> levelScores = new List<PlayerLevelScore>();

	/// <summary>
	/// Cache of the last record GetById returned. A cache hit is returned without rescanning and
	/// without re-checking its time.
	/// </summary>
	private PlayerLevelScore latestRetrieved;
	
	private ParsedDataSheet DataSheet { get { return GameController.DataSheet; }}
	private PlayerData PlayerData { get { return GameController.PlayerData; }}

	/// <summary>
	/// Linear scan by level id that removes matching records with a zero fastest time along the
	/// way. The i-- keeps the next element from being skipped, so a later duplicate with a real
	/// time can still be found. Returns null when nothing usable is found.
	/// </summary>
	private PlayerLevelScore GetById(int levelIdentifier)
	{
		if (latestRetrieved != null && latestRetrieved.levelIdentifier == levelIdentifier)
		{
			return latestRetrieved;
		}

		for (int i = 0; i < levelScores.Count; ++i)
		{
			if (levelScores[i].levelIdentifier == levelIdentifier)
			{
				if (levelScores[i].fastestTime == 0)
				{
					levelScores.RemoveAt(i--);
				}
				else
				{
					latestRetrieved = levelScores[i];

					return levelScores[i];
				}
			}
		}

		return null;
	}

	public ObscuredLong GetLevelHighscoreById(int levelIdentifier)
	{
		PlayerLevelScore data = GetById(levelIdentifier);
		
		if (data == null)
		{
			return 0;
		}
		
		return data.highScore;
	}
	
	public ObscuredFloat GetLevelFastestTimeById(int levelIdentifier)
	{
		PlayerLevelScore data = GetById(levelIdentifier);
		
		if (data == null)
		{
			// A missing record reads as an infinitely slow time, which
			// GetLastUnlockedLevelBasedOnPlayerLevelAndScores treats as not completed.
			return float.MaxValue;
		}
		
		return data.fastestTime;
	}

	public ObscuredBool GetDiamondCollectedById(int levelIdentifier)
	{
		PlayerLevelScore data = GetById(levelIdentifier);
		
		if (data == null)
		{
			return false;
		}
		
		return data.didCollectDiamond;
	}

	public ObscuredInt GetTotalLevelStars()
	{
		ObscuredInt starCount = 0;
		for (int i = 0; i < levelScores.Count; ++i)
		{
			starCount += DataSheet.Levels.GetLevelStarCountByTime(
				levelScores[i].levelIdentifier,
				levelScores[i].fastestTime);
		}

		// A nonzero console value is added here and in GetTotalLevelStarsForLevels, so it shifts
		// both the overall total and the per-world totals.
		if (UphillRushConsoleCommands.StarCountCheatValue != 0)
		{
			starCount += UphillRushConsoleCommands.StarCountCheatValue;
		}

		return starCount;
	}

	/// <summary>
	/// Returns true when the record is created or updated, and false when the stored time is
	/// faster. The diamond flag is only ever set, even for a rejected run. Example: stored 42.0 and
	/// new 40.5 overwrites both time and score; new 45.0 returns false. An equal time overwrites,
	/// and the score always follows the faster run, even when it is lower.
	/// </summary>
	public bool SetLevelScore(ObscuredInt levelIdentifier, ObscuredLong score, ObscuredFloat time, ObscuredBool didCollectDiamond)
	{
		PlayerLevelScore data = GetById(levelIdentifier);
		if (data == null)
		{			
			levelScores.Add(new PlayerLevelScore(levelIdentifier, score, time, didCollectDiamond));
			return true;
		}
		else
		{
			if (didCollectDiamond) data.didCollectDiamond = true;

			if (data.fastestTime < time && data.fastestTime != 0) return false;

			data.highScore = score;
			data.fastestTime = time;

			return true;
		}
	}
	
	/// <summary>
	/// The copied list shares primary's record objects, so faster-time updates also change
	/// primary's entries. Zero-time entries are removed from the copy and from secondary's own
	/// list. A secondary record is added when its level is absent, or replaces time and score only
	/// when strictly faster; its diamond flag is not carried over in that case.
	/// </summary>
	public static PlayerLevelScoreModel Merge(PlayerLevelScoreModel primary, PlayerLevelScoreModel secondary)
	{
		PlayerLevelScoreModel output = new PlayerLevelScoreModel();

		output.levelScores = new List<PlayerLevelScore>(primary.levelScores);
		List<PlayerLevelScore> secondaryScores = secondary.levelScores;

		for (int i = 0; i < output.levelScores.Count; ++i)
		{
			if (output.levelScores[i].fastestTime == 0)
			{
				output.levelScores.RemoveAt(i--);
			}
		}

		for (int i = 0; i < secondaryScores.Count; ++i)
		{
			if (secondaryScores[i].fastestTime == 0)
			{
				secondaryScores.RemoveAt(i--);
			}
		}

		for (int i = 0; i < secondaryScores.Count; ++i)
		{
			int index = output.levelScores.FindIndex((PlayerLevelScore score) =>
			{
				return score.levelIdentifier == secondaryScores[i].levelIdentifier;
			});

			if (index == -1)
			{
				output.levelScores.Add(secondaryScores[i]);
			}
			else if (secondaryScores[i].fastestTime < output.levelScores[index].fastestTime)
			{
				output.levelScores[index].fastestTime = secondaryScores[i].fastestTime;
				output.levelScores[index].highScore = secondaryScores[i].highScore;
			}
		}
		
		return output;
	}

	/// <summary>
	/// Reports true at most once per record, because it clears shouldShowUnlock as it reports it.
	/// </summary>
	public bool CheckForNewScoreUnlock(ObscuredInt levelIdentifier)
	{
		var existing = GetById(levelIdentifier);
		if (existing == null)
		{
			return false;
		}
		else
		{
			if (existing.shouldShowUnlock)
			{
				existing.shouldShowUnlock = false;
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Levels of the world that have no record add null entries, and GetTotalLevelStarsForLevels
	/// skips those.
	/// </summary>
	public ObscuredInt GetEarnedStarsForWorld(int selectedWorldIndex)
	{
		List<PlayerLevelScore> scores = new List<PlayerLevelScore>();
		for (int i = 0; i < DataSheet.Levels.levels.Count; ++i)
		{
			DataLevel level = DataSheet.Levels.levels[i];
			if (level.worldId == selectedWorldIndex)
			{
				scores.Add(GetById(level.id));
			}
		}
		
		return GetTotalLevelStarsForLevels(scores);
	}

	public ObscuredInt GetFinishedLevelCountForWorld(int selectedWorldIndex)
	{
		int finishedLevels = 0;
		foreach (var entry in levelScores)
		{
			DataLevel level = DataSheet.Levels.GetLevelById(entry.levelIdentifier);
			if (level.worldId == selectedWorldIndex)
			{
				finishedLevels++;
			}
		}
		
		return finishedLevels;
	}

	/// <summary>
	/// Returns the 1-based number of the first level that is locked by player level or has no
	/// recorded time, taking level id as index + 1. Example: with five levels and records for
	/// levels 1 and 2 only, the loop stops at index 2 and returns 3. If every level passes, it
	/// returns the level count, or 1 when the list is empty.
	/// </summary>
	public int GetLastUnlockedLevelBasedOnPlayerLevelAndScores()
	{
		int playerLevel = PlayerData.Experience.PlayerLevel;
		int lastCompletedLevelIndex = Mathf.Max(0, DataSheet.Levels.levels.Count - 1);
		for (int i = 0; i < DataSheet.Levels.levels.Count; ++i)
		{
			if (playerLevel < DataSheet.Levels.levels[i].levelsToPlay)
			{
				lastCompletedLevelIndex = i;
				break;
			}

			float time = PlayerData.LevelScores.GetLevelFastestTimeById(i + 1);
			int stars = DataSheet.Levels.GetLevelStarCountByTime(i + 1, time);
			// A time of 0 or float.MaxValue marks the level as not completed, whatever the star
			// count.
			int levelStarScore = (time > 0 && time != float.MaxValue ? stars : -1);
			if (levelStarScore < 0)
			{
				lastCompletedLevelIndex = i;
				break;
			}
		}

		return lastCompletedLevelIndex + 1;
	}

	private int GetTotalLevelStarsForLevels(List<PlayerLevelScore> levelScores)
	{
		int totalStarCount = 0;
		int accountedLevels = 0;
		for (int i = 0; i < levelScores.Count; ++i)
		{
			PlayerLevelScore score = levelScores[i];
			if (score == null)
			{
				continue;
			}

			accountedLevels++;
			totalStarCount += DataSheet.Levels.GetLevelStarCountByTime(score.levelIdentifier, score.fastestTime);
		}

		if (UphillRushConsoleCommands.StarCountCheatValue != 0)
		{
			totalStarCount += UphillRushConsoleCommands.StarCountCheatValue;
		}

		return totalStarCount;
	}

}
