/*
 * Shows a long toast with the localized text telling the user that permissions are needed.
 */
using Android.Content;
using Android.Widget;
using CardsPCL.Localization;

namespace CardsAndroid.Helpers
{
    public class ToastBuilder
    {
        public static void ShowPermissionNeeded(Context context)
        {
            Toast permissionNeeded = Toast.MakeText(context, TranslationHelper.GetString("permissionsNeeded"), ToastLength.Long);
            // The null check skips showing when MakeText returned null.
            permissionNeeded?.Show();
        }
    }
}
