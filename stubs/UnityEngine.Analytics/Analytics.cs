// Stand-in for the engine's analytics service (UnityEngine.Analytics.Analytics and AnalyticsEvent): custom and
// standard events recorded in Analytics.SentEvents (what would have been sent).
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    public static class Analytics
    {
        /// <summary>Every event sent, in order (tests read it).</summary>
        public static readonly List<SentAnalyticsEvent> SentEvents = new List<SentAnalyticsEvent>();

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            SentEvents.Add(new SentAnalyticsEvent(customEventName, new Dictionary<string, object>(eventData)));
            return AnalyticsResult.Ok;
        }
    }

    /// <summary>The standard events: a fixed event name, with the level name or step added to the data.</summary>
    public static class AnalyticsEvent
    {
        public static AnalyticsResult LevelStart(string name, IDictionary<string, object> eventData)
        {
            return Send("level_start", "level_name", name, eventData);
        }

        public static AnalyticsResult LevelComplete(string name, IDictionary<string, object> eventData)
        {
            return Send("level_complete", "level_name", name, eventData);
        }

        public static AnalyticsResult LevelFail(string name, IDictionary<string, object> eventData)
        {
            return Send("level_fail", "level_name", name, eventData);
        }

        public static AnalyticsResult TutorialStart()
        {
            return Send("tutorial_start", null, null, null);
        }

        public static AnalyticsResult TutorialStep(int stepIndex)
        {
            return Send("tutorial_step", "step_index", stepIndex, null);
        }

        public static AnalyticsResult TutorialComplete()
        {
            return Send("tutorial_complete", null, null, null);
        }

        private static AnalyticsResult Send(string eventName, string key, object value, IDictionary<string, object> eventData)
        {
            var data = eventData != null ? new Dictionary<string, object>(eventData) : new Dictionary<string, object>();
            if (key != null)
            {
                data[key] = value;
            }
            Analytics.SentEvents.Add(new SentAnalyticsEvent(eventName, data));
            return AnalyticsResult.Ok;
        }
    }

    /// <summary>One sent event with its data.</summary>
    public class SentAnalyticsEvent
    {
        public readonly string Name;
        public readonly Dictionary<string, object> Data;

        public SentAnalyticsEvent(string name, Dictionary<string, object> data)
        {
            Name = name;
            Data = data;
        }
    }
}
