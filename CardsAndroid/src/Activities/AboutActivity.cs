/*
 * Fills the about screen with translated header and text plus the app's version name read from the
 * package manager. Tapping the back area returns to the previous screen.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using CardsAndroid.Activities.Abstractions;
using CardsPCL.Localization;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// Shows what the app is and the installed version.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class AboutActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_about);

            FindViewById<TextView>(Resource.Id.header_tv).Text = TranslationHelper.GetString("aboutApp");
            FindViewById<TextView>(Resource.Id.aboutAppTextTv).Text = TranslationHelper.GetString("aboutAppText");

            // Flags 0 ask only for basic package data, which is enough for VersionName. The
            // version is joined to the translated label with nothing in between.
            var packageInfo = PackageManager.GetPackageInfo(PackageName, 0);
            FindViewById<TextView>(Resource.Id.appVersionTv).Text = TranslationHelper.GetString("appVersion") + packageInfo.VersionName;

            FindViewById<RelativeLayout>(Resource.Id.addBackButtonSelect).Click += (s, e) => OnBackPressed();
        }
    }
}
