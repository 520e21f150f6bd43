/*
 * Adapts the Firebase Analytics SDK to the shared IFirebaseAnalyticsService contract by overriding
 * the base class's hooks for events, the user id and single user properties.
 */
using CardsPCL.Analytics;
using CardsPCL.Interfaces;
using System.Collections.Generic;
using Firebase.Analytics;
using Plugin.CurrentActivity;

namespace CardsAndroid.Analytics
{
    public class FirebaseAnalyticsService : AbstractFirebaseAnalyticsService, IFirebaseAnalyticsService
    {
        /// <summary>
        /// Created once, when the class is first used, from the current activity's application
        /// context, so that context must be available by then.
        /// </summary>
        private static FirebaseAnalytics _firebaseAnalyticsInstance = FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext);

        public override void LogEvent(string eventId, IDictionary<string, string> parameters)
        {
            var bundle = new Android.OS.Bundle();

            foreach (var item in parameters)
            {
                // Every parameter goes into the bundle as a string value under its own key.
                bundle.PutString(item.Key, item.Value);
            }

            _firebaseAnalyticsInstance.LogEvent(eventId, bundle);
        }

        public override void SetUserId(string userId)
        {
            _firebaseAnalyticsInstance.SetUserId(userId);
        }

        public override void SetUserProperty(string key, string value)
        {
            _firebaseAnalyticsInstance.SetUserProperty(key, value);
        }
    }
}
