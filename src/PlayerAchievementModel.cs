/*
 * Stores a progress entry per mission id in a list that is searched linearly.
 * SetAchievementProgress creates missing entries and only raises them, capped at 100, so
 * DidCompleteAchievement, which treats 100 or more as done, stays true once reached.
 * GiveAchievementReward reads the mission's reward from the data sheet and credits currencies and
 * experience through GameController.PlayerData. Merge builds a fresh model by replaying both sides
 * through SetAchievementProgress.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Mission progress (0 to 100 per mission id) and the counters some missions are measured by.
/// </summary>
[Serializable]
public class PlayerAchievementModel
{
    [Serializable]
    public class AchievementProgress
    {
        public int id;
        public double progress;
    }

    public List<AchievementProgress> progressList = new List<AchievementProgress>();
    public int goldEarnedInRaces;
    public double destructablesKilledInRaces;
    public bool completedNewAchievement;

    /// <summary>
    /// Linear scan that returns the first entry with the id, or null; if the list held two entries
    /// for one id, the later ones are never read.
    /// </summary>
    private AchievementProgress GetById(int id)
    {
        for (int i = 0; i < progressList.Count; i++)
        {
            if (progressList[i].id == id)
            {
                return progressList[i];
            }
        }
        return null;
    }

    public bool DidCompleteAchievement(int id)
    {
        AchievementProgress entry = GetById(id);
        // An id with no entry counts as not completed.
        return entry != null && entry.progress >= 100;
    }

    /// <summary>
    /// Progress only goes up.
    /// </summary>
    public void SetAchievementProgress(int id, double progress)
    {
        AchievementProgress entry = GetById(id);
        if (entry == null)
        {
            entry = new AchievementProgress { id = id };
            progressList.Add(entry);
        }
        // Example: stored 40 and new 150 give Min 100, then Max 100; new 20 keeps 40. A new entry
        // starts at 0, so negative input leaves it at 0.
        entry.progress = Math.Max(entry.progress, Math.Min(100, progress));
    }

    /// <summary>
    /// Pays the mission's reward and marks a new completed mission for the menu.
    /// </summary>
    public void GiveAchievementReward(int id)
    {
        DataAchievement achievement = GameController.DataSheet.Achievements.GetById(id);
        // With no mission or no reward, nothing is paid and the completion flag stays as it was.
        if (achievement == null || achievement.rewardData == null)
        {
            return;
        }
        PlayerData playerData = GameController.PlayerData;
        DataReward reward = achievement.rewardData;
        // Each amount is credited only when it is positive.
        if (reward.diamondAmount > 0) playerData.Currencies.AddDiamonds(reward.diamondAmount, SpilWalletUtil.Reason_EventReward, "Achievement");
        if (reward.goldAmount > 0) playerData.Currencies.AddGold(reward.goldAmount, SpilWalletUtil.Reason_EventReward, "Achievement");
        if (reward.ticketAmount > 0) playerData.Currencies.AddTickets(reward.ticketAmount, SpilWalletUtil.Reason_EventReward, "Achievement");
        if (reward.xpAmount > 0) playerData.Experience.AddExperience(reward.xpAmount);
        completedNewAchievement = true;
    }

    /// <summary>
    /// The larger progress and counters of both sides.
    /// </summary>
    public static PlayerAchievementModel Merge(PlayerAchievementModel primary, PlayerAchievementModel secondary)
    {
        PlayerAchievementModel returnData = new PlayerAchievementModel();
        List<AchievementProgress>[] sides = { primary.progressList, secondary.progressList };
        foreach (List<AchievementProgress> side in sides)
        {
            for (int i = 0; i < side.Count; i++)
            {
                // An id on both sides keeps the larger value: primary 30 and secondary 70 give 70.
                returnData.SetAchievementProgress(side[i].id, side[i].progress);
            }
        }
        returnData.goldEarnedInRaces = Math.Max(primary.goldEarnedInRaces, secondary.goldEarnedInRaces);
        returnData.destructablesKilledInRaces = Math.Max(primary.destructablesKilledInRaces, secondary.destructablesKilledInRaces);
        // Taken from primary only, not combined with secondary.
        returnData.completedNewAchievement = primary.completedNewAchievement;
        return returnData;
    }
}
