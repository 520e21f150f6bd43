/*
 * Names a report type and its id, using lowercase JSON keys id and name.
 */
using Newtonsoft.Json;

namespace SolroBex.Common.HTTP.Models
{
    public class ReportType
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
