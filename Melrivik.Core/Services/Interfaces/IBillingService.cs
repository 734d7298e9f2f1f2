/*
 * Declares checking and buying a product by id, each answered true or false.
 */
using System.Threading.Tasks;

namespace Melrivik.Core.Services.Interfaces
{
    public interface IBillingService
    {
        Task<bool> CheckIsPurchased(string productId);
        Task<bool> PurchaseItem(string productId);
    }
}
