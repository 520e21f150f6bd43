/*
 * Fills the screen with translated texts and adds one inflated row for each advantage text. The
 * premium button logs an analytics event and opens the premium screen, closing this one, and back
 * simply closes it.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using CardsAndroid.Activities.Abstractions;
using CardsPCL.Localization;
using CardsPCL.Models;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// Shown to a free user who has no cards left: more cards come with premium, whose advantages
    /// are listed as on the premium screen.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class PremiumSplashActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_premium_splash);

            FindViewById<TextView>(Resource.Id.header_tv).Text = TranslationHelper.GetString("premium");
            FindViewById<TextView>(Resource.Id.premiumSplashTv).Text = TranslationHelper.GetString("toCreateSecondAndSubSequentCards");
            FindViewById<TextView>(Resource.Id.premiumAdvantagesTv).Text = TranslationHelper.GetString("premiumAdvantages");

            var advantagesLl = FindViewById<LinearLayout>(Resource.Id.premiumIterateComponent);
            // One row per advantage string, in the order GetAdvantages returns them.
            foreach (var advantage in PremiumAdvantages.GetAdvantages())
            {
                var advantageItem = LayoutInflater.From(this).Inflate(Resource.Layout.PremiumAdvantageItem, advantagesLl, false);
                advantageItem.FindViewById<TextView>(Resource.Id.premiumAdvantageText).Text = advantage;
                advantagesLl.AddView(advantageItem);
            }

            var premiumBn = FindViewById<Button>(Resource.Id.premButton);
            premiumBn.Text = TranslationHelper.GetString("tryPremium");
            premiumBn.Click += (s, e) =>
            {
                // Records that premium was opened from this screen.
                _firebaseAnalyticsWrapper.LogEvent("open_premium_from_premium_splash", true, false);
                StartActivity(typeof(PremiumActivity));
                // Closing here means back from the premium screen skips this one.
                Finish();
            };

            // Back closes the screen without opening premium.
            FindViewById<RelativeLayout>(Resource.Id.addBackButtonSelect).Click += (s, e) => Finish();
        }
    }
}
