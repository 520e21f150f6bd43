/*
 * A reduced subscription view with only name, id and ValidTill.
 */
using System;

namespace SolroBex.Common.HTTP.Models
{
    public class SubscriptionModel
    {
        public DateTime ValidTill { get; set; }
        public string Name { get; set; }
        public int Id { get; set; }
    }
}
