/*
 * Holds a card as the server lists it, with its company, employment, person and subscription
 * nested and a gallery of attachments; CardsDataModel reuses every field for a single card.
 */
using System.Collections.Generic;

namespace SolroBex.Common.HTTP.Models
{
    /// <summary>
    /// One card of the account's card list.
    /// </summary>
    public class CardListModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsPrimary { get; set; }
        public string Url { get; set; }
        public string QRColor { get; set; }
        public Company Company { get; set; }
        public List<AttachmentModel> Gallery { get; set; }
        public Employment Employment { get; set; }
        public PersonModel Person { get; set; }
        public SubscriptionModel Subscription { get; set; }
    }
}
