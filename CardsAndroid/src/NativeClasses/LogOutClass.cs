/*
 * Signs the user out. It tells the HTTP service to log out, deletes local files and secure-storage
 * values in the background, and clears account-related database tables and static card state. It
 * then resets subscriptions, removes WebView cookies and drops stored preferences. All of this
 * except the background file and storage cleanup runs synchronously on the caller's thread.
 */
using Android.App;
using Android.Content;
using Android.Webkit;
using CardsAndroid.Activities;
using CardsPCL.Constants;
using CardsPCL.Database;
using CommonServiceLocator;
using SolroBex.Common.HTTP.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using CardsPCL.Interfaces;
using CardsPCL.Helper;
using Serilog.Context;
using Serilog;

namespace CardsAndroid.NativeClasses
{
    public class LogOutClass
    {
        private static readonly DatabaseMethods _databaseMethods = new DatabaseMethods();
        private static readonly NativeMethods _nativeMethods = new NativeMethods();
        private static readonly IHttpService _httpService = ServiceLocator.Current.GetInstance<IHttpService>();
        private static readonly ILogger _logger = ServiceLocator.Current.GetInstance<ILogger>();

        public static void LogOut(Activity context)
        {
            _httpService.LogOut();
            // Pushes a null UserId onto the Serilog log context for the log events that follow.
            LogContext.PushProperty("UserId", null);

            // This task is neither awaited nor unwrapped, so LogOut returns, and the database
            // steps run, without waiting for these deletions.
            _ = Task.Factory.StartNew(async () =>
            {
                await _nativeMethods.RemovePersonalImages();
                await _nativeMethods.RemoveLogo();
                await _nativeMethods.RemoveOfflineCache();
                await _nativeMethods.RemoveContactImages();
                await SubscriptionSecurityStorageHelper.ResetSubscriptionSecurityStorage();
                await SecureStorage.SetAsync("accountIdSS", "");
                await SecureStorage.SetAsync("subscribeIsStartScreenSS", bool.FalseString);
            });

            // These calls are not guarded; an exception here leaves LogOut and skips every later
            // step.
            _databaseMethods.CleanSubscriptionStatus();
            _databaseMethods.CleanPersonalNetworksTable();
            _databaseMethods.CleanCompanyNetworksTable();
            _databaseMethods.ClearValidTillRepeatAfterTable();
            _databaseMethods.CleanCloudSynTable();
            _databaseMethods.CleanCard();
            _databaseMethods.CleanEtagTable();
            _databaseMethods.CleanAccountEmailTable();

            // These three tables are guarded one by one, so a failure is logged and the rest of
            // the logout still runs.
            try
            {
                _databaseMethods.CleanDifferentPurposesTable();
            }
            catch (Exception e)
            {
                _logger.Error(e, "_databaseMethods.CleanDifferentPurposesTable(); error");
            }

            try
            {
                _databaseMethods.CleanLoginAfterTable();
            }
            catch (Exception e)
            {
                _logger.Error(e, "_databaseMethods.CleanLoginAfterTable(); error");
            }

            try
            {
                _databaseMethods.CleanLoginedFromTable();
            }
            catch (Exception e)
            {
                _logger.Error(e, "_databaseMethods.CleanLoginedFromTable(); error");
            }

            CreatingCardActivity.Datalist?.Clear();
            EditCompanyDataActivity.LogoId = null;

            ServiceLocator.Current.GetInstance<ISubscriptionService>().ResetSubscriptions();
            // Cookies are removed without a completion callback, so the removal may finish after
            // LogOut returns.
            CookieSyncManager.CreateInstance(context);
            CookieManager.Instance.RemoveAllCookies(null);
            ClearPreferences();
        }

        /// <summary>
        /// Removes the stored user id and the AdvIsClosed flag.
        /// </summary>
        private static void ClearPreferences()
        {
            Preferences.Remove(PreferencesNames.UserId);
            Preferences.Remove("AdvIsClosed");
        }
    }
}
