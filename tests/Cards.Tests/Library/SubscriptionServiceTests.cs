using System;
using System.Collections.Generic;
using CardsPCL.Services;
using SolroBex.Common.HTTP.Models;
using Xunit;
using Limitations = SolroBex.Common.HTTP.Models.AuthorizeModel.Limitations;

namespace Cards.Tests.Library
{
    public class SubscriptionServiceTests
    {
        static Subscription Sub(int id, int cardsLeft, int days = 365, params string[] features) => new Subscription
        {
            Id = id, ValidTill = DateTime.UtcNow.AddDays(days), Features = new List<string>(features),
            Limitations = new Limitations { CardsRemaining = cardsLeft }
        };

        static SubscriptionService Apply(params Subscription[] subscriptions)
        {
            // The constructor gets null because only ApplySubscriptions and the derived members
            // are used.
            var service = new SubscriptionService(null);
            service.ApplySubscriptions(new List<Subscription>(subscriptions));
            return service;
        }

        [Fact]
        public void FreeAccountIsNotPremium()
        {
            var free = Apply(Sub(1, 1));
            Assert.False(free.IsPremium);
            Assert.False(free.IsCorporate);
            Assert.Equal(1, free.CardsRemaining);
            Assert.False(free.IsFreeCardCreated);
            // No free cards left means the free card has already been created.
            Assert.True(Apply(Sub(1, 0)).IsFreeCardCreated);
            Assert.False(free.HasPromo());
        }

        [Fact]
        public void StoreSubscriptionIsPersonalPremiumWithItsFeatures()
        {
            // With id 3 active, the cards count (9) comes from the paid subscription, not the free
            // one's 0, and LastNotFullPremiumId is 3.
            var paid = Apply(Sub(1, 0), Sub(3, 9, 365, "CompanyLogoInQr", "HideCardCreateLink"));
            Assert.True(paid.IsPremium);
            Assert.True(paid.HasYearStorePremium);
            Assert.False(paid.IsCorporate);
            Assert.Equal(9, paid.CardsRemaining);
            Assert.Equal(3, paid.LastNotFullPremiumId);
            Assert.True(paid.Features.IsAvailableCompanyLogoInQr && paid.Features.IsAvailableHideCardCreateLink);
            Assert.False(paid.Features.IsProhibitionCorporateCardData);
        }

        [Fact]
        public void OtherPaidSubscriptionIsCorporate()
        {
            // A paid id other than 3 counts as corporate, and its SubscriptionConstraint feature
            // turns on the corporate data restriction.
            var corporate = Apply(Sub(1, 0), Sub(7, 2, 30, "SubscriptionConstraint"));
            Assert.True(corporate.IsCorporate && corporate.IsPremium && corporate.Features.IsProhibitionCorporateCardData);
            Assert.False(corporate.HasYearStorePremium);
        }

        [Fact]
        public void ExpiredSubscriptionGrantsNothing()
        {
            // The subscription expired a day ago, so it adds neither premium nor features, and the
            // free one's 0 cards remain.
            var expired = Apply(Sub(1, 0), Sub(3, 9, -1, "CompanyLogoInQr"));
            Assert.False(expired.IsPremium);
            Assert.Equal(0, expired.CardsRemaining);
            Assert.False(expired.Features.IsAvailableCompanyLogoInQr);
        }

        [Fact]
        public void ResetSubscriptionsForgetsTheAccount()
        {
            var service = Apply(Sub(3, 9, 365, "HideCardCreateLink"));
            service.ResetSubscriptions();
            Assert.False(service.IsPremium);
            Assert.Equal(0, service.CardsRemaining);
            Assert.False(service.Features.IsAvailableHideCardCreateLink);
            // A null list clears Subscriptions instead of throwing.
            service.ApplySubscriptions(null);
            Assert.Empty(service.Subscriptions);
        }
    }
}
