// Stand-in for the Unity engine (not here): UnityEngine.Analytics' Analytics.CustomEvent, recorded and printed.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class Analytics
    {
        public static readonly List<(string name, IDictionary<string, object> data)> events = new List<(string, IDictionary<string, object>)>();

        static Analytics() { EngineLoop.OnReset += () => { lock (events) events.Clear(); }; }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            lock (events) events.Add((customEventName, eventData));
            HostLog.Write("[Analytics] " + customEventName + (eventData == null ? "" : " {" + string.Join(", ", eventData.Select(p => p.Key + ": " + p.Value)) + "}"));
            // Always Ok here: no item count or size limit is checked, unlike Unity's Analytics.
            return AnalyticsResult.Ok;
        }
    }
}
