/*
 * Wraps a single integer Id in its own object.
 */
namespace SolroBex.Common.HTTP.Models
{
    public class IdResponse
    {
        public int Id { get; set; }
    }
}
