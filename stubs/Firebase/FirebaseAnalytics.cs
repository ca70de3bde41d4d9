// Stand-in for the Firebase Analytics SDK (Firebase.Analytics.FirebaseAnalytics): the event and parameter
// name constants the game uses, LogEvent recorded in LoggedEvents (what would have been sent) while
// collection is enabled; a screen change is sent as a screen_view event.
using System.Collections.Generic;
using StandIns;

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
        public static readonly List<RecordedEvent> LoggedEvents = new List<RecordedEvent>();

        public static void SetAnalyticsCollectionEnabled(bool enabled)
        {
            collectionEnabled = enabled;
        }

        public static void SetCurrentScreen(string screenName, string screenClass)
        {
            LogEvent("screen_view", new Parameter("screen_name", screenName), new Parameter("screen_class", screenClass));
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
            LoggedEvents.Add(new RecordedEvent(name, values));
        }
    }
}
