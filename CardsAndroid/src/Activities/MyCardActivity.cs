using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using CardsAndroid.Activities.Abstractions;
using CardsPCL.Localization;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// "Create your first card" for an account without cards. When the account was logged out
    /// because it is used on another device, the screen says so and leads to the login instead.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class MyCardActivity : BaseActivity
    {
        /// <summary>
        /// True when the cards screen found no cards after a login; Back then leaves the app,
        /// because the cards screen would only come back here.
        /// </summary>
        public static bool IsLogin { get; set; }

        /// <summary>
        /// Set by the screen that logged the account out for being used on several devices.
        /// </summary>
        public static bool DeviceRestricted { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_my_card);

            FindViewById<TextView>(Resource.Id.header_tv).Text = TranslationHelper.GetString("myCard");
            FindViewById<TextView>(Resource.Id.firstCardTv).Text = TranslationHelper.GetString("firstCard");
            var createCardBn = FindViewById<Button>(Resource.Id.createCardBn);
            createCardBn.Text = TranslationHelper.GetString("createCard");
            createCardBn.Click += (s, e) =>
            {
                _firebaseAnalyticsWrapper.LogEvent("create_first_card", true, false);
                StartActivity(typeof(CreatingCardActivity));
                Finish();
            };

            var restrictionTv = FindViewById<TextView>(Resource.Id.restrictionTv);
            var loginBn = FindViewById<Button>(Resource.Id.loginBn);
            restrictionTv.Text = TranslationHelper.GetString("workOnSeveralDevicesRestricted");
            loginBn.Text = TranslationHelper.GetString("logIntoAccount");
            loginBn.Click += (s, e) =>
            {
                DeviceRestricted = false;
                StartActivity(typeof(OnBoardingActivity));
                Finish();
            };

            restrictionTv.Visibility = DeviceRestricted ? ViewStates.Visible : ViewStates.Gone;
            loginBn.Visibility = DeviceRestricted ? ViewStates.Visible : ViewStates.Gone;
            createCardBn.Visibility = DeviceRestricted ? ViewStates.Gone : ViewStates.Visible;
        }

        public override void OnBackPressed()
        {
            if (IsLogin && !DeviceRestricted)
            {
                FinishAffinity();
                return;
            }

            base.OnBackPressed();
        }
    }
}
