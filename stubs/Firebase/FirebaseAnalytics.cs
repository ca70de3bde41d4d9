// Stand-in for the Firebase Analytics SDK (Firebase.Analytics.FirebaseAnalytics): the event and parameter
// name constants the game uses, LogEvent recorded in LoggedEvents (what would have been sent) while
// collection is enabled, and the current screen.
using System.Collections.Generic;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public const string EventLevelUp = "level_up";
        public const string EventTutorialBegin = "tutorial_begin";
        public const string EventTutorialComplete = "tutorial_complete";
        public const string ParameterAchievementId = "achievement_id";
        public const string ParameterItemName = "item_name";
        public const string ParameterLevel = "level";
        public const string ParameterLevelName = "level_name";
        public const string ParameterValue = "value";

        private static bool collectionEnabled = true;

        /// <summary>Every event logged while collection was enabled, in order (tests read it).</summary>
        public static readonly List<LoggedEvent> LoggedEvents = new List<LoggedEvent>();

        public static string CurrentScreen { get; private set; }

        public static void SetAnalyticsCollectionEnabled(bool enabled)
        {
            collectionEnabled = enabled;
        }

        public static void SetCurrentScreen(string screenName, string screenClass)
        {
            CurrentScreen = screenName;
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            if (!collectionEnabled)
            {
                return;
            }
            var values = new Dictionary<string, object>();
            foreach (var parameter in parameters)
            {
                values[parameter.Name] = parameter.Value;
            }
            LoggedEvents.Add(new LoggedEvent(name, values));
        }
    }

    /// <summary>One logged event with its parameters.</summary>
    public class LoggedEvent
    {
        public readonly string Name;
        public readonly Dictionary<string, object> Parameters;

        public LoggedEvent(string name, Dictionary<string, object> parameters)
        {
            Name = name;
            Parameters = parameters;
        }
    }
}
