/*
 * Sends analytics calls to two backends, Amplitude and Firebase, so callers make one call per
 * event. Each logging or property method takes two flags that choose which backends receive it,
 * and both are on by default. The user id is written to both backends together but read back only
 * from Amplitude, and SetUserId compares against that value to skip writes that would change
 * nothing. The single-parameter LogEvent overload wraps its name and value into a dictionary and
 * passes it to the dictionary overload.
 */
using System.Collections.Generic;
using CardsPCL.Interfaces;
using Com.Amplitude.Api;
using Org.Json;

namespace CardsAndroid.Analytics
{
    public class AggregateAnalytics
    {
        AmplitudeClient _amplitudeClient = Amplitude.Instance;
        IFirebaseAnalyticsService _firebaseAnalyticsService = new FirebaseAnalyticsService();

        public string UserId
        {
            get => _amplitudeClient.UserId;
            // The private setter keeps the two backends in step. Only SetUserId assigns it.
            private set
            {
                _amplitudeClient.SetUserId(value);
                _firebaseAnalyticsService.SetUserId(value);
            }
        }

        public void SetUserId(int? accountId)
        {
            // A null accountId gives just "id". An accountId of 42 gives "id42".
            string id = $"id{accountId}";

            if (!id.Equals(UserId))
            {
                UserId = id;
            }
        }

        public void LogEvent(string eventId, bool amplitude = true, bool firebase = true)
        {
            if (amplitude)
            {
                _amplitudeClient.LogEvent(eventId);
            }

            if (firebase)
            {
                _firebaseAnalyticsService.LogEvent(eventId);
            }
        }

        public void LogEvent(string eventId, IDictionary<string, string> parameters, bool amplitude = true, bool firebase = true)
        {
            if (amplitude)
            {
                // The cast requires the passed dictionary to also implement the non-generic
                // IDictionary, as Dictionary<string,string> does. Its entries become the JSON
                // event properties.
                JSONObject jsonObject = new JSONObject((System.Collections.IDictionary)parameters);
                _amplitudeClient.LogEvent(eventId, jsonObject);
            }

            if (firebase)
            {
                _firebaseAnalyticsService.LogEvent(eventId, parameters);
            }
        }

        public void LogEvent(string eventId, string paramName, string value, bool amplitude = true, bool firebase = true)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                { paramName, value },
            };

            LogEvent(eventId, parameters, amplitude, firebase);
        }

        public void SetUserProperties(IDictionary<string, string> userProperties, bool amplitude = true, bool firebase = true)
        {
            if (amplitude)
            {
                _amplitudeClient.SetUserProperties(new JSONObject((System.Collections.IDictionary)userProperties));
            }

            if (firebase)
            {
                _firebaseAnalyticsService.SetUserProperties(userProperties);
            }
        }
    }
}
