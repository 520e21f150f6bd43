/*
 * Carries an account's integer identifier, nested inside card link data.
 */
using Newtonsoft.Json;

namespace SolroBex.Common.HTTP.Models
{
    public class Account
    {
        public int Id { get; set; }
    }
}
