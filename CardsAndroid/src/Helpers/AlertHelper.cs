/*
 * Shows a one-button alert asking for permissions, and its button opens this app's page in the
 * system settings. ShowPermissionAlert stores the context in a static field that the button
 * callback OpenSettings reads later, so ShowPermissionAlert must run before the button can be
 * pressed.
 */
using Android.Content;
using AndroidX.AppCompat.App;
using CardsAndroid.Templates;
using CardsPCL.Localization;
using System;

namespace CardsAndroid.Helpers
{
    public static class AlertHelper
    {

        /// <summary>
        /// Each call overwrites this field, so the most recent context serves the open dialog.
        /// </summary>
        private static Context _context;
        public static void ShowPermissionAlert(Context context, AlertDialog.Builder alertBuilder)
        {
            _context = context;
            var message = TranslationHelper.GetString("permissionsNeeded");
            var buttonText = TranslationHelper.GetString("settingsHeader");

            AlertTemplate.OneButtonAlert(alertBuilder, message, buttonText, OpenSettings).Show();
        }

        private static void OpenSettings(object sender, EventArgs e)
        {
            var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
            // The uri has the form package:<package name>, which points the settings screen at
            // this app.
            Android.Net.Uri uri = Android.Net.Uri.FromParts("package", _context.PackageName, null);

            intent.SetData(uri);
            _context.StartActivity(intent);
        }
    }
}
