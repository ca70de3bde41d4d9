// Stand-in for the engine's social platform (UnityEngine.Social, UnityEngine.SocialPlatforms and .Impl): the
// local user, achievements report/load and the achievements screen. Not signed in unless a test lets sign-in
// succeed (Social.TestAcceptSignIn); reports and loads answer false/empty while not signed in. Reported
// progress is kept per achievement id and comes back from LoadAchievements.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace UnityEngine
{
    public static class Social
    {
        /// <summary>Test-only switch: while true, the platform accepts a sign-in. Nothing in the game sets it.</summary>
        public static bool TestAcceptSignIn;

        private static readonly LocalUser user = new LocalUser();
        private static readonly Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();

        /// <summary>EngineLoop.Reset: a new device run, nobody signed in, nothing reported yet.</summary>
        internal static void Reset()
        {
            user.authenticated = false;
            achievements.Clear();
        }

        public static ILocalUser localUser
        {
            get { return user; }
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool reported = user.authenticated && !string.IsNullOrEmpty(achievementID);
            if (reported)
            {
                Achievement achievement;
                if (!achievements.TryGetValue(achievementID, out achievement))
                {
                    achievement = new Achievement(achievementID);
                    achievements.Add(achievementID, achievement);
                }
                // Progress only goes up, as on the platform.
                achievement.percentCompleted = Math.Max(achievement.percentCompleted, progress);
            }
            callback?.Invoke(reported);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            var loaded = new List<IAchievement>();
            if (user.authenticated)
            {
                foreach (var achievement in achievements.Values)
                {
                    loaded.Add(new Achievement(achievement.id) { percentCompleted = achievement.percentCompleted });
                }
            }
            callback?.Invoke(loaded.ToArray());
        }

        /// <summary>The platform's own screen: there is no device screen to show here.</summary>
        public static void ShowAchievementsUI()
        {
            Debug.Log("Social: achievements screen requested (not shown in the stand-in)");
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; }
        double percentCompleted { get; }
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    internal class LocalUser : ILocalUser
    {
        public bool authenticated { get; internal set; }

        public void Authenticate(Action<bool> callback)
        {
            if (Social.TestAcceptSignIn)
            {
                authenticated = true;
            }
            callback?.Invoke(authenticated);
        }
    }

    internal class Achievement : IAchievement
    {
        public string id { get; }
        public double percentCompleted { get; set; }

        public Achievement(string id)
        {
            this.id = id;
        }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    // src imports this namespace but takes nothing from it: an empty internal marker makes it exist.
    internal static class NamespacePlaceholder { }
}
