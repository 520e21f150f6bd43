/*
 * Holds one flag per subscription feature. Every flag starts false, so a new instance grants no
 * feature until the flags are set.
 */
namespace CardsPCL.Models.Promotion
{
    /// <summary>
    /// Features the account's subscriptions unlock (names in SolroBex.Common.HTTP.Constants.Subscriptions).
    /// </summary>
    public class SubscribtionFeaturesModel
    {
        public bool IsAvailableExtraEmploymentData { get; set; }
        public bool IsAvailableCompanyLogoInQr { get; set; }
        public bool IsAvailableExtraPersonData { get; set; }
        public bool IsAvailableHideCardCreateLink { get; set; }
        public bool IsProhibitionCorporateCardData { get; set; }
    }
}
