/*
 * Names a subscription type under an integer id.
 */
namespace SolroBex.Common.HTTP.Models
{
    public class SubscriptionType
    {
        public string Name { get; set; }
        public int Id { get; set; }
    }
}
