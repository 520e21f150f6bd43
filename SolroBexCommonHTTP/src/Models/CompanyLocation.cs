/*
 * Stores a company's address parts with coordinates as nullable doubles, and converts them into
 * the all-string LocationModel.
 */
namespace SolroBex.Common.HTTP.Models
{
    public class CompanyLocation
    {
        public int Id { get; set; }

        public string Country { get; set; }
        public string PostalCode { get; set; }

        public string City { get; set; }

        public string Region { get; set; }

        public string Address { get; set; }

        public string Notes { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        /// <summary>
        /// Copies text fields unchanged; coordinates go through culture-dependent ToString with any
        /// comma swapped for a dot, so 12.5 printed as "12,5" becomes "12.5", and null stays null.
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
