namespace SolroBex.Common.HTTP.Models
{
    /// <summary>
    /// Body of a contact update (PUT /accounts/contacts); AttachmentID is the contact's photo.
    /// </summary>
    public class PostContactModel
    {
        public int ContactID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string MobilePhone { get; set; }
        public string Position { get; set; }
        public string CompanyName { get; set; }
        public string Description { get; set; }
        public int? AttachmentID { get; set; }
    }
}
