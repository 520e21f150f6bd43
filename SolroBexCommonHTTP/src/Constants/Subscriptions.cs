/*
 * Groups subscription-related values: feature names, storage key names ending in "SS", and two
 * integer ids.
 */
namespace SolroBex.Common.HTTP.Constants
{
    /// <summary>
    /// Class describe subscribe strings
    /// </summary>
    public static class Subscriptions
    {
        public const string ExtraEmploymentData = "ExtraEmploymentData";
        public const string CompanyLogoInQr = "CompanyLogoInQr";
        public const string ExtraPersonData = "ExtraPersonData";
        public const string HideCardCreateLink = "HideCardCreateLink";
        public const string SubscriptionConstraint = "SubscriptionConstraint";

        public const string logPathSS = "pathToLogSS";
        /// <summary>
        /// The stored value is "subcriptionJSONSS", spelled differently from the constant name;
        /// anything keyed by it depends on that exact text.
        /// </summary>
        public const string subscriptionJsonSS = "subcriptionJSONSS";
        public const string accountIdSS = "accountIdSS";
        public const string subscribeIsStartScreenSS = "subscribeIsStartScreenSS";

        public const int personalApple = 2;
        public const int personalGoogle = 3;
    }
}
