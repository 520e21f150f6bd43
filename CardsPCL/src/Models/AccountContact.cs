/*
 * Holds an account contact for display and editing. The copying constructor fills it from the
 * server model, and the parameterless one leaves it empty.
 */
using System;

namespace CardsPCL.Models
{
    /// <summary>
    /// A contact of the account as the app shows and edits it; ChangedSomething marks unsaved edits.
    /// </summary>
    public class AccountContact
    {
        public AccountContact() { }

        /// <summary>
        /// Copies every field except ChangedSomething, which starts false; a null contact throws
        /// NullReferenceException.
        /// </summary>
        public AccountContact(SolroBex.Common.HTTP.Models.AccountContact contact)
        {
            ContactID = contact.ContactID;
            FirstName = contact.FirstName;
            LastName = contact.LastName;
            Email = contact.Email;
            MobilePhone = contact.MobilePhone;
            Position = contact.Position;
            CompanyName = contact.CompanyName;
            Description = contact.Description;
            Image = contact.Image;
            Created = contact.Created;
        }

        public int ContactID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string MobilePhone { get; set; }
        public string Position { get; set; }
        public string CompanyName { get; set; }
        public string Description { get; set; }
        public SolroBex.Common.HTTP.Models.AttachmentModel Image { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// Neither constructor sets it, so it stays false until editing code sets it.
        /// </summary>
        public bool ChangedSomething { get; set; }
    }
}
