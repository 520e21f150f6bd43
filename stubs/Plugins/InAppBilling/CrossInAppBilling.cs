// Stand-in of Plugin.InAppBilling. The stand-in device's store lists what the device's store listing
// file holds (DataDir/store-products.json) but no purchase goes through (the app stays unpaid). Only a
// test's own code may put products into Store.Products or set Store.ApprovePurchases to let a purchase
// complete.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using DeviceStandIn;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase, Subscription }

    public enum PurchaseState { Unknown, Purchased, Canceled, Pending }

    public enum PurchaseError { BillingUnavailable, ItemUnavailable, UserCancelled, GeneralError }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public string Payload { get; set; }
        public bool AutoRenewing { get; set; }
        public PurchaseState State { get; set; }
        public DateTime TransactionDateUtc { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message) : base(message) { PurchaseError = error; }
        public PurchaseError PurchaseError { get; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
    }

    public static class CrossInAppBilling
    {
        public static IInAppBilling Current => Store;

        /// <summary>The device's store. Nothing in it unless a test puts it there.</summary>
        public static StandInStore Store { get; } = new StandInStore();
    }

    public class StandInStore : IInAppBilling
    {
        public List<InAppBillingProduct> Products { get; } = new List<InAppBillingProduct>();
        public List<InAppBillingPurchase> Owned { get; } = new List<InAppBillingPurchase>();

        /// <summary>False: every purchase fails as on a device without a billing service.</summary>
        public bool ApprovePurchases { get; set; }

        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        /// <summary>
        /// Products and the store listing, DataDir/store-products.json (a JSON array of {productId, name,
        /// localizedPrice}); a listed product can be looked at, not bought.
        /// </summary>
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            var file = Path.Combine(Device.DataDir, "store-products.json");
            var listed = File.Exists(file)
                ? JsonSerializer.Deserialize<List<InAppBillingProduct>>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
                : new List<InAppBillingProduct>();
            return Task.FromResult<IEnumerable<InAppBillingProduct>>(Products.Concat(listed).Where(p => productIds.Contains(p.ProductId)).ToList());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            if (!ApprovePurchases) throw new InAppBillingPurchaseException(PurchaseError.BillingUnavailable, "Billing is not available on this device.");
            if (Products.All(p => p.ProductId != productId)) throw new InAppBillingPurchaseException(PurchaseError.ItemUnavailable, "Unknown product " + productId);
            var purchase = new InAppBillingPurchase
            {
                Id = Guid.NewGuid().ToString("N"), ProductId = productId, PurchaseToken = Guid.NewGuid().ToString("N"), Payload = payload,
                AutoRenewing = itemType == ItemType.Subscription, State = PurchaseState.Purchased, TransactionDateUtc = DateTime.UtcNow
            };
            Owned.Add(purchase);
            return Task.FromResult(purchase);
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
            Task.FromResult<IEnumerable<InAppBillingPurchase>>(Owned.ToList());
    }
}
