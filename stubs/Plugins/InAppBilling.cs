// Stand-in of Plugin.InAppBilling: a store that answers unpaid; only a test's own call (CrossInAppBilling.SetPurchase) puts a purchase in it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseState
    {
        Unknown,
        Purchased,
        Canceled
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public PurchaseState State { get; set; }
        public string PurchaseToken { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(string message) : base(message) { }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
        Task<bool> ConsumePurchaseAsync(string productId, string transactionIdentifier);
    }

    public static class CrossInAppBilling
    {
        private static readonly List<InAppBillingPurchase> Purchases = new List<InAppBillingPurchase>();

        public static IInAppBilling Current { get; } = new Store();

        /// <summary>For tests only: records a paid purchase of the product, as if the user had paid in the store.</summary>
        public static void SetPurchase(string productId)
        {
            lock (Purchases)
                Purchases.Add(new InAppBillingPurchase { ProductId = productId, State = PurchaseState.Purchased, PurchaseToken = Guid.NewGuid().ToString() });
        }

        private class Store : IInAppBilling
        {
            public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

            public Task DisconnectAsync() => Task.CompletedTask;

            /// <summary>
            /// itemType is ignored, and every recorded purchase comes back; the plugin asks the
            /// platform store for purchases of that type only.
            /// </summary>
            public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
            {
                lock (Purchases)
                    return Task.FromResult<IEnumerable<InAppBillingPurchase>>(Purchases.ToList());
            }

            /// <summary>No payment can be made here: only a purchase a test recorded is handed back.</summary>
            public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
            {
                lock (Purchases)
                {
                    var purchase = Purchases.FirstOrDefault(p => p.ProductId == productId);
                    if (purchase == null)
                        throw new InAppBillingPurchaseException($"Purchase of {productId} was not completed: no payment is possible on this device");
                    return Task.FromResult(purchase);
                }
            }

            public Task<bool> ConsumePurchaseAsync(string productId, string transactionIdentifier)
            {
                lock (Purchases)
                    return Task.FromResult(Purchases.RemoveAll(p => p.ProductId == productId && p.PurchaseToken == transactionIdentifier) > 0);
            }
        }
    }
}
