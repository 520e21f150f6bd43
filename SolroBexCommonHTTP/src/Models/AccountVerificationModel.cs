/*
 * Maps camelCase JSON keys such as actionJwt and validTill onto a verification action's JWT, token
 * and two non-nullable timestamps.
 */
using Newtonsoft.Json;
using System;

namespace SolroBex.Common.HTTP.Models
{
    public class AccountVerificationModel
    {
        [JsonProperty("actionJwt")]
        public string ActionJwt { get; set; }
        [JsonProperty("actionToken")]
        public string ActionToken { get; set; }
        [JsonProperty("validTill")]
        public DateTime ValidTill { get; set; }
        [JsonProperty("repeatAfter")]
        public DateTime RepeatAfter { get; set; }
    }
}
