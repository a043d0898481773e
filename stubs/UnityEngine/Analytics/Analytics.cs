// Stand-in for UnityEngine.Analytics (Unity Analytics): custom events are logged with Debug.Log instead of sent.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
        NotInitialized,
        AnalyticsDisabled,
        TooManyItems,
        SizeLimitReached,
        TooManyRequests,
        InvalidData,
        UnsupportedPlatform
    }

    public static class Analytics
    {
        /// <summary>
        /// In this stub the event is only written to the log and the result is always Ok, while
        /// Unity Analytics queues it for sending and can return an error result.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var data = eventData?.Select(p => p.Key + "=" + System.Convert.ToString(p.Value, CultureInfo.InvariantCulture));
            Debug.Log($"Analytics: {customEventName} {{{string.Join(", ", data ?? Enumerable.Empty<string>())}}}");
            return AnalyticsResult.Ok;
        }
    }
}
