/*
 * Checks and makes in-app purchases through the cross-platform billing plugin, opening a fresh
 * billing connection for each call and closing it in a finally block. Every path disconnects,
 * including early returns and caught errors. Errors are logged to analytics instead of being
 * thrown, so callers only ever see false.
 */
using System.Linq;
using System.Threading.Tasks;
using Melrivik.Core.Services.Interfaces;
using Plugin.InAppBilling;

namespace Melrivik.Core.Services
{
    public class BillingService : IBillingService
    {
        private readonly IFirebaseAnalyticsService _analyticsService;

        public BillingService()
        {
            // Resolved from the MvvmCross container at construction, so the analytics service must
            // be registered before this class is created.
            _analyticsService = MvvmCross.Mvx.IoCProvider.Resolve<IFirebaseAnalyticsService>();
        }
        public async Task<bool> CheckIsPurchased(string productId)
        {
            bool result = false;

            try
            {
                // The early return below still runs the finally block, so the connection is closed
                // even when connecting fails.
                var isConnected = await CrossInAppBilling.Current.ConnectAsync(true);
                if (!isConnected)
                {
                    return false;
                }

                var allPurchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);
                // State is null when no purchases came back or none matches productId; a null
                // state never equals Purchased, so result stays false.
                var purchaseState = allPurchases?.FirstOrDefault(x => x.ProductId == productId)?.State;

                if (purchaseState == PurchaseState.Purchased)
                {
                    result = true;
                }

            }
            catch (System.Exception ex)
            {
                _analyticsService.LogError(ex);
            }

            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }

            return result;
        }

        public async Task<bool> PurchaseItem(string productId)
        {
            var billing = CrossInAppBilling.Current;

            try
            {
                await billing.ConnectAsync(true);

                var purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase);

                //possibility that a null came through.
                if (purchase != null && purchase.State == PurchaseState.Purchased)
                {
                    // Only a completed purchase is consumed, and the method then returns whatever
                    // consuming reports; every other path, including both catch blocks, falls
                    // through to false.
                    return await CrossInAppBilling.Current.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken);
                }
            }
            catch (InAppBillingPurchaseException ex)
            {
                _analyticsService.LogError(ex);
            }
            catch (System.Exception ex)
            {
                _analyticsService.LogError(ex);
            }
            finally
            {
                await billing.DisconnectAsync();
            }

            return false;
        }
    }
}
