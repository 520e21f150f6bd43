using System.Collections.Generic;

namespace CardsPCL.Analytics
{
    /// <summary>
    /// The platform part writes single events and properties; the rest is built on them here.
    /// </summary>
    public abstract class AbstractFirebaseAnalyticsService
    {
        public abstract void LogEvent(string eventId, IDictionary<string, string> parameters);
        public abstract void SetUserId(string userId);
        public abstract void SetUserProperty(string key, string value);

        public void LogEvent(string eventId) => LogEvent(eventId, new Dictionary<string, string>());

        public void SetUserProperties(IDictionary<string, string> properties)
        {
            foreach (var property in properties)
                SetUserProperty(property.Key, property.Value);
        }
    }
}
