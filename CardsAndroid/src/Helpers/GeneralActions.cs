/*
 * Opens a URL in a Custom Tab attached to the given activity, using the default builder settings.
 */
using Android.App;
using AndroidX.Browser.CustomTabs;

namespace CardsAndroid.Helpers
{
    public static class GeneralActions
    {
        public static void OpenLink(Activity activity, string url)
        {
            var uri = Android.Net.Uri.Parse(url);
            var intent = new CustomTabsIntent.Builder().Build();
            intent.LaunchUrl(activity, uri);
        }
    }
}
