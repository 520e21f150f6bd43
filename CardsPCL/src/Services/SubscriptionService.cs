using System;
using System.Collections.Generic;
using System.Linq;
using CardsPCL.Constants;
using CardsPCL.Interfaces;
using CardsPCL.Models.Promotion;
using Serilog;
using SolroBex.Common.HTTP.Models;
using SubscriptionNames = SolroBex.Common.HTTP.Constants.Subscriptions;

namespace CardsPCL.Services
{
    /// <summary>
    /// What the account may use, from the subscriptions the server sends at sign-in: only
    /// subscriptions still valid count. The free subscription (and the card-holder one) is not
    /// premium; a paid subscription bought in a store is personal, any other paid one is corporate.
    /// </summary>
    public class SubscriptionService : ISubscriptionService
    {
        private readonly ILogger _logger;

        public SubscriptionService(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>The subscriptions last applied (kept by DatabaseMethods for offline starts).</summary>
        public List<Subscription> Subscriptions { get; private set; } = new List<Subscription>();

        /// <summary>No promotion source exists in the app (PromotionForNew can only be read by the interface).</summary>
        public string PromotionId => null;

        public SubscribtionFeaturesModel Features { get; set; } = new SubscribtionFeaturesModel();

        public bool IsPremium => Active.Any(s => s.Id != Other.FreeSubscriptionId && s.Id != Other.CardHolderSubscriptionId);

        public bool IsCorporate => Active.Any(s => !IsPersonal(s.Id));

        public bool IsFreeCardCreated { get; set; }

        public int LastNotFullPremiumId { get; set; }

        public bool HasYearStorePremium => Active.Any(s => s.Id == SubscriptionNames.personalApple || s.Id == SubscriptionNames.personalGoogle);

        public int CardsRemaining { get; private set; }

        public bool IsWaitPremiumPurchase { get; set; }

        private IEnumerable<Subscription> Active => Subscriptions.Where(s => s.ValidTill > DateTime.UtcNow);

        private static bool IsPersonal(int id) => id == Other.FreeSubscriptionId || id == Other.CardHolderSubscriptionId
            || id == SubscriptionNames.personalApple || id == SubscriptionNames.personalGoogle;

        public void ResetFeatures() => Features = new SubscribtionFeaturesModel();

        public void ResetCardsRemaining() => CardsRemaining = 0;

        public void ResetSubscriptions()
        {
            Subscriptions = new List<Subscription>();
            ResetFeatures();
            ResetCardsRemaining();
            IsFreeCardCreated = false;
            IsWaitPremiumPurchase = false;
            LastNotFullPremiumId = 0;
        }

        /// <summary>
        /// Features and cards remaining are summed over the valid subscriptions; the free card
        /// counts as created once the free subscription has no card left.
        /// </summary>
        public void ApplySubscriptions(List<Subscription> subscriptions)
        {
            Subscriptions = subscriptions?.Where(s => s != null).ToList() ?? new List<Subscription>();
            ResetFeatures();
            ResetCardsRemaining();
            foreach (var subscription in Active)
            {
                InitPremiumFeatures(subscription);
                CardsRemaining += Math.Max(0, subscription.Limitations?.CardsRemaining ?? 0);
            }
            var free = Active.FirstOrDefault(s => s.Id == Other.FreeSubscriptionId);
            IsFreeCardCreated = free != null && (free.Limitations?.CardsRemaining ?? 0) <= 0;
            var notFull = Active.Where(s => s.Id != Other.FreeSubscriptionId && (s.Limitations?.CardsRemaining ?? 0) > 0).Select(s => s.Id).ToList();
            LastNotFullPremiumId = notFull.Count > 0 ? notFull.Max() : 0;
            _logger?.Debug("Subscriptions applied: {Ids}", string.Join(",", Subscriptions.Select(s => s.Id)));
        }

        public void InitPremiumFeatures(Subscription subscription)
        {
            foreach (var feature in subscription?.Features ?? new List<string>())
            {
                switch (feature)
                {
                    case SubscriptionNames.ExtraEmploymentData: Features.IsAvailableExtraEmploymentData = true; break;
                    case SubscriptionNames.CompanyLogoInQr: Features.IsAvailableCompanyLogoInQr = true; break;
                    case SubscriptionNames.ExtraPersonData: Features.IsAvailableExtraPersonData = true; break;
                    case SubscriptionNames.HideCardCreateLink: Features.IsAvailableHideCardCreateLink = true; break;
                    case SubscriptionNames.SubscriptionConstraint: Features.IsProhibitionCorporateCardData = true; break;
                }
            }
        }

        public bool HasPromo() => PromotionId != null;

        /// <summary>Nothing to apply while no promotion is known.</summary>
        public void InitPromoFeatures()
        {
        }
    }
}
