// Replacement for the maker's analytics library: an event's name, message and fields, and the API that sends it.
using System.Collections.Generic;

namespace Lannolix.Analytics
{
    public interface IAnalyticsAPI
    {
        void SendAnalyticsEvent(AnalyticsEvent analyticsEvent);
    }

    public class AnalyticsEvent
    {
        public AnalyticsEvent(string eventName, string message)
        {
            EventName = eventName;
            Message = message;
        }

        public string EventName { get; }
        public string Message { get; }
        public Dictionary<string, object> Fields { get; } = new Dictionary<string, object>();

        public void Add(string key, object value)
        {
            Fields[key] = value;
        }
    }

    public class AnalyticsEventBuilder
    {
        private readonly AnalyticsEvent analyticsEvent;

        public AnalyticsEventBuilder(string eventName, string message)
        {
            analyticsEvent = new AnalyticsEvent(eventName, message);
        }

        public AnalyticsEventBuilder Add(string key, string value)
        {
            analyticsEvent.Add(key, value);
            return this;
        }

        public AnalyticsEvent Build() => analyticsEvent;
    }
}
