/*
 * Pairs a product id with its purchase token.
 */
namespace SolroBex.Common.HTTP.Models
{
    public class Receipt
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
    }
}
