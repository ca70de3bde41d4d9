using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using TMPro;
using UR.Data.Player;

/// <summary>
/// Level, ticket cap and progress are all derived from the data sheet using the stored experience.
/// </summary>
[Serializable]
public class PlayerExperienceModel
{
    public PlayerExperience data = new PlayerExperience();

    /// <summary>
    /// Not serialized, so previousExperience starts at 0 after a load; CheckLevelUpManually relies
    /// on that.
    /// </summary>
    [NonSerialized]
    public int previousExperience;
    public int PreviousLevel = 1;
    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }

    //----_----_---_---_-----_----_----_
    // Read only data
    //----_----_---_---_-----_----_----_
    public int PlayerLevel
    {
        get
        {
            DataUserLevel userLevelData = DataSheet.UserLevels.GetUserLevelByXP(data.experience);
            return userLevelData.level;
        }
    }

    public int PreviousXPPlayerLevel
    {
        get
        {
            DataUserLevel userLevelData = DataSheet.UserLevels.GetUserLevelByXP(previousExperience);
            return userLevelData.level;
        }
    }

    public int PlayerMaxTickets
    {
        get
        {
            DataUserLevel userLevelData = DataSheet.UserLevels.GetUserLevelByXP(data.experience);
            return userLevelData.maxTickets;
        }
    }

    public float NextLevelProgress
    {
        get
        {
            return DataSheet.UserLevels.GetNextLevelProgressByXP(data.experience);
        }
    }

    public float PreviousXPLevelProgress
    {
        get
        {
            return DataSheet.UserLevels.GetNextLevelProgressByXP(previousExperience);
        }
    }

    //----_----_---_---_-----_----_----_
    // Events
    //----_----_---_---_-----_----_----_

    public delegate void OnUserLevelUpdateHandler(int maxTickets, int playerLevel, float nextLevelProgress);
    public static event OnUserLevelUpdateHandler onUserLevelDataUpdated;

    //----_----_---_---_-----_----_----_
    // Functions
    //----_----_---_---_-----_----_----_

    public void AddExperience(int xp, bool checkLevelUp = true, bool updateVisually = true)
    {
        // Set before the max-level return, so progress animations start from the current value
        // even when no XP is added.
        previousExperience = data.experience;

        if (PlayerLevel >= DataSheet.UserLevels.MaximumLevel)
        {
            return;
        }

        // Without the level check, XP is added without the max-XP cap.
        if (!checkLevelUp)
        {
            data.experience += xp;
            return;
        }

        int prevLevel = PlayerLevel;

        //Simply add, then check whether we're still leveling up
        data.experience += xp;

        //Cap it to max level experience
        if (data.experience > DataSheet.UserLevels.MaximumLevelXP)
        {
            data.experience = DataSheet.UserLevels.MaximumLevelXP;
        }

        // The level before this gain is kept for reward and UI use.
        PreviousLevel = prevLevel;
        if (PlayerLevel > prevLevel)
        {
            OnPlayerLevelUp();
        }

        //Update user level visually
        if (updateVisually && onUserLevelDataUpdated != null)
        {
            onUserLevelDataUpdated(
                PlayerMaxTickets,
                PlayerLevel,
                NextLevelProgress
            );
        }
    }

    public void OnPlayerLevelUp()
    {
        //We've consumed this status by raising the event, so xp now equals after, set previous equal to current
        previousExperience = data.experience;

        //If we've leveled up within the menu, make sure we track it accordingly
        string sceneLocation;
        if (TSSceneManager.IsActiveScene("MainMenu"))
        {
            sceneLocation = "Menu";
        }
        else
        {
            sceneLocation = "Ingame";
        }

        SpilEvents.TrackPlayerLevelUpEvent(PlayerLevel);
        UREvents.TrackLevelUp(PlayerLevel);

        // Reward happens after tracking; it runs for each call, not for each level gained.
        SingleSceneSingleton<RewardManager>.Instance.Reward(RewardSource.LevelUp, sceneLocation);
    }

    public bool CheckLevelUpManually(bool forceCheck = true)
    {
        // With forceCheck false, a zero previous value (fresh load) is treated as nothing pending.
        if (!forceCheck && previousExperience == 0)
        {
            return false;
        }

        //See if we can level up
        int oldLevel = DataSheet.UserLevels.GetUserLevelByXP(previousExperience).level;
        int newLevel = PlayerLevel;

        //Are we leveling up, based on the previous xp and the current one
        if (newLevel > oldLevel)
        {
            PreviousLevel = oldLevel;
            OnPlayerLevelUp();
            return true;
        }

        return false;
    }

    public void RaiseUpdateUserLevelEventManually()
    {
        //Update UI instantly
        if (onUserLevelDataUpdated != null)
        {
            onUserLevelDataUpdated(
                PlayerMaxTickets,
                PlayerLevel,
                NextLevelProgress
            );
        }
    }

    /// <summary>
    /// Keeps the higher XP and the PreviousLevel that goes with it; previousExperience always comes
    /// from primary.
    /// </summary>
    public static PlayerExperienceModel Merge(PlayerExperienceModel primary, PlayerExperienceModel secondary)
    {
        PlayerExperienceModel returnData = new PlayerExperienceModel();

        //Pick the highest one
        if (primary.data.experience >= secondary.data.experience)
        {
            returnData.data.experience = primary.data.experience;
            returnData.PreviousLevel = primary.PreviousLevel;
        }
        else
        {
            returnData.data.experience = secondary.data.experience;
            returnData.PreviousLevel = secondary.PreviousLevel;
        }

        //Cap it to max level experience
        if (returnData.PlayerLevel >= GameController.DataSheet.UserLevels.MaximumLevel)
        {
            returnData.data.experience = GameController.DataSheet.UserLevels.MaximumLevelXP;
        }

        returnData.previousExperience = primary.previousExperience;

        //Update UI instantly on experience merge when client time is used, because data only stored locally = currently used data.
        if (onUserLevelDataUpdated != null)
        {
            onUserLevelDataUpdated(
                returnData.PlayerMaxTickets,
                returnData.PlayerLevel,
                returnData.NextLevelProgress
            );
        }

        return returnData;
    }
}
