/*
 * Links a social network id to a contact URL.
 */
namespace SolroBex.Common.HTTP.Models
{
    public class SocialNetworkModel
    {
        public int SocialNetworkID { get; set; }
        public string ContactUrl { get; set; }
    }
}
