namespace SolroBex.Common.HTTP.Models
{
    /// <summary>
    /// Work details sent with a card; CompanyID links the card to a company.
    /// </summary>
    public class EmploymentModel
    {
        public string Position { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public int? CompanyID { get; set; }
    }
}
