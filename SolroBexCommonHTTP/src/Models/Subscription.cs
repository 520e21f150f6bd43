/*
 * Describes a subscription: name, id, ValidTill date, trial flag, type, feature names and the
 * usage Limitations nested in AuthorizeModel.
 */
using System;
using System.Collections.Generic;

namespace SolroBex.Common.HTTP.Models
{
    public class Subscription
    {
        public AuthorizeModel.Limitations Limitations { get; set; }
        public List<string> Features { get; set; }
        public DateTime ValidTill { get; set; }
        public string Name { get; set; }
        public int Id { get; set; }
        public bool IsTrial { get; set; }
        public SubscriptionType SubscriptionType { get; set; }
    }
}
