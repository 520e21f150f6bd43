/*
 * Builds and shows AppCompat alert dialogs with localized texts. OneButtonAlert and
 * TwoButtonsAlert set up the caller's builder and return the created dialog without showing it.
 * The Show methods pick the translation keys, call those two methods and show the result.
 */
using Android.Content;
using AndroidX.AppCompat.App;
using CardsPCL.Localization;
using System;

namespace CardsAndroid.Templates
{
    public class AlertTemplate
    {
        /// <summary>
        /// The OK button runs OnOkClick, which dismisses the dialog.
        /// </summary>
        public static void ShowInfoAlert(AlertDialog.Builder alertBuilder, string message)
        {
            OneButtonAlert(alertBuilder, message,
                TranslationHelper.GetString("ok"),
                OnOkClick).Show();
        }

        /// <summary>
        /// Asks whether to leave without saving; the cancel and confirm buttons run the given
        /// actions.
        /// </summary>
        public static void ShowBackAlert(AlertDialog.Builder alertBuilder, Action<object, DialogClickEventArgs> negativeBnAction, Action<object, DialogClickEventArgs> positiveBnAction)
        {
            var message = TranslationHelper.GetString("goBackWithoutSavingData");
            var negativeBnText = TranslationHelper.GetString("cancel");
            var positiveBnText = TranslationHelper.GetString("confirm");

            TwoButtonsAlert(alertBuilder, message, negativeBnText, positiveBnText, negativeBnAction, positiveBnAction).Show();
        }

        /// <summary>
        /// Uses the same two buttons as ShowBackAlert, but with the reset question.
        /// </summary>
        public static void ShowResetAlert(AlertDialog.Builder alertBuilder, Action<object, DialogClickEventArgs> negativeBnAction, Action<object, DialogClickEventArgs> positiveBnAction)
        {
            var message = TranslationHelper.GetString("resetQ");
            var negativeBnText = TranslationHelper.GetString("cancel");
            var positiveBnText = TranslationHelper.GetString("confirm");

            TwoButtonsAlert(alertBuilder, message, negativeBnText, positiveBnText, negativeBnAction, positiveBnAction).Show();
        }

        public static AlertDialog OneButtonAlert(AlertDialog.Builder alertBuilder, string message,
            string buttonText, Action<object, DialogClickEventArgs> buttonAction)
        {
            // The builder is changed in place, so a reused builder keeps the buttons and settings
            // from earlier calls.
            alertBuilder.SetMessage(message);
            // The lambda adapts the Action to the button's click-handler signature.
            alertBuilder.SetPositiveButton(buttonText, (sender, e) => buttonAction(sender, e));

            return alertBuilder.Create();
        }

        public static AlertDialog TwoButtonsAlert(AlertDialog.Builder alertBuilder, string message,
            string negativeBnText, string positiveBnText,
            Action<object, DialogClickEventArgs> negativeBnAction, Action<object, DialogClickEventArgs> positiveBnAction)
        {
            alertBuilder.SetMessage(message);
            alertBuilder.SetNegativeButton(negativeBnText, (sender, e) => negativeBnAction(sender, e));
            // The back button can close the dialog without running either action.
            alertBuilder.SetCancelable(true);
            alertBuilder.SetPositiveButton(positiveBnText, (sender, e) => positiveBnAction(sender, e));

            return alertBuilder.Create();
        }

        /// <summary>
        /// Does nothing when the sender is not an AlertDialog.
        /// </summary>
        private static void OnOkClick(object sender, DialogClickEventArgs e)
        {
            if (sender is AlertDialog dialog) dialog.Dismiss();
        }

        /// <summary>
        /// A no-op action for callers that must pass a button action but need none.
        /// </summary>
        public static void EmptyAction(object sender, DialogClickEventArgs args) { }
    }
}
