using CardsAndroid.Analytics;
using CardsPCL.Interfaces;

namespace CardsAndroid.Helpers
{
    /// <summary>
    /// Sends a screen event to Firebase only.
    /// </summary>
    public static class FirebaseAnalyticsHelper
    {
        private static readonly IFirebaseAnalyticsService _firebaseAnalyticsService = new FirebaseAnalyticsService();

        public static void LogEvent(string eventId)
        {
            _firebaseAnalyticsService.LogEvent(eventId);
        }
    }

    /// <summary>
    /// Static access to AggregateAnalytics.LogEvent for screens that keep no analytics object.
    /// </summary>
    public static class FirebaseAnalyticsUtils
    {
        private static readonly AggregateAnalytics _analytics = new AggregateAnalytics();

        public static void LogEvent(string eventId, bool amplitude = true, bool firebase = true)
        {
            _analytics.LogEvent(eventId, amplitude, firebase);
        }
    }
}
