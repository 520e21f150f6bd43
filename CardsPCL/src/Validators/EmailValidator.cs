using System;
using System.Text.RegularExpressions;

namespace CardsPCL.Validators
{
    public static class EmailValidator
    {
        static readonly Regex Pattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]{2,}$", RegexOptions.Compiled);

        /// <summary>One '@', no spaces, and a domain with a dot and a top level of two letters or more.</summary>
        public static bool IsValidEmail(string email) => !string.IsNullOrWhiteSpace(email) && Pattern.IsMatch(email.Trim());

        /// <summary>Returns the address trimmed; throws FormatException when it is not valid.</summary>
        public static string EmailValidation(string email) =>
            IsValidEmail(email) ? email.Trim() : throw new FormatException("Invalid e-mail: " + email);
    }
}
