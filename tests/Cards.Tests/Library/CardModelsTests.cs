/*
 * Checks the conversion of edited form models into API request models, and the display values a
 * card derives from its data. Blank strings are trimmed or turned into null, numeric text is
 * parsed, and social icon flags are set only after SetSocialVisibilities is called.
 */
using System.Collections.Generic;
using CardsPCL.Helper;
using CardsPCL.Models;
using SolroBex.Common.HTTP.Models;
using Xunit;

namespace Cards.Tests.Library
{
    public class CardModelsTests
    {
        [Fact]
        public void EditedFormsBecomeRequestsWithBlanksAsNull()
        {
            // The padded name should come back trimmed, and the whitespace-only surname should
            // come back as null.
            var personal = new PersonalDataModel { MyName = " Ivan ", MySurname = " ", MyEmail = "i@m.ru", MyCardName = "Main" };
            var company = new CompanyDataModel { CompanyId = 4, CompanyName = "Acme ", CorporativePhone = "+1", FoundationYear = "0" };

            // The third argument becomes the card's SubscriptionID (3), and CompanyId 4 becomes
            // Employment.CompanyID.
            var card = DataModelsConverter.GetDataFromUsersCard(personal, company, 3);
            Assert.Equal(("Ivan", null, "i@m.ru", 4, "+1", 3), (card.Person.FirstName, card.Person.LastName, card.Employment.Email, card.Employment.CompanyID, card.Employment.Phone, card.SubscriptionID));
            // A location object is created even though the form gave none.
            Assert.NotNull(card.Person.Location);

            var companyCard = DataModelsConverter.GetDataFromCompanyCard(company);
            // The trailing space is trimmed from the company name, and a foundation year of "0"
            // gives null rather than the year 0.
            Assert.Equal(("Acme", (int?)null), (companyCard.Name, companyCard.FoundedYear));
            Assert.Equal(1999, DataModelsConverter.GetDataFromCompanyCard(new CompanyDataModel { FoundationYear = "1999" }).FoundedYear);

            // Wraps the API contact in the app's contact model. Converting it back turns the
            // whitespace-only description into null.
            var contact = new CardsPCL.Models.AccountContact(new SolroBex.Common.HTTP.Models.AccountContact { ContactID = 8, FirstName = "Ann", Description = "  " });
            var post = contact.GetDataFromContact();
            Assert.Equal((8, "Ann", null), (post.ContactID, post.FirstName, post.Description));
        }

        [Fact]
        public void CardShowsIconsOfFilledNetworksAndSite()
        {
            // One network has a URL and one has an empty URL; the empty one must not light any
            // icon.
            var qr = new QrModel
            {
                Person = new Person
                {
                    FirstName = "Ivan", LastName = "Petrov", SiteUrl = "https://ivan.example",
                    SocialNetworks = new List<SocialNetworkModel>
                    {
                        new SocialNetworkModel { SocialNetworkID = 7, ContactUrl = "https://t.me/ivan" },
                        new SocialNetworkModel { SocialNetworkID = 2, ContactUrl = "" }
                    }
                },
                Employment = new Employment { Position = "CEO", Phone = "+1" }
            };
            // The visibility flags are filled only by this call and are not derived when read.
            qr.SetSocialVisibilities();
            Assert.True(qr.SocialVisability.TgVisible && qr.SocialVisability.WebVisible);
            Assert.False(qr.SocialVisability.VkVisible || qr.SocialVisability.FbVisible);
            // FullName joins first and last name with one space; PhoneOnCard comes from
            // Employment.Phone.
            Assert.Equal(("Ivan Petrov", "+1"), (qr.FullName, qr.PhoneOnCard));
        }
    }
}
