/*
 * Describes a job: phone, email, position and the employing Company.
 */
namespace SolroBex.Common.HTTP.Models
{
    public class Employment
    {
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Position { get; set; }
        public Company Company { get; set; }
    }
}
