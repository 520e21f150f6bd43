/*
 * Contract for subscription state: premium and corporate flags, features, remaining cards and
 * promotion, with methods to reset the state or apply subscriptions from the server. EnterHelper
 * reads PromotionId only after HasPromo returns true.
 */
using System.Collections.Generic;
using CardsPCL.Models;
using CardsPCL.Models.Promotion;
using SolroBex.Common.HTTP.Models;

namespace CardsPCL.Interfaces
{
    public interface ISubscriptionService
    {
        string PromotionId { get; }
        SubscribtionFeaturesModel Features { get; set; }
        bool IsPremium { get; }
        bool IsCorporate { get; }
        bool IsFreeCardCreated { get; set; }
        int LastNotFullPremiumId { get; set; }
        bool HasYearStorePremium { get; }
        int CardsRemaining { get; }
        bool IsWaitPremiumPurchase { get; set; }

        void ResetFeatures();

        void ResetCardsRemaining();

        void ResetSubscriptions();

        void ApplySubscriptions(List<Subscription> subscriptions);

        void InitPremiumFeatures(Subscription subscription);

        bool HasPromo();

        void InitPromoFeatures();

        /// <summary>
        /// Static interface property shared by every implementation; only its setter is public.
        /// </summary>
        public static PromotionModel PromotionForNew { private get; set; }
    }
}
