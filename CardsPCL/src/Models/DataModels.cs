using System.Collections.Generic;
using SolroBex.Common.HTTP.Models;

namespace CardsPCL.Models
{
    /// <summary>The company form of a card being edited (passed between screens as JSON).</summary>
    public class CompanyDataModel
    {
        public int CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string CompanyPhone { get; set; }
        public string CorporativePhone { get; set; }
        public string CompanyEmail { get; set; }
        public string Fax { get; set; }
        public string CorporativeSite { get; set; }
        public string LinesOfBusiness { get; set; }
        public string Clients { get; set; }
        public string FoundationYear { get; set; }
        public LocationModel Location { get; set; }
        public List<SocialNetworkModel> SocialNetworkModelList { get; set; }
    }

    /// <summary>The personal form of a card being edited (passed between screens as JSON).</summary>
    public class PersonalDataModel
    {
        public string MyCardName { get; set; }
        public string MyName { get; set; }
        public string MySurname { get; set; }
        public string MyMiddlename { get; set; }
        public string MyPhone { get; set; }
        public string MyHomePhone { get; set; }
        public string MyBirthDate { get; set; }
        public string MyEmail { get; set; }
        public string MySite { get; set; }
        public string MyDegree { get; set; }
        public string MyPosition { get; set; }
        public LocationModel Location { get; set; }
        public List<SocialNetworkModel> SocialNetworkModelList { get; set; }
    }

    /// <summary>Wraps one value so it serialises as a JSON object.</summary>
    public class AnyJsonObject<T>
    {
        public AnyJsonObject(T value) { Value = value; }
        public T Value { get; }
    }
}
