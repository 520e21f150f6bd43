/*
 * Checks that DatabaseMethods keeps sign-in, cards, flip states, the ETag, subscriptions and a map
 * hint in device storage. Each step uses a new DatabaseMethods instance, so every value read back
 * must have come from storage and not from the object. Each Clean method empties its table, which
 * restores defaults for the next reader.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CardsPCL.Database;
using CardsPCL.Interfaces;
using CardsPCL.Services;
using CommonServiceLocator;
using SolroBex.Common.HTTP.Models;
using Xunit;

namespace Cards.Tests.Library
{
    public class DatabaseMethodsTests : LibraryTest
    {
        [Fact]
        public void SignInIsKeptAcrossInstancesUntilLogOut()
        {
            new DatabaseMethods().InsertLoginAfter("jwt-1", "https://acc/1", 1);
            new DatabaseMethods().InsertAccountEmail("ivan@mail.example");
            // The second sign-in replaces the first one's token and URL, but the email stored
            // between the two calls survives.
            new DatabaseMethods().InsertLoginAfter("jwt-2", "https://acc/2", 3);

            var db = new DatabaseMethods();
            Assert.True(db.UserExists());
            Assert.Equal(("jwt-2", "https://acc/2", "ivan@mail.example"), (db.GetAccessJwt(), db.GetAccountUrl(), db.GetAccountEmail()));

            db.CleanLoginAfterTable();
            Assert.False(new DatabaseMethods().UserExists());
            Assert.Null(new DatabaseMethods().GetAccessJwt());
        }

        [Fact]
        public void CardsAndFlipStatesComeBackInOrder()
        {
            var db = new DatabaseMethods();
            // The cards are inserted with id 5 first and id 2 second. Names come back in insertion
            // order, not id order.
            foreach (var (id, name) in new[] { (5, "Main"), (2, "Work") })
                db.InsertCard(name, id, "http://c/" + id, "e@w", "+1", "CEO", "Ivan", "I", "Petrov", "p@m", "+7",
                    true, false, false, false, true, false, false, false, false, false, false, false, false, false, false, false,
                    1, "Free", new DateTime(2100, 1, 1));
            db.InsertCardStatus(5, true);
            // A second status for the same card replaces the first, so one row remains and it
            // holds the later value, false.
            db.InsertCardStatus(5, false);
            // The quotes belong to the ETag and must be stored and returned as written.
            db.InsertEtag("\"r7\"");

            var again = new DatabaseMethods();
            Assert.Equal(new[] { "Main", "Work" }, again.GetCard());
            var first = again.GetCards()[0];
            Assert.Equal((5, "Petrov", true, false, 1), (first.Id, first.Person.LastName, first.SocialVisability.VkVisible, first.SocialVisability.TgVisible, first.Subscription.Id));
            Assert.False(again.GetCardStatusList().Single().IsFlipped);
            Assert.Equal("\"r7\"", again.GetEtag());

            again.CleanCard();
            Assert.Empty(new DatabaseMethods().GetCard());
        }

        [Fact]
        public void AppliedSubscriptionsAreCachedForOfflineStarts()
        {
            // Cast to the concrete type to reach ApplySubscriptions. InsertSubscriptionStatus
            // takes no argument and stores the subscriptions held by this shared service.
            var service = (SubscriptionService)ServiceLocator.Current.GetInstance<ISubscriptionService>();
            service.ApplySubscriptions(new() { new Subscription { Id = 3, ValidTill = DateTime.UtcNow.AddDays(9), Features = new() { "CompanyLogoInQr" } } });
            new DatabaseMethods().InsertSubscriptionStatus();

            var cached = new DatabaseMethods().GetSubscriptionStatus();
            Assert.Equal(3, cached.Single().Id);
            new DatabaseMethods().CleanSubscriptionStatus();
            Assert.Empty(new DatabaseMethods().GetSubscriptionStatus());
        }

        [Fact]
        public async Task RestoreKeepsStoredRows()
        {
            new DatabaseMethods().InsertMapHint(false);
            // Restoring the database must keep the stored hint value, false. Only cleaning the
            // table brings back the default, true.
            await new InitalizerDataBaseService().RestoreDB();
            Assert.False(new DatabaseMethods().GetShowMapHint());
            new DatabaseMethods().CleanDifferentPurposesTable();
            Assert.True(new DatabaseMethods().GetShowMapHint());
        }
    }
}
