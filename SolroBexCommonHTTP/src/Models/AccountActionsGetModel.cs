/*
 * Holds an account action's status, which the retry policy keeps polling until Processed has a
 * value.
 */
using Newtonsoft.Json;
using System;

namespace SolroBex.Common.HTTP.Models
{
    public class AccountActionsGetModel
    {
        public string AccountClientJwt { get; set; }
        public DateTime? Acknowledged { get; set; }
        public DateTime? Processed { get; set; }
        public string AccountClientToken { get; set; }
    }
}
