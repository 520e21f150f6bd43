namespace SolroBex.Common.HTTP.Models
{
    /// <summary>
    /// A card update body that leaves the card's primary flag as it is.
    /// </summary>
    public class PersonalCardModelWithoutPrimary
    {
        public PersonModel Person { get; set; }
        public string Name { get; set; }
        public EmploymentModel Employment { get; set; }
        public string Culture { get; set; }
    }
}
