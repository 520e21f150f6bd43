/*
 * Describes a card for the card list and adds derived texts: the full name, and the phone and
 * email to show, preferring the person's values over the employment ones. SetSocialVisibilities
 * turns the person's social networks and site into the icon flags, while GetCards in
 * DatabaseMethods fills those flags straight from the offline cache instead.
 */
using System.Collections.Generic;
using System.Linq;
using SolroBex.Common.HTTP.Models;

namespace CardsPCL.Models
{
    /// <summary>
    /// A card as the card list shows it. SocialVisability is worked out on the client from the
    /// person's social networks and site by SetSocialVisibilities.
    /// </summary>
    public class QrModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsPrimary { get; set; }
        public string Url { get; set; }
        public string QRColor { get; set; }
        public List<SolroBex.Common.HTTP.Models.AttachmentModel> Gallery { get; set; }
        public Company Company { get; set; }
        public Employment Employment { get; set; }
        public Person Person { get; set; }
        public SubscriptionModel Subscription { get; set; }
        /// <summary>
        /// Starts as an all-false model, so it is not null before SetSocialVisibilities runs.
        /// </summary>
        public SocialVisabilityModel SocialVisability { get; set; } = new SocialVisabilityModel();

        /// <summary>
        /// Joins the non-blank name parts with single spaces: first Anna, middle null, last Lee
        /// gives "Anna Lee", and no Person gives an empty string.
        /// </summary>
        public string FullName => string.Join(" ", new[] { Person?.FirstName, Person?.MiddleName, Person?.LastName }.Where(x => !string.IsNullOrWhiteSpace(x)));
        public string PositionOnCard => Employment?.Position;
        /// <summary>
        /// Falls back to the employment phone when the person's phone is null or whitespace, and is
        /// null when both are missing or Employment is null. EmailOnCard below follows the same
        /// rule.
        /// </summary>
        public string PhoneOnCard => string.IsNullOrWhiteSpace(Person?.MobilePhone) ? Employment?.Phone : Person.MobilePhone;
        public string EmailOnCard => string.IsNullOrWhiteSpace(Person?.Email) ? Employment?.Email : Person.Email;

        public void SetSocialVisibilities()
        {
            // Only networks with a non-blank address count, so an entry with an empty ContactUrl
            // shows no icon; a missing Person or network list gives no ids.
            var ids = new HashSet<int>((Person?.SocialNetworks ?? new List<SocialNetworkModel>())
                .Where(x => !string.IsNullOrWhiteSpace(x.ContactUrl)).Select(x => x.SocialNetworkID));
            // Ids 1 to 15 follow the order of SocialNetworks.Names (Facebook 1, Vkontakte 2, X 5
            // as Twitter), so that array and this mapping must change together. Other ids are
            // ignored, and the whole model is replaced, dropping any earlier flags.
            SocialVisability = new SocialVisabilityModel
            {
                FbVisible = ids.Contains(1), VkVisible = ids.Contains(2), LinkedInVisible = ids.Contains(3),
                InstVisible = ids.Contains(4), TwitterVisible = ids.Contains(5), YoutubeVisible = ids.Contains(6),
                TgVisible = ids.Contains(7), WhatsappVisible = ids.Contains(8), ViberVisible = ids.Contains(9),
                TiktokVisible = ids.Contains(10), OkVisible = ids.Contains(11), YandexZenVisible = ids.Contains(12),
                IcqVisible = ids.Contains(13), TenchatVisible = ids.Contains(14), SkypeVisible = ids.Contains(15),
                WebVisible = !string.IsNullOrWhiteSpace(Person?.SiteUrl)
            };
        }
    }

    /// <summary>Which contact icons a card shows (network ids as in Constants.SocialNetworks).</summary>
    public class SocialVisabilityModel
    {
        public bool VkVisible { get; set; }
        public bool TgVisible { get; set; }
        public bool InstVisible { get; set; }
        public bool FbVisible { get; set; }
        public bool WebVisible { get; set; }
        public bool LinkedInVisible { get; set; }
        public bool YoutubeVisible { get; set; }
        public bool TwitterVisible { get; set; }
        public bool TiktokVisible { get; set; }
        public bool YandexZenVisible { get; set; }
        public bool ViberVisible { get; set; }
        public bool WhatsappVisible { get; set; }
        public bool OkVisible { get; set; }
        public bool IcqVisible { get; set; }
        public bool TenchatVisible { get; set; }
        public bool SkypeVisible { get; set; }
    }

    /// <summary>The person on a card.</summary>
    public class Person
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string Email { get; set; }
        public string SiteUrl { get; set; }
        public string MobilePhone { get; set; }
        public List<SocialNetworkModel> SocialNetworks { get; set; }
    }
}
