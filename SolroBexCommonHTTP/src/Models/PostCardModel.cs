namespace SolroBex.Common.HTTP.Models
{
    /// <summary>
    /// Body of a personal card for POST/PUT /cards.
    /// </summary>
    public class PostCardModel
    {
        public int SubscriptionID { get; set; }
        public string Name { get; set; }
        public string Culture { get; set; }
        public bool IsPrimary { get; set; }
        public PersonModel Person { get; set; }
        public EmploymentModel Employment { get; set; }
    }
}
