/*
 * Binds a token string to an account id and its ValidTill time, using camelCase JSON keys.
 */
using Newtonsoft.Json;
using System;

namespace SolroBex.Common.HTTP.Models
{
    public class TokenModel
    {
        [JsonProperty("accountID")]
        public int AccountID { get; set; }
        [JsonProperty("token")]
        public string Token { get; set; }
        [JsonProperty("validTill")]
        public DateTime ValidTill { get; set; }
    }
}
