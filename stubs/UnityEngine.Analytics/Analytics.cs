// Stand-in for the engine's analytics service (UnityEngine.Analytics.Analytics and AnalyticsEvent): custom and
// standard events recorded in Analytics.SentEvents (what would have been sent).
using System.Collections.Generic;
using StandIns;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        /// <summary>Every event sent, in order (tests read it).</summary>
        public static readonly List<RecordedEvent> SentEvents = new List<RecordedEvent>();

        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            AnalyticsEvent.Send(customEventName, null, null, eventData);
        }
    }

    /// <summary>The standard events: a fixed event name, with the level name or step added to the data.</summary>
    public static class AnalyticsEvent
    {
        public static void LevelStart(string name, IDictionary<string, object> eventData)
        {
            Send("level_start", "level_name", name, eventData);
        }

        public static void LevelComplete(string name, IDictionary<string, object> eventData)
        {
            Send("level_complete", "level_name", name, eventData);
        }

        public static void LevelFail(string name, IDictionary<string, object> eventData)
        {
            Send("level_fail", "level_name", name, eventData);
        }

        public static void TutorialStart()
        {
            Send("tutorial_start", null, null, null);
        }

        public static void TutorialStep(int stepIndex)
        {
            Send("tutorial_step", "step_index", stepIndex, null);
        }

        public static void TutorialComplete()
        {
            Send("tutorial_complete", null, null, null);
        }

        internal static void Send(string eventName, string key, object value, IDictionary<string, object> eventData)
        {
            var data = eventData != null ? new Dictionary<string, object>(eventData) : new Dictionary<string, object>();
            if (key != null)
            {
                data[key] = value;
            }
            Analytics.SentEvents.Add(new RecordedEvent(eventName, data));
        }
    }
}
