/*
 * Launcher screen that picks the first screen to open after start-up. OnCreate finishes at once
 * for a redundant launch; otherwise it initializes the platform libraries and runs InitializeApp
 * on a background task. InitializeApp restores the database when the stored app version differs
 * from the running one, then calls StartTimer. The timer fires once, after 150 ms, and routes the
 * user to onboarding, login, premium-wait or main navigation, logging the chosen route.
 * OnRequestPermissionsResult also calls StartTimer, and each call creates a new timer that
 * replaces _timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Extensions;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using BranchXamarinSDK;
using CardsAndroid.Analytics;
using CardsAndroid.Constants;
using CardsAndroid.Helpers;
using CardsPCL.Database;
using CardsPCL.Helper;
using CardsPCL.Localization;
using CommonServiceLocator;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using Firebase;
using SolroBex.Common.HTTP.Interfaces;
using Serilog;
using Xamarin.Essentials;

namespace CardsAndroid.Activities
{
    /// <summary>
    /// NoHistory drops this activity from the back stack once it opens the next one. The intent
    /// filter accepts http/https view links for the listed hosts, with AutoVerify set for app-link
    /// verification.
    /// </summary>
    [Activity(MainLauncher = true,
        NoHistory = true,
        ScreenOrientation = ScreenOrientation.Portrait,
        Exported = true)]
    [IntentFilter(new[] { Intent.ActionView },
        AutoVerify = true,
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataSchemes = new[] { "http", "https" }, DataHosts = new[] { "cards.app.example", "cards.page.example" })]
    public class MainActivity : AppCompatActivity, ActivityCompat.IOnRequestPermissionsResultCallback, IBranchSessionInterface
    {
        private Timer _timer;
        private readonly DatabaseMethods _databaseMethods = new DatabaseMethods();
        private readonly AggregateAnalytics _analytics = new AggregateAnalytics();
        private protected readonly ILogger _logger = ServiceLocator.Current.GetInstance<ILogger>();
        private readonly IHttpService _httpService = ServiceLocator.Current.GetInstance<IHttpService>();

        protected override async void OnResume()
        {
            base.OnResume();
        }

        // Finishes and returns true only when this is not the task root, the intent lacks the
        // launcher category, and its action is non-null and not MAIN. For example, a VIEW intent
        // arriving in an existing task is finished, while a normal launcher tap continues.
        bool StartIfFirst()
        {
            if (!IsTaskRoot)
            {
                Intent mainIntent = Intent;
                string action = mainIntent.Action;

                if (!mainIntent.HasCategory(Intent.CategoryLauncher) && action != null && !action.Equals(Intent.ActionMain))
                {
                    Finish();
                    return true;
                }
            }

            return false;
        }

        // The result goes to Xamarin.Essentials first and then to the base class. Routing starts
        // whatever was granted, so the user is not left on the permission layout.
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (Android.OS.Environment.ExternalStorageState == Android.OS.Environment.MediaMounted)
            {
                var isDenined = grantResults.ToList().Where(x => x == Android.Content.PM.Permission.Denied);
            }

            StartTimer();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Returning here skips every initialization step for a launch that StartIfFirst has
            // already finished.
            if (StartIfFirst())
            {
                return;
            }

            Platform.Init(this, savedInstanceState);
            UserDialogs.Init(this);

            Typefaces.Init(this);

            SetContentView(Resource.Layout.activity_permission);
            var context = Platform.AppContext;
            var currentActivity = Platform.CurrentActivity;
            FirebaseApp.InitializeApp(Application.Context);
            BranchAndroid.Init(this, Resources.GetString(Resource.String.branch_key), this);
            // Discarding the task is acceptable because InitializeApp catches its own exceptions
            // and reports them through ShowError.
            _ = Task.Run(() => InitializeApp());
        }

        public void InitSessionComplete(Dictionary<string, object> data)
        {
           
        }

        public void SessionRequestError(BranchError error)
        {
        }

        // For example, installed "1.2.0" against current "1.3.0" compares unequal, so the database
        // is restored and "1.3.0" is stored. A null or malformed version string makes the Version
        // constructor throw, which shows the launch error and never starts the timer.
        private async Task InitializeApp()
        {
            var installedVersionString = AndroidSettings.InstalledAppVersion;
            var currentVersionString = AndroidSettings.GetVersionName();

            try
            {
                var installedVersion = new Version(installedVersionString);
                var currentVersion = new Version(currentVersionString);

                if (!currentVersion.Equals(installedVersion))
                {
                    var initializer = new InitalizerDataBaseService();
                    await initializer.RestoreDB();
                    // The new version is saved only after RestoreDB succeeds, so a restore that
                    // throws is attempted again on the next launch.
                    AndroidSettings.InstalledAppVersion = currentVersionString;
                }

                StartTimer();
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Ошибка при инициализации приложения");
                ShowError(TranslationHelper.GetString("errorAtLaunch"));
            }
        }

        private void StartTimer()
        {
            // System.Timers.Timer repeats by default, and Elapsed runs on thread-pool threads.
            // This per-call flag stops a second tick from routing twice if it arrives before Stop
            // takes effect.
            var isOpened = false;
            _timer = new Timer();
            _timer.Interval = 150;
            _timer.Elapsed += async (sender, e) =>
            {
                _timer.Stop();
                _timer.Dispose();
                if (isOpened)
                {
                    return;
                }

                isOpened = true;
                // Missing values read as 0. This code never increments the counter; it only treats
                // a value of 1 as the first launch, which sets the cohort user properties and logs
                // launch_first_time.
                var countOfLaunches = Preferences.Get("CountOfLaunches", 0);

                if (countOfLaunches == 1)
                {
                    _analytics.SetUserProperties(Helpers.CohortAnalyticsHelper.SetCohort(), true, true);
                    _analytics.LogEvent("launch_first_time", true, false);
                }

                if (Preferences.Get("AdvIsClosed", false))
                {
                    Preferences.Remove("AdvIsClosed");
                }

                var routename = string.Empty;
                if (!_databaseMethods.UserExists())
                {
                    routename = StartLogin();
                }
                else
                {
                    // Restores HTTP authentication from the stored JWT and the cached Udid, which
                    // may be null.
                    string token = _databaseMethods.GetAccessJwt();
                    string udid = Preferences.Get("Udid", null);
                    _httpService.SetupFromCache(token, udid);
                    // A non-empty stored subscription marks the premium screen as the start
                    // screen. It opens PremiumWaitActivity and returns early, so start_app is not
                    // logged on this path.
                    var subscriptionJSON = await SecureStorage.GetAsync("subcriptionJSONSS");
                    if (!string.IsNullOrEmpty(subscriptionJSON))
                    {
                        _logger.Debug("Открытие PremiumWaitActivity");
                        await SecureStorage.SetAsync("subscribeIsStartScreenSS", true.ToString());
                        StartActivity(typeof(PremiumWaitActivity));
                        return;
                    }
                    
                    else
                    {
                        _logger.Debug("Открытие NavigationActivity");
                        StartActivity(typeof(NavigationActivity));
                    }

                    routename = "main";
                }

                _analytics.LogEvent("start_app", "start_route", routename, true, false);
            };
            _timer.Start();
        }

        // Returns the analytics route for the chosen screen. ActionJwt set with no
        // SerializedNewCard opens email confirmation ("relogin"). Both set opens sign-up
        // ("resignup"). No ActionJwt opens onboarding ("onboarding").
        private string StartLogin()
        {
            if (SignInCache.ActionJwt != null)
            {
                if (SignInCache.SerializedNewCard == null)
                {
                    _logger.Debug($"Открытие WaitingEmailConfirmActivity");
                    StartActivity(typeof(WaitingEmailConfirmActivity));
                    return "relogin";
                }

                _logger.Debug($"Открытие SignUpActivity");
                StartActivity(typeof(SignUpActivity));
                return "resignup";
            }
            _logger.Debug($"Открытие Login");
            StartActivity(typeof(OnBoardingActivity));
            return "onboarding";
        }

        // The OK handler is empty, so tapping it only dismisses the dialog. Show is posted to the
        // UI thread because this is called from the background initialization task.
        private void ShowError(string message)
        {
            var testAlert = new Android.App.AlertDialog.Builder(this);
            testAlert
                .SetTitle(message)
                .SetPositiveButton(TranslationHelper.GetString("ok"), (sender, args) =>
                {
                });

            RunOnUiThread(() => testAlert.Show());
        }
    }
}
