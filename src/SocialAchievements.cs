/*
 * Wraps Unity's Social API around a local achievement record. SetAchievementProgress first updates
 * PlayerData and grants the reward locally, then syncs online; GetAchievementProgress reads from
 * the platform. Both go through AuthenticateAndLoadAchievementsRoutine, which authenticates via
 * SocialAuth and loads the achievement list once into a cached field filled by
 * OnAchievementsLoaded. Internal integer ids map to platform identifiers through the data sheet.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.SocialPlatforms;

using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.SocialPlatforms.Impl;

using UnityEngine.SceneManagement;
using UnityEngine;

using GooglePlayGames;
using GooglePlayGames.BasicApi;

using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Social achievements wrapper class. Supports deferred authentication and makes sure all operations are cross platform.
/// </summary>
public class SocialAchievements : Singleton<SocialAchievements>
{
    /// <summary>
    /// Stays null until a load delivers data; once set it is never reloaded, so percentages read
    /// later come from that snapshot.
    /// </summary>
    private List<IAchievement> achievements;
    /// <summary>
    /// Set when a load delivers null; achievements then stays null, so the next routine call
    /// retries the load.
    /// </summary>
    private bool didAchievementLoadFail;

    private PlayerData PlayerData { get { return GameController.PlayerData; } }
    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }

    /// <summary>
    /// Called when achievements are loaded.
    /// </summary>
    public void OnAchievementsLoaded(IAchievement[] data)
    {
        if (data == null)
        {
            didAchievementLoadFail = true;
        }
        else
        {
            achievements = new List<IAchievement>(data);
        }
    }

    /// <summary>
    /// Load achievements.
    /// </summary>
    public void LoadAchievements(bool forceAuth, Action<bool> callback)
    {
        // Runs without waiting; callback receives whether authentication and loading both
        // succeeded.
        StartCoroutine(AuthenticateAndLoadAchievementsRoutine(forceAuth, callback));
    }

    /// <summary>
    /// Unlocks the achievement.
    /// </summary>
    public void SetAchievementProgress(int id, double progress, bool forceAuth, Action<bool> callback)
    {
        PlayerAchievementModel achievementDB = GameController.PlayerData.Achievements;

        // Read before any write, so the reward check below sees the state prior to this report.
        bool wasCompleted = achievementDB.DidCompleteAchievement(id);
        if (!wasCompleted)
        { // Do not change local progress or give reward if the achievement was already completed.
            achievementDB.SetAchievementProgress(id, progress);
        }
        // The reward is given once, at the first report reaching 100, because completed ids are
        // skipped here.
        if (progress >= 100 && !wasCompleted)
        {
            achievementDB.GiveAchievementReward(id);
        }

        // We have to sync with the online DB when something is changed in our local DB.
        StartCoroutine(AuthenticateAndLoadAchievementsRoutine(forceAuth, success =>
        {
            // By this point local progress and any reward are already applied, even when the
            // online sync fails.
            if (!success)
            {
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }

            string socialIdentifier = DataSheet.Achievements.GetSocialIdentifierById(id);
            if (string.IsNullOrEmpty(socialIdentifier))
            {
                Debug.LogError("Unable to get achievement identifier");
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }

            // Progress is a percentage, 100 meaning completed, and it is reported online even if
            // the local record was already complete.
            Social.ReportProgress(socialIdentifier, progress, callback);
        }));
    }

    /// <summary>
    /// Gets achievement progress (unlocked)
    /// </summary>
    public void GetAchievementProgress(int id, bool forceAuth, Action<double> callback)
    {
        // Every failure reports 0, so a caller such as AchievementUtil.DidCompleteAchievement
        // treats failure the same as no progress.
        StartCoroutine(AuthenticateAndLoadAchievementsRoutine(forceAuth, success =>
        {
            if (!success)
            {
                if (callback != null)
                {
                    callback(0);
                }
                return;
            }

            string socialIdentifier = DataSheet.Achievements.GetSocialIdentifierById(id);
            if (string.IsNullOrEmpty(socialIdentifier))
            {
                Debug.LogError("Unable to get achievement identifier");
                if (callback != null)
                {
                    callback(0);
                }
                return;
            }

            // Linear match on platform identifier; an id missing from the cached list also reports
            // 0.
            for (int i = 0; i < achievements.Count; i++)
            {
                if (achievements[i].id == socialIdentifier)
                {
                    if (callback != null)
                    {
                        callback(achievements[i].percentCompleted);
                    }
                    return;
                }
            }

            if (callback != null)
            {
                callback(0);
            }
        }));
    }

    /// <summary>
    /// Invokes callback exactly once on every exit path: false if authentication fails or loading
    /// times out, true otherwise.
    /// </summary>
    private IEnumerator AuthenticateAndLoadAchievementsRoutine(bool forceAuthenticate, Action<bool> callback)
    {
        bool isAuthenticated = false;
        // Waits on the object returned by Authenticate; the lambda captures its result.
        yield return Singleton<SocialAuth>.Instance.Authenticate(forceAuthenticate, success => isAuthenticated = success);

        if (!isAuthenticated)
        {
            if (callback != null)
            {
                callback(false);
            }
            yield break;
        }

        bool achievementsLoaded = AreAchievementsLoaded();
        if (!achievementsLoaded)
        {
            // Asynchronous: the result arrives later in OnAchievementsLoaded.
            Social.LoadAchievements(OnAchievementsLoaded);

            // Counts down unscaled time so a zero timeScale cannot stall it; at 60 fps this is
            // about 600 frames. A null result never sets achievements, so a failed load waits the
            // full 10 seconds.
            float timeout = 10f;
            while (timeout > 0 && !AreAchievementsLoaded())
            {
                timeout -= Time.unscaledDeltaTime;
                yield return null;
            }

            // Checked again because the data may arrive during the final frame of the wait.
            achievementsLoaded = AreAchievementsLoaded();
            if (!achievementsLoaded)
            {
                if (callback != null)
                {
                    callback(false);
                }
                yield break;
            }
        }

        if (callback != null)
        {
            callback(true);
        }
    }

    /// <summary>
    /// Are the achievements loaded?
    /// </summary>
    private bool AreAchievementsLoaded()
    {
        return achievements != null;
    }
}
