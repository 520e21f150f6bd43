namespace SolroBex.Common.HTTP.Models
{
    /// <summary>
    /// A company as the server returns it inside a card: its posted fields plus id and logo.
    /// </summary>
    public class Company : CompanyCardModel
    {
        public int Id { get; set; }
        public AttachmentModel Logo { get; set; }
    }
}
