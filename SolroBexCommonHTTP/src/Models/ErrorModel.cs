/*
 * Carries an error's code, message and trace identifier.
 */
namespace SolroBex.Common.HTTP.Models
{
    public class ErrorModel
    {
        public string TraceIdentifier { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
    }
}
