/*
 * Names a social network with its id and a contact URL.
 */
namespace SolroBex.Common.HTTP.Models
{
    public class SocialNetwork
    {
        public string ContactUrl { get; set; }
        public string Name { get; set; }
        public int Id { get; set; }
    }
}
