using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using CardsAndroid.Activities.Abstractions;
using CardsAndroid.Helpers;
using CardsPCL.Localization;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// Where the store sells in rubles, premium is bought on the account's web page instead; this
    /// screen says so and opens that page.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class PremiumWebPurchaseActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_premium_web_purchase);

            FindViewById<TextView>(Resource.Id.header_tv).Text = TranslationHelper.GetString("premium");
            FindViewById<TextView>(Resource.Id.purchaseInWebTv).Text = TranslationHelper.GetString("purchaseInWebHeader");

            var goToSiteBn = FindViewById<Button>(Resource.Id.goToSiteBn);
            goToSiteBn.Text = TranslationHelper.GetString("goToSite");
            goToSiteBn.Click += (s, e) => OpenAccountPage();

            FindViewById<RelativeLayout>(Resource.Id.addBackButtonSelect).Click += (s, e) => OnBackPressed();
        }

        private void OpenAccountPage()
        {
            // The account page address is the one the server gave at login.
            var accountUrl = _databaseMethods.GetAccountUrl();
            if (string.IsNullOrEmpty(accountUrl))
            {
                Toast.MakeText(this, TranslationHelper.GetString("smthngWentWrong"), ToastLength.Short)?.Show();
                return;
            }

            GeneralActions.OpenLink(this, accountUrl);
        }
    }
}
