/*
 * Waits for a login link to be confirmed. The e-mail comes from the intent or from SignInCache,
 * and the action token and e-mail are written back to SignInCache before waiting. A 60-second
 * countdown keeps resend disabled. WaitForConfirmation polls through EnterHelper under a
 * CancellationTokenSource. A resend fetches a new token, restarts the countdown and starts a new
 * wait that cancels the old one. Success clears the cache and opens NavigationActivity, while back
 * and destroy cancel the running wait.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Lifecycle;
using CardsAndroid.Activities.Abstractions;
using CardsAndroid.Constants;
using CardsAndroid.Helpers;
using CardsPCL.Helper;
using CardsPCL.Localization;
using SolroBex.Common.HTTP.Models;
using Xamarin.Essentials;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// Login of an existing account: waits until the link sent to the e-mail is opened, then
    /// stores the session and opens the main screen. The pending login is kept in SignInCache, so
    /// an app restart comes back here (MainActivity routes by it).
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class WaitingEmailConfirmActivity : BaseActivity
    {
        private TextView _mainTextTv;
        private TextView _timerValueTv;
        private ProgressBar _activityIndicator;
        private Button _resendBn;
        private string _email;
        private EnterHelper _enterHelper;
        private CountdownTimer _countdownTimer;
        /// <summary>
        /// Belongs to the latest wait. It is replaced by each new wait and cancelled by back,
        /// destroy or a newer wait.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_waiting_email_confirm);

            _enterHelper = new EnterHelper(_databaseMethods, _httpService, _subscriptionService);
            // The intent extra is present when onboarding started this screen. After a restart the
            // e-mail comes from the cache.
            _email = Intent.GetStringExtra(ActivityResultExtraNames.LogInEmail) ?? SignInCache.EmailOnLogin;
            InitElements();

            // OnBoarding has just sent the link and the database holds its action token; after a
            // restart the token comes from SignInCache.
            var actionJwt = SignInCache.ActionJwt ?? _databaseMethods.GetActionJwt();
            // Written before waiting, so a restart resumes with the same token and e-mail.
            SignInCache.SetEnter(actionJwt, _email);
            LaunchTimer();
            await WaitForConfirmation(actionJwt);
        }

        protected override void OnDestroy()
        {
            // Stops the polling and the countdown, so neither touches views after the screen is
            // gone.
            _cancellationTokenSource?.Cancel();
            _countdownTimer?.Dispose();
            base.OnDestroy();
        }

        /// <summary>
        /// Back stops waiting, drops the pending login and returns to onboarding: the one that
        /// started this screen (it passes the e-mail), or a new one after an app restart.
        /// </summary>
        public override void OnBackPressed()
        {
            _cancellationTokenSource?.Cancel();
            SignInCache.Clean();
            // With no e-mail extra there is no onboarding screen below this one, so a new one is
            // started.
            if (!Intent.HasExtra(ActivityResultExtraNames.LogInEmail))
            {
                StartActivity(typeof(OnBoardingActivity));
            }

            Finish();
        }

        private void InitElements()
        {
            _mainTextTv = FindViewById<TextView>(Resource.Id.mainText);
            _mainTextTv.Text = TranslationHelper.GetString("waitingConfirm");
            FindViewById<TextView>(Resource.Id.email2).Text = TranslationHelper.GetString("waitingEmailTextInfo");
            FindViewById<TextView>(Resource.Id.email).Text = _email;
            FindViewById<TextView>(Resource.Id.info).Text = TranslationHelper.GetString("onYourEmailAddress");
            FindViewById<TextView>(Resource.Id.emailHintTv).Text = string.Join(" ",
                TranslationHelper.GetString("waitingEmailTextInfo2"),
                TranslationHelper.GetString("waitingEmailTextInfo3"),
                TranslationHelper.GetString("waitingEmailTextInfo4"));
            FindViewById<TextView>(Resource.Id.timerMain).Text = TranslationHelper.GetString("requestAfter");
            _timerValueTv = FindViewById<TextView>(Resource.Id.timerValue);
            _activityIndicator = FindViewById<ProgressBar>(Resource.Id.spin_kit);
            _resendBn = FindViewById<Button>(Resource.Id.resendBn);
            _resendBn.Text = TranslationHelper.GetString("sendLinkRepeatedly");
            _resendBn.Click += async (s, e) => await OnResendBnClick();
            FindViewById<RelativeLayout>(Resource.Id.RelativeBackButton).Click += (s, e) => OnBackPressed();
        }

        /// <summary>
        /// Resend is enabled when the 60-second countdown ends, as on the sign-up screen.
        /// </summary>
        private void LaunchTimer()
        {
            // Any earlier timer is disposed, so only one countdown updates the label.
            _resendBn.Enabled = false;
            _resendBn.SetBackgroundResource(Resource.Drawable.resend_bn_disable);
            _countdownTimer?.Dispose();
            // Views are changed only through RunOnUiThread. For example, min 1 and sec 5 show as
            // "01:05".
            _countdownTimer = new CountdownTimer(60,
                (min, sec) => RunOnUiThread(() => _timerValueTv.Text = string.Format("{0:00}:{1:00}", min, sec)),
                () => RunOnUiThread(() =>
                {
                    _timerValueTv.Text = "00:00";
                    _resendBn.Enabled = true;
                    _resendBn.SetBackgroundResource(Resource.Drawable.resend_bn_active);
                }));
        }

        private async Task OnResendBnClick()
        {
            if (!_httpService.IsConnected)
            {
                Toast.MakeText(this, TranslationHelper.GetString("checkInternetConnection"), ToastLength.Short)?.Show();
                return;
            }

            _firebaseAnalyticsWrapper.LogEvent("click_resend_on_login", true, false);
            // Stays null if the error handler caught a failure, and then nothing further happens.
            AccountVerificationModel accountVerificationModel = null;
            await SignUpHelper.HandlingAuthorizeServerErrors(async () =>
                {
                    // The spinner replaces the resend button while the request runs, and the third
                    // callback restores it.
                    ShowActivityIndicator(true);
                    accountVerificationModel = await _enterHelper.TryVerificate(_email, Preferences.Get("Udid", Guid.NewGuid().ToString()), false);
                },
                s => Toast.MakeText(this, s, ToastLength.Short)?.Show(),
                () => ShowActivityIndicator(false));

            if (accountVerificationModel == null)
            {
                return;
            }

            // The new link replaces the old one: the old wait is cancelled and the cache points at
            // the new token.
            SignInCache.SetEnter(accountVerificationModel.ActionJwt, _email);
            LaunchTimer();
            await WaitForConfirmation(accountVerificationModel.ActionJwt);
        }

        private async Task WaitForConfirmation(string actionJwt)
        {
            // The local copy stays bound to this wait, so the checks below are not confused by a
            // newer wait replacing the field.
            _cancellationTokenSource?.Cancel();
            var cancellationTokenSource = _cancellationTokenSource = new CancellationTokenSource();
            AuthorizeRootObject authorizeRootObject = null;

            await SignUpHelper.HandlingAuthorizeServerErrors(async () =>
                {
                    // Polls until the link is opened; EnterHelper then stores the session.
                    authorizeRootObject = await _enterHelper.TryAuthorizeAsync(ShowDataAquisition,
                        new AccountVerificationModel { ActionJwt = actionJwt }, cancellationTokenSource.Token);
                },
                s => Toast.MakeText(this, s, ToastLength.Short)?.Show());

            // Continues only when authorization returned a result, this wait was not cancelled,
            // and the activity has not been destroyed.
            if (authorizeRootObject == null || cancellationTokenSource.IsCancellationRequested ||
                !Lifecycle.CurrentState.IsAtLeast(Lifecycle.State.Initialized))
            {
                return;
            }

            // Cleared so that the next app start does not come back to this screen.
            SignInCache.Clean();
            _firebaseAnalyticsWrapper.LogEvent("success_login", true, false);
            StartActivity(new Intent(this, typeof(NavigationActivity)));
            Finish();
        }

        private void ShowDataAquisition()
        {
            // Passed to EnterHelper as a callback, so it posts its view changes to the UI thread.
            RunOnUiThread(() =>
            {
                _mainTextTv.Text = TranslationHelper.GetString("dataAcquisition");
                _resendBn.Visibility = ViewStates.Gone;
            });
        }

        private void ShowActivityIndicator(bool isShow)
        {
            // The spinner and the resend button are always shown opposite to each other.
            _activityIndicator.Visibility = isShow ? ViewStates.Visible : ViewStates.Gone;
            _resendBn.Visibility = isShow ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
