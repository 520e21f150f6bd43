using System;

namespace SolroBex.Common.HTTP.Models
{
    /// <summary>
    /// A contact of the account as the server returns it.
    /// </summary>
    public class AccountContact
    {
        public int ContactID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string MobilePhone { get; set; }
        public string Position { get; set; }
        public string CompanyName { get; set; }
        public string Description { get; set; }
        public AttachmentModel Image { get; set; }
        public DateTime Created { get; set; }
    }
}
