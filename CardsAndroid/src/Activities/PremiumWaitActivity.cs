using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using CardsAndroid.Activities.Abstractions;
using CardsAndroid.Helpers;
using CardsPCL.Helper;
using CardsPCL.Localization;
using Xamarin.Essentials;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// A purchase the server has not confirmed yet: the stored subscription is sent again, the
    /// account is authorized anew to pick up its subscriptions, and the user goes on to the main
    /// screen. On failure the user can retry or write to support.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class PremiumWaitActivity : BaseActivity
    {
        private ProgressBar _progressBar;
        private TextView _errorTv;
        private Button _retryBn;
        private Button _supportBn;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_premium_wait);

            FindViewById<TextView>(Resource.Id.header_tv).Text = TranslationHelper.GetString("premiumWaitTitle");
            FindViewById<TextView>(Resource.Id.premiumWaitMainTv).Text = TranslationHelper.GetString("premiumWaitMain");
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            _errorTv = FindViewById<TextView>(Resource.Id.premiumWaitErrorTv);
            _retryBn = FindViewById<Button>(Resource.Id.tryOnceMoreBn);
            _retryBn.Text = TranslationHelper.GetString("tryOnceMore");
            _retryBn.Click += async (s, e) => await SendSubscription();
            _supportBn = FindViewById<Button>(Resource.Id.supportBn);
            _supportBn.Text = TranslationHelper.GetString("supportTv");
            _supportBn.Click += async (s, e) => await SupportHelper.WriteToSupport(_databaseMethods.GetAccountEmail());

            await SendSubscription();
        }

        private async Task SendSubscription()
        {
            ShowError(null);

            if (!_httpService.IsConnected)
            {
                ShowError(TranslationHelper.GetString("checkInternetConnection"));
                return;
            }

            try
            {
                var subscriptionJson = await SecureStorage.GetAsync("subcriptionJSONSS");
                if (!string.IsNullOrEmpty(subscriptionJson))
                {
                    await _httpService.AccountSubscriptionPostAsync(subscriptionJson);
                    // Cleared only after the server accepted it, so a failed send is retried on
                    // the next start.
                    await SubscriptionSecurityStorageHelper.ResetSubscriptionSecurityStorage();
                }

                var authorizeRootObject = await _httpService.AccountAuthorizeAsync(_databaseMethods.GetAccessJwt(), Preferences.Get("Udid", Guid.NewGuid().ToString()));
                _subscriptionService.ApplySubscriptions(authorizeRootObject.Subscriptions);
                _subscriptionService.IsWaitPremiumPurchase = !string.IsNullOrEmpty(subscriptionJson) && !_subscriptionService.IsPremium;
                await SecureStorage.SetAsync("subscribeIsStartScreenSS", bool.FalseString);

                StartActivity(typeof(NavigationActivity));
                Finish();
            }
            catch (Exception e)
            {
                _logger.Error(e, "PremiumWaitActivity.SendSubscription error");
                ShowError(TranslationHelper.GetString("purchaseNotProceeded"));
            }
        }

        /// <summary>
        /// A null message means the request is running: the spinner shows and the failure
        /// controls are hidden.
        /// </summary>
        private void ShowError(string message)
        {
            var isError = message != null;
            _progressBar.Visibility = isError ? ViewStates.Gone : ViewStates.Visible;
            _errorTv.Text = message;
            _errorTv.Visibility = isError ? ViewStates.Visible : ViewStates.Gone;
            _retryBn.Visibility = isError ? ViewStates.Visible : ViewStates.Gone;
            _supportBn.Visibility = isError ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
