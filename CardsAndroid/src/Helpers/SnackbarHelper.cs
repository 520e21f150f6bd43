/*
 * Shows a short message as a Snackbar on the given view, or as a Toast when no view is given. If
 * showing the message fails, it logs the exception instead of throwing.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using CardsAndroid.Analytics;
using CommonServiceLocator;
using Google.Android.Material.Snackbar;
using Serilog;
using Serilog.Events;
using Toast = Android.Widget.Toast;

namespace CardsAndroid.Helpers
{
    public class SnackbarHelper
    {
        /// <summary>
        /// Resolved once, when the class is first used, so the service locator must be configured
        /// before any call.
        /// </summary>
        public static ILogger _logger = ServiceLocator.Current.GetInstance<ILogger>();
    
        public static void CallSnackBar(Context context, View view, string message)
        {
            try
            {
                // A Snackbar needs a view to attach to, so without one the message falls back to a
                // Toast that uses only the context.
                if (view == null)
                {
                    Toast.MakeText(context, message, ToastLength.Short)
                       ?.Show();
                    return;
                }

                Android.Graphics.Color color = new Android.Graphics.Color(ContextCompat.GetColor(context, Resource.Color.providersDark));
                Snackbar snackbar = Snackbar.Make(view, message, Snackbar.LengthShort);

                snackbar.View.SetBackgroundColor(color);
                snackbar.Show();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Ошибка отрисовки снэкбара");
            }
        }
    }
}
