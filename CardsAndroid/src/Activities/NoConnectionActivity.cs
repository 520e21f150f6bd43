using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using CardsAndroid.Activities.Abstractions;
using CardsPCL.Localization;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// Offline notice. The screen that went offline stores itself in ActivityName (and is usually
    /// finished); once the network is back, retry starts that screen again and closes this one.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class NoConnectionActivity : BaseActivity
    {
        public static Activity ActivityName { get; set; }

        private bool _needSaveData;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_no_connection);

            // The premium screen passes false: it is started afresh, with its own wording about the
            // purchase needing the network. Other screens are started again with the data they had.
            _needSaveData = Intent.GetBooleanExtra("need_save_data", true);
            var isPremium = !_needSaveData;
            FindViewById<TextView>(Resource.Id.noConnectionTitleTv).Text =
                TranslationHelper.GetString(isPremium ? "premiumNoConnectionTitle" : "checkInternetConnection");
            FindViewById<TextView>(Resource.Id.noConnectionMainTv).Text =
                TranslationHelper.GetString(isPremium ? "premiumNoConnectionMain" : "turnInternetOn");

            var retryBn = FindViewById<Button>(Resource.Id.tryOnceMoreBn);
            retryBn.Text = TranslationHelper.GetString("tryOnceMore");
            retryBn.Click += RetryBnOnClick;
        }

        private void RetryBnOnClick(object sender, EventArgs e)
        {
            if (!_httpService.IsConnected)
            {
                Toast.MakeText(this, TranslationHelper.GetString("checkInternetConnection"), ToastLength.Short)?.Show();
                return;
            }

            // Without a stored screen the app starts over from its launcher screen, which routes
            // by the stored login. A stored screen gets back the intent, extras included, it was
            // started with.
            var intent = ActivityName == null
                ? new Intent(this, typeof(MainActivity))
                : _needSaveData ? ActivityName.Intent : new Intent(this, ActivityName.GetType());
            ActivityName = null;
            StartActivity(intent);
            Finish();
        }
    }
}
