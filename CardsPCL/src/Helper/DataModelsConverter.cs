/*
 * Maps local card and contact data into the request models sent to the server. Text fields pass
 * through NullIfEmpty, so blank or whitespace values become null and the rest are trimmed.
 * GetDataFromUsersCard builds a personal card from the person's data plus the company phone and
 * id. GetDataFromCompanyCard builds a company card, and GetDataFromContact is an extension on a
 * contact.
 */
using System;
using CardsPCL.Models;
using SolroBex.Common.HTTP.Models;

namespace CardsPCL.Helper
{
    public static class DataModelsConverter
    {
        public static PostCardModel GetDataFromUsersCard(PersonalDataModel personalDataModel, CompanyDataModel companyDataModel, int subscriptionId)
        {
            // The null-conditional on Location means a missing location gives a LocationModel with
            // every field null instead of throwing.
            var locationModel = new LocationModel
            {
                Country = NullIfEmpty(personalDataModel.Location?.Country),
                PostalCode = NullIfEmpty(personalDataModel.Location?.PostalCode),
                Region = NullIfEmpty(personalDataModel.Location?.Region),
                Address = NullIfEmpty(personalDataModel.Location?.Address),
                City = NullIfEmpty(personalDataModel.Location?.City),
                Notes = NullIfEmpty(personalDataModel.Location?.Notes),
                Latitude = NullIfEmpty(personalDataModel.Location?.Latitude),
                Longitude = NullIfEmpty(personalDataModel.Location?.Longitude)
            };
            // The phone is the company's corporate phone, not the person's; a CompanyId of 0 is
            // sent as null, meaning no company.
            var employmentModel = new EmploymentModel
            {
                Position = NullIfEmpty(personalDataModel.MyPosition),
                Phone = NullIfEmpty(companyDataModel.CorporativePhone),
                Email = NullIfEmpty(personalDataModel.MyEmail),
                CompanyID = companyDataModel.CompanyId != 0 ? companyDataModel.CompanyId : null
            };

            // The person and employment emails both come from MyEmail; SocialNetworks is assigned
            // directly, without NullIfEmpty.
            var personModel = new PersonModel
            {
                FirstName = NullIfEmpty(personalDataModel.MyName),
                LastName = NullIfEmpty(personalDataModel.MySurname),
                MiddleName = NullIfEmpty(personalDataModel.MyMiddlename),
                MobilePhone = NullIfEmpty(personalDataModel.MyPhone),
                HomePhone = NullIfEmpty(personalDataModel.MyHomePhone),
                BirthDate = NullIfEmpty(personalDataModel.MyBirthDate),
                Email = NullIfEmpty(personalDataModel.MyEmail),
                SiteUrl = NullIfEmpty(personalDataModel.MySite),
                Education = NullIfEmpty(personalDataModel.MyDegree),

                Location = locationModel,

                SocialNetworks = personalDataModel.SocialNetworkModelList
            };

            // Culture is fixed to ru_RU and IsPrimary to false for every card built here.
            return new PostCardModel
            {
                SubscriptionID = subscriptionId,
                Name = NullIfEmpty(personalDataModel.MyCardName),
                Culture = "ru_RU",
                IsPrimary = false,

                Person = personModel,

                Employment = employmentModel
            };
        }

        public static CompanyCardModel GetDataFromCompanyCard(CompanyDataModel companyDataModel)
        {
            var location = new LocationModel
            {
                Country = NullIfEmpty(companyDataModel.Location?.Country),
                PostalCode = NullIfEmpty(companyDataModel.Location?.PostalCode),
                Region = NullIfEmpty(companyDataModel.Location?.Region),
                Address = NullIfEmpty(companyDataModel.Location?.Address),
                City = NullIfEmpty(companyDataModel.Location?.City),
                Notes = NullIfEmpty(companyDataModel.Location?.Notes),
                Latitude = NullIfEmpty(companyDataModel.Location?.Latitude),
                Longitude = NullIfEmpty(companyDataModel.Location?.Longitude)
            };

            // FoundationYear "0" or empty becomes null; any other value goes to int.Parse, so " "
            // or "19x5" throws FormatException, while "1998" gives 1998.
            return new CompanyCardModel
            {
                Name = NullIfEmpty(companyDataModel.CompanyName),
                Phone = NullIfEmpty(companyDataModel.CompanyPhone),
                Fax = NullIfEmpty(companyDataModel.Fax),
                Email = NullIfEmpty(companyDataModel.CompanyEmail),
                SiteUrl = NullIfEmpty(companyDataModel.CorporativeSite),
                FoundedYear = (companyDataModel.FoundationYear != "0" && !string.IsNullOrEmpty(companyDataModel.FoundationYear))
                    ? int.Parse(companyDataModel.FoundationYear)
                    : default(int?),
                Activity = NullIfEmpty(companyDataModel.LinesOfBusiness),
                Customers = NullIfEmpty(companyDataModel.Clients),

                Location = location,

                SocialNetworks = companyDataModel.SocialNetworkModelList
            };
        }

        /// <summary>
        /// ContactID is assigned unchanged; only the text fields are normalized.
        /// </summary>
        public static PostContactModel GetDataFromContact(this CardsPCL.Models.AccountContact contact)
        {
            return new PostContactModel
            {
                ContactID = contact.ContactID,
                FirstName = NullIfEmpty(contact.FirstName),
                LastName = NullIfEmpty(contact.LastName),
                Email = NullIfEmpty(contact.Email),
                MobilePhone = NullIfEmpty(contact.MobilePhone),
                Position = NullIfEmpty(contact.Position),
                CompanyName = NullIfEmpty(contact.CompanyName),
                Description = NullIfEmpty(contact.Description)
            };
        }

        /// <summary>
        /// Examples: null, "" and "   " give null; "  abc " gives "abc".
        /// </summary>
        private static string NullIfEmpty(string value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
