/*
 * Static checks and clean-ups for phone number strings: a character pattern check, a length check
 * and removal of unwanted characters.
 */
using System.Text.RegularExpressions;

namespace CardsPCL.Validators
{
    public class PhoneValidator
    {
        public static bool IsValidChars(string number)
        {
            // Requires a leading plus or digit and a final digit, with a run of digits between
            // them.
            return Regex.IsMatch(number, "^(\\+|\\d)(?:[0-9]●?){5,14}[0-9]$", RegexOptions.Compiled);
        }

        public static bool IsValid(string number, bool isWithExtras = false)
        {
            if (string.IsNullOrWhiteSpace(number))
                return false;

            // Plain numbers must be 3 to 16 characters long, and numbers with extras 3 to 32.
            if (number.Length <= (isWithExtras ? 32 : 16))
                return number.Length > 2;
            
            return false;
        }

        /// <summary>
        /// By default keeps only digits and plus signs, e.g. "+7 (912) 345" becomes "+7912345".
        /// </summary>
        public static string DeleteNotValidChars(string number, string pattern = "[^+\\d]")
        {
            return Regex.Replace(number, pattern, string.Empty);
        }

        public static bool IsValidAdditionalPhone(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return true;

            return TextFieldsValidator.MaxLengthValidation(input, 8);
        }

        public static string DeleteNotDigitChars(string number)
        {
            return Regex.Replace(number, $"[^\\d]", string.Empty);
        }
    }
}
