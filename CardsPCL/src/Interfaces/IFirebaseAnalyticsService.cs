/*
 * Logs analytics events by id, optionally with string parameters, and sets the user id and user
 * properties.
 */
using System.Collections.Generic;

namespace CardsPCL.Interfaces
{
    public interface IFirebaseAnalyticsService
    {
        void LogEvent(string eventId);
        void LogEvent(string eventId, IDictionary<string, string> parameters);
        void SetUserId(string userId);
        void SetUserProperties(IDictionary<string, string> properties);
    }
}
