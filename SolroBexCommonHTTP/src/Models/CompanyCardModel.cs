/*
 * Carries the company fields a client sends; Company extends it with the server's Id and Logo, so
 * these fields come back inside a card.
 */
using System.Collections.Generic;

namespace SolroBex.Common.HTTP.Models
{
    /// <summary>
    /// Body of a company for POST/PUT /companies.
    /// </summary>
    public class CompanyCardModel
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string SiteUrl { get; set; }
        public int? FoundedYear { get; set; }
        public string Activity { get; set; }
        public string Customers { get; set; }
        public LocationModel Location { get; set; }
        public List<SocialNetworkModel> SocialNetworks { get; set; }
        /// <summary>
        /// An id for the logo, where a returned Company holds the logo itself as an AttachmentModel
        /// in Logo.
        /// </summary>
        public int? LogoAttachmentID { get; set; }
    }
}
