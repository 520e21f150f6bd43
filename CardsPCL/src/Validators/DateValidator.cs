/*
 * Accepts a birth date only as day.month.year or year-month-day, e.g. "05.03.1990" or
 * "1990-03-05"; blank input fails and leaves the default date.
 */
using System;
using System.Globalization;

namespace CardsPCL.Validators
{
    public class DateValidator
    {
        static readonly string[] AllowedFormats = { "dd.MM.yyyy", "yyyy-MM-dd" };

        public static bool BirthdateIsValid(string birthDateString, out DateTime birthDate)
        {
            birthDate = default;
            return !string.IsNullOrWhiteSpace(birthDateString) && DateTime.TryParseExact(birthDateString, AllowedFormats,
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out birthDate);
        }
    }
}
