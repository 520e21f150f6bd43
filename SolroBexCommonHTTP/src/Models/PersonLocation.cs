/*
 * Stores a person's address parts and nullable double coordinates, and converts them into the
 * string-only LocationModel.
 */
namespace SolroBex.Common.HTTP.Models
{
    public class PersonLocation
    {
        public int Id { get; set; }

        public string Country { get; set; }

        public string PostalCode { get; set; }

        public string Region { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string Notes { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        /// <summary>
        /// Text fields pass through as is; each coordinate is formatted with the current culture
        /// and any comma replaced by a dot, so "48,2" becomes "48.2" while null stays null.
        /// </summary>
        public LocationModel ToLocationModel()
        {
            return new LocationModel
            {
                Address = Address,
                Country = Country,
                Region = Region,
                City = City,
                PostalCode = PostalCode,
                Notes = Notes,
                Latitude = Latitude?.ToString()?.Replace(',', '.'),
                Longitude = Longitude?.ToString()?.Replace(',', '.')
            };
        }
    }
}
