/*
 * Adds IsNullOrEmpty for strings and sequences. For a string, the string overload wins over the
 * IEnumerable<char> one, and for sequences Any() stops at the first element.
 */
using System.Collections.Generic;
using System.Linq;

namespace SolroBex.Common.HTTP.Extension
{
    public static class SystemExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> values)
        {
            return values == null || !values.Any();
        }

        public static bool IsNullOrEmpty<T>(this ICollection<T> values)
        {
            return values == null || !values.Any();
        }
    }

}
