/*
 * Names the resource keys the screens look up through TranslationHelper.GetString. A value here
 * must equal a key in the resource files exactly, letter case included, or the lookup returns
 * null.
 */
namespace CardsPCL.Localization
{
    /// <summary>Resource keys (TranslationHelper.GetString) the screens name through constants.</summary>
    public static class StringNames
    {
        /// <summary>
        /// The agreement and privacy policy addresses are resource texts too, so each culture's
        /// resources can hold its own address.
        /// </summary>
        public const string AgreementUrl = "agreementUrl";
        public const string AttachNfc = "attachNfc";
        public const string CheckInternetConnection = "checkInternetConnection";
        public const string EmailIncorrect = "emailIncorrect";
        public const string EnterEmail = "enterEmail";
        public const string FullAgreement = "fullAgreement";
        public const string LinkNfcText = "linkNfcText";
        public const string NfcHeader = "nfcHeader";
        public const string NfcNotSupported = "nfcNotSupported";
        public const string NfcUnavaible = "nfcUnavaible";
        /// <summary>
        /// The PremiumCancel keys are separate texts, links and span pieces for each way of
        /// cancelling premium: App Store, Google Play, the site and support.
        /// </summary>
        public const string PremiumCancelActivityHeader = "premiumCancelActivityHeader";
        public const string PremiumCancelAppStore = "premiumCancelAppStore";
        public const string PremiumCancelAppStoreLink = "premiumCancelAppStoreLink";
        public const string PremiumCancelAppStoreSpan = "premiumCancelAppStoreSpan";
        public const string PremiumCancelGooglePlay = "premiumCancelGooglePlay";
        public const string PremiumCancelGooglePlayLink = "premiumCancelGooglePlayLink";
        public const string PremiumCancelGooglePlaySpan1 = "premiumCancelGooglePlaySpan1";
        public const string PremiumCancelGooglePlaySpan2 = "premiumCancelGooglePlaySpan2";
        public const string PremiumCancelSite = "premiumCancelSite";
        public const string PremiumCancelSiteSpan = "premiumCancelSiteSpan";
        public const string PremiumCancelSupport = "premiumCancelSupport";
        public const string PremiumCancelSupportSpan = "premiumCancelSupportSpan";
        public const string PrivacyPolicyUrl = "privacyPolicyUrl";
        public const string RequestReExecutionTimeHasNotYetCome = "requestReExecutionTimeHasNotYetCome";
        public const string SmthngWentWrong = "smthngWentWrong";
        public const string TermsNeeded = "termsNeeded";
    }
}
