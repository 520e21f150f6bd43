/*
 * Describes a report: numeric id, name, string report id, its ReportType, a service URL and a
 * common flag, read from camelCase JSON.
 */
using Newtonsoft.Json;

namespace SolroBex.Common.HTTP.Models
{
    public class ReportModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("reportID")]
        public string ReportID { get; set; }
        [JsonProperty("reportType")]
        public ReportType ReportType { get; set; }
        [JsonProperty("reportServiceUrl")]
        public string ReportServiceUrl { get; set; }
        [JsonProperty("isCommon")]
        public bool IsCommon { get; set; }
    }
}
