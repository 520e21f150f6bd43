/*
 * Names a custom card link and its URL under a byte id.
 */
namespace SolroBex.Common.HTTP.Models
{
    public class CustomCardLink
    {
        public byte Id { get; set; }
        public string Name { get; set; }
        public string CustomCardLinkUrl { get; set; }
    }
}
