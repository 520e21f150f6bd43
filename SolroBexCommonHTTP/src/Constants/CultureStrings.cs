/*
 * Maps two-letter language codes to full culture names, e.g. "ru" to "ru-RU"; any other code has
 * no entry.
 */
using System.Collections.Generic;
namespace SolroBex.Common.HTTP.Constants
{
    /// <summary>
    /// Class describe culture strings
    /// </summary>
    public static class CultureStrings
    {
        public static readonly Dictionary<string, string> CultureMap = new Dictionary<string, string>()
        { { "en", "en-US" }, { "ru", "ru-RU" } };
    }
}
