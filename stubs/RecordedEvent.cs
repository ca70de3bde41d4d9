// Shared by the analytics stand-ins (Firebase.Analytics, the Spil SDK, UnityEngine.Analytics); it stands in for no
// outside type: one event as it would have been sent to the service, with its data, as those stand-ins record it.
using System.Collections.Generic;

namespace StandIns
{
    public class RecordedEvent
    {
        public readonly string Name;
        public readonly Dictionary<string, object> Data;

        internal RecordedEvent(string name, Dictionary<string, object> data)
        {
            Name = name;
            Data = data;
        }
    }
}
