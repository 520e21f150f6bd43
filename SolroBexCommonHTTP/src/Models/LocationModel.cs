/*
 * Holds a location entirely as strings, coordinates included, and can report whether any field has
 * content, blank every field, or build an all-null instance.
 */
namespace SolroBex.Common.HTTP.Models
{
    public class LocationModel
    {
        public string Country { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Region { get; set; }
        public string Address { get; set; }
        public string Notes { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }

        /// <summary>
        /// True when at least one field has a non-whitespace value; a model whose fields are all
        /// null, empty or spaces gives false.
        /// </summary>
        public bool IsAnyInfoNotNull =>
            !(string.IsNullOrWhiteSpace(Country)
            && string.IsNullOrWhiteSpace(City)
            && string.IsNullOrWhiteSpace(PostalCode)
            && string.IsNullOrWhiteSpace(Region)
            && string.IsNullOrWhiteSpace(Address)
            && string.IsNullOrWhiteSpace(Notes)
            && string.IsNullOrWhiteSpace(Latitude)
            && string.IsNullOrWhiteSpace(Longitude));

        /// <summary>
        /// Nulls every field in place, after which IsAnyInfoNotNull returns false.
        /// </summary>
        public void Clear()
        {
            Country = null;
            Region = null;
            City = null;
            PostalCode = null;
            Notes = null;
            Address = null;
            Latitude = null;
            Longitude = null;
        }

        /// <summary>
        /// Returns a new instance with every field null, the same as a freshly constructed one.
        /// </summary>
        public static LocationModel GetDefault()
        {
            return new LocationModel
            {
                Country = null,
                City = null,
                PostalCode = null,
                Region = null,
                Address = null,
                Notes = null,
                Latitude = null,
                Longitude = null
            };
        }

    }
}
