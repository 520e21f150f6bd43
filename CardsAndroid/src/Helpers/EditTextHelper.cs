/*
 * Cleans phone input as the user types. In the additional-phone field, the last typed character is
 * dropped with a snackbar when the validator rejects the input, and other non-digits are stripped.
 * The main phone field keeps only digits and '+'.
 */
using System.Text.RegularExpressions;
using Android.Widget;
using CardsPCL.Localization;
using CardsPCL.Validators;
using Google.Android.Material.Snackbar;

namespace CardsAndroid.Helpers
{
    public static class EditTextHelper
    {
        public static void OnPhoneAddtionalChanged(EditText editText, string input)
        {
            if (PhoneValidator.IsValidAdditionalPhone(input) == false)
            {
                editText.Text = editText.Text.Remove(editText.Text.Length - 1);
                editText.SetSelection(editText.Text.Length);
                Snackbar.Make(editText, string.Format(TranslationHelper.GetString("fieldsIncorrect"), 8) + " ",
                        Snackbar.LengthShort)
                    .Show();

                return;
            }

            // Returns when the input is blank or has no non-digit, so Text is rewritten only when
            // there is something to strip.
            if (string.IsNullOrWhiteSpace(input) || !Regex.IsMatch(input, @"[^\d]"))
            {
                return;
            }

            input = PhoneValidator.DeleteNotDigitChars(input);
            editText.Text = input;
            editText.SetSelection(editText.Text.Length);
        }

        public static void OnPhoneChanged(EditText editText, string input)
        {
            // Text is rewritten only when a character other than '+' or a digit appears; the
            // cursor then moves to the end.
            if (Regex.IsMatch(input, @"[^+\d]"))
            {
                editText.Text = PhoneValidator.DeleteNotValidChars(input, @"[^+\d]");
                editText.SetSelection(editText.Length());
            }
        }
    }
}
