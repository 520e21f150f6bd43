/*
 * Describes a promotion: its subscription, title, the dateFrom to dateTill window and which
 * account kinds it targets, read from camelCase JSON keys.
 */
using Newtonsoft.Json;
using System;

namespace SolroBex.Common.HTTP.Models
{
    public class PromotionModel
    {
        [JsonProperty("subscription")]
        public Subscription Subscription { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
        /// <summary>
        /// Non-nullable, so a missing key leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("dateFrom")]
        public DateTime DateFrom { get; set; }
        [JsonProperty("dateTill")]
        public DateTime DateTill { get; set; }
        [JsonProperty("isForNewAccount")]
        public bool IsForNewAccount { get; set; }
        [JsonProperty("isForFreeAccount")]
        public bool IsForFreeAccount { get; set; }
        /// <summary>
        /// The JSON key is spelled isForPayedAccount; the attribute must keep that spelling to
        /// match.
        /// </summary>
        [JsonProperty("isForPayedAccount")]
        public bool IsForPayedAccount { get; set; }
        [JsonProperty("isForEnterpriseAccount")]
        public bool IsForEnterpriseAccount { get; set; }
    }
}
