/*
 * Carries a client name and promotion id for a verification request.
 */
using Newtonsoft.Json;

namespace SolroBex.Common.HTTP.Models
{
    public class AccountVerificationRequestModel
    {
        [JsonProperty("clientName")]
        public string ClientName { get; set; }

        [JsonProperty("promotionID")]
        public string PromotionId { get; set; }

        /// <summary>
        /// Starts as false, not null, and keeps a PascalCase JSON key.
        /// </summary>
        [JsonProperty("IsAcceptAdvertising")]
        public bool? IsAcceptAdvertising { get; set; } = false;
    }
}
