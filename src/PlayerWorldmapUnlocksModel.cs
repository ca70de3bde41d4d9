using System;

/// <summary>
/// Which world map levels are open: every level up to the last one unlocked by player level and
/// scores, or all of them once the all-worlds unlock is owned.
/// </summary>
[Serializable]
public class PlayerWorldmapUnlocksModel
{
    public bool allWorldsUnlocked;

    public bool GetIsUnlocked(int levelIdentifier)
    {
        if (allWorldsUnlocked)
        {
            return true;
        }
        if (levelIdentifier < 1)
        {
            return false;
        }
        return levelIdentifier <= GameController.PlayerData.LevelScores.GetLastUnlockedLevelBasedOnPlayerLevelAndScores();
    }

    public static PlayerWorldmapUnlocksModel Merge(PlayerWorldmapUnlocksModel primary, PlayerWorldmapUnlocksModel secondary)
    {
        PlayerWorldmapUnlocksModel returnData = new PlayerWorldmapUnlocksModel();
        returnData.allWorldsUnlocked = primary.allWorldsUnlocked || secondary.allWorldsUnlocked;
        return returnData;
    }
}
