/*
 * Links a card to an account under a URL, with public and default flags.
 */
namespace SolroBex.Common.HTTP.Models
{
    public class CardLinkModel
    {
        public bool IsPublic { get; set; }
        public bool IsDefault { get; set; }
        public string Url { get; set; }
        public Account Account { get; set; }
        public Card Card { get; set; }
    }
}
