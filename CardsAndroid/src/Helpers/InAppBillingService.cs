using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;

namespace CardsAndroid.Helpers
{
    /// <summary>
    /// Store subscriptions through the billing plugin: one connection per call, closed afterwards.
    /// Failures (no billing service, unknown product, cancelled purchase) are thrown to the caller.
    /// </summary>
    public class InAppBillingService
    {
        public async Task<InAppBillingProduct> GetProductDetails(string subId)
        {
            var billing = CrossInAppBilling.Current;
            await Connect(billing);
            try
            {
                var products = await billing.GetProductInfoAsync(ItemType.Subscription, subId);
                return products.FirstOrDefault() ?? throw new InAppBillingPurchaseException(PurchaseError.ItemUnavailable, $"No product {subId}");
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// The payload travels with the purchase so the server can tie it to the account.
        /// </summary>
        public async Task<InAppBillingPurchase> PurchaseSubscription(string productId, string payload)
        {
            var billing = CrossInAppBilling.Current;
            await Connect(billing);
            try
            {
                return await billing.PurchaseAsync(productId, ItemType.Subscription, payload);
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        private static async Task Connect(IInAppBilling billing)
        {
            if (!await billing.ConnectAsync())
            {
                throw new InAppBillingPurchaseException(PurchaseError.BillingUnavailable, "Billing service is not available");
            }
        }
    }
}
