/*
 * Builds relative endpoint paths for the API from private base segments. Each public property is
 * set once at type initialization, and only this class could reassign it. Every path starts with a
 * slash and carries no host.
 */
namespace SolroBex.Common.HTTP.Constants
{
    public static class SolroBexApi
    {
        /// <summary>
        /// API
        /// </summary>
        private const string AccountActionApiUrl = "/accountActions";
        private const string AccountsApiUrl = "/accounts";
        /// <summary>
        /// Nested under the accounts segment, giving "/accounts/AppleWallet"; its casing differs
        /// from the other segments and is kept as written.
        /// </summary>
        private const string AccountsAppleWalletApiUrl = "/accounts/AppleWallet";
        private const string AccountTokensUrl = "/accounttokens";
        private const string AttachmentsApiUrl = "/attachments";
        private const string CardlinksApiUrl = "/cardLinks";
        private const string CardsApiUrl = "/cards";
        private const string CompaniesApiUrl = "/companies";
        private const string PowerBiReportsUrl = "/PowerBIReports";

        /// <summary>
        /// Like the Apple Wallet path, contacts nest under accounts, giving "/accounts/contacts".
        /// </summary>
        private const string AccountContactApiUrl = "/accounts/contacts";

        /// <summary>
        /// Part URL_Api
        /// </summary>
        public static string AccountActionsMobileAccountVerificationUrl { get; private set; } = $"{AccountActionApiUrl}/MobileAccountVerification";
        /// <summary>
        /// Several properties, like this one, equal their base segment unchanged, so GET and CRUD
        /// calls for a resource share one path.
        /// </summary>
        public static string AccountActionsGetUrl { get; private set; } = $"{AccountActionApiUrl}";
        public static string AccountActionsPurgeUrl { get; private set; } = $"{AccountActionApiUrl}/AccountPurge";
        public static string AccountActionsMobileAccountNotificationSend { get; private set; } = $"{AccountActionApiUrl}/MobileAccountNotificationSend";

        public static string AccountsAuthorizeUrl { get; private set; } = $"{AccountsApiUrl}/authorize";
        /// <summary>
        /// The literal segment "this" sits where an id would otherwise go, giving
        /// "/accounts/this/acceptUserTerms".
        /// </summary>
        public static string AccountsAcceptUserTermsUrl { get; private set; } = $"{AccountsApiUrl}/this/acceptUserTerms";
        public static string AccountsDeleteUrl { get; private set; } = $"{AccountsApiUrl}";
        public static string AccountsSubscriptionUrl { get; private set; } = $"{AccountsApiUrl}/this/subscribe";
        public static string AccountsExists { get; private set; } = $"{AccountsApiUrl}/Exists";

        public static string AccountTokensGetUrl { get; private set; } = $"{AccountTokensUrl}";

        public static string AccountsAppleWalletGetUrl { get; private set; } = $"{AccountsAppleWalletApiUrl}";

        public static string AttachmentsPostUrl { get; private set; } = $"{AttachmentsApiUrl}";

        public static string CardLinksGetUrl { get; private set; } = $"{CardlinksApiUrl}";
        /// <summary>
        /// Despite its name, this resolves to "/cards", not "/cardLinks"; the "/links" piece is
        /// kept apart in CardLinksPutExt rather than joined here.
        /// </summary>
        public static string CardLinksPutUrl { get; private set; } = $"{CardsApiUrl}";
        public static string CardLinksPutExt { get; private set; } = "/links";

        public static string CardsCRUDUrl { get; private set; } = $"{CardsApiUrl}";
        /// <summary>
        /// Yields "/cards/v2.0", a versioned path beside the plain cards path.
        /// </summary>
        public static string CardsGetV2Url { get; private set; } = $"{CardsApiUrl}/v2.0";

        public static string CompaniesCRUDUrl { get; private set; } = $"{CompaniesApiUrl}";

        public static string AccountsContactCRUDUrl { get; private set; } = $"{AccountContactApiUrl}";

        public static string PowerBIReportsGetUrl { get; private set; } = $"{PowerBiReportsUrl}";
    }
}
