// Stand-in of the analytics, crash-reporting and deep-link SDK bindings (Xamarin.Firebase.Common,
// .Analytics, .Crashlytics; the Amplitude Android binding; Branch-Xamarin-Linking-SDK): each call
// only logs what it is given.
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace DeviceStandIn
{
    /// <summary>Where the SDK stand-ins log what they are given.</summary>
    internal static class SdkLog
    {
        public static void Write(string sdk, string what) => Serilog.Log.Information("[{Sdk}] {What}", sdk, what);
    }
}

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp InitializeApp(Context context)
        {
            DeviceStandIn.SdkLog.Write("firebase", "initialize app");
            return new FirebaseApp();
        }
    }
}

namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics Instance = new FirebaseAnalytics();
        public static FirebaseAnalytics GetInstance(Context context) => Instance;
        public void LogEvent(string name, Bundle parameters) => DeviceStandIn.SdkLog.Write("firebase", $"event {name} {parameters}");
        public void SetUserId(string id) => DeviceStandIn.SdkLog.Write("firebase", $"user id {id}");
        public void SetUserProperty(string name, string value) => DeviceStandIn.SdkLog.Write("firebase", $"user property {name}={value}");
    }
}

namespace Firebase.Crashlytics
{
    public class FirebaseCrashlytics : Java.Lang.Object
    {
        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();
        public void SetUserId(string identifier) => DeviceStandIn.SdkLog.Write("crashlytics", $"user id {identifier}");
    }
}

namespace Com.Amplitude.Api
{
    public static class Amplitude
    {
        public static AmplitudeClient Instance { get; } = new AmplitudeClient();
    }

    public class AmplitudeClient : Java.Lang.Object
    {
        public string UserId { get; private set; }
        public AmplitudeClient SetUserId(string userId)
        {
            UserId = userId;
            DeviceStandIn.SdkLog.Write("amplitude", $"user id {userId}");
            return this;
        }
        public void LogEvent(string eventType) => DeviceStandIn.SdkLog.Write("amplitude", $"event {eventType}");
        public void LogEvent(string eventType, Org.Json.JSONObject eventProperties) => DeviceStandIn.SdkLog.Write("amplitude", $"event {eventType} {eventProperties}");
        public void SetUserProperties(Org.Json.JSONObject userProperties) => DeviceStandIn.SdkLog.Write("amplitude", $"user properties {userProperties}");
    }
}

namespace BranchXamarinSDK
{
    public interface IBranchSessionInterface
    {
        void InitSessionComplete(Dictionary<string, object> data);
        void SessionRequestError(BranchError error);
    }

    public class BranchError
    {
        public string ErrorMessage { get; set; }
    }

    public static class BranchAndroid
    {
        /// <summary>
        /// The callback is never called in this stub, whereas the Branch SDK reports the session to
        /// InitSessionComplete or SessionRequestError.
        /// </summary>
        public static void Init(Android.App.Activity activity, string branchKey, IBranchSessionInterface callback) =>
            DeviceStandIn.SdkLog.Write("branch", $"init {activity?.GetType().Name} key {branchKey}");
    }
}
