/*
 * Names a card and carries its integer id for card links.
 */
using Newtonsoft.Json;

namespace SolroBex.Common.HTTP.Models
{
    public class Card
    {
        public string Name { get; set; }
        public int Id { get; set; }
    }
}
