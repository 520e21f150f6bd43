using Android.App;
using Xamarin.Essentials;

namespace CardsAndroid.Helpers
{
    /// <summary>
    /// App settings kept in the preferences.
    /// </summary>
    public static class AndroidSettings
    {
        /// <summary>
        /// The version the local database was last built for; "0.0" before the first launch, so a
        /// fresh install counts as a version change.
        /// </summary>
        public static string InstalledAppVersion
        {
            get => Preferences.Get(nameof(InstalledAppVersion), "0.0");
            set => Preferences.Set(nameof(InstalledAppVersion), value);
        }

        public static string GetVersionName()
        {
            var context = Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }
    }
}
