// Stand-in of Xamarin.Essentials Platform (Android-only part): the app's context and top activity
// come from the device (DeviceStandIn.Device), permission answers complete Permissions.RequestAsync.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using DeviceStandIn;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        static Activity _initActivity;

        public static void Init(Activity activity, Bundle bundle) { _initActivity = activity; }

        public static Context AppContext => (Context)Device.Application ?? _initActivity;

        public static Activity CurrentActivity => Device.CurrentActivity ?? _initActivity;

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) =>
            Permissions.OnResult(requestCode, grantResults);
    }
}
