using System;

using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Simple utility class for social achievements
/// </summary>
public static class AchievementUtil
{
    /// <summary>
    /// Sets achievement progress. <see cref="SocialAchievements.SetAchievementProgress"/>
    /// </summary>
	public static void SetAchievementProgress(UphillRushAchievement achievement, double progress = 100, bool forceAuth = false, Action<bool> callback = null)
	{
        // The enum value must equal the id used in the data sheet and the local achievement
        // record.
        int achievementId = (int)achievement;
	    Singleton<SocialAchievements>.Instance.SetAchievementProgress(achievementId, progress, forceAuth, success =>
        {
            if (callback != null)
            {
                callback(success);
            }
        });
    }

    /// <summary>
    /// Loads all achievements
    /// </summary>
	public static void LoadAchievements(bool forceAuth = false, Action<bool> callback = null)
    {
        Singleton<SocialAchievements>.Instance.LoadAchievements(forceAuth, callback);
    }

    /// <summary>
    /// Did complete an achievement
    /// </summary>
    public static void DidCompleteAchievement(int identifier, bool forceAuth, Action<bool> callback)
    {
        // Counts as complete at 100 percent; callback must not be null, and unreachable or unknown
        // achievements read as not completed.
        Singleton<SocialAchievements>.Instance.GetAchievementProgress(identifier, forceAuth, progress => callback(progress >= 100));
        return;
    }
}
