/*
 * Runs data synchronisation asynchronously and reports its outcome as a bool.
 */
using System.Threading.Tasks;

namespace Melrivik.Core.Services.Interfaces
{
    public interface ISyncService
    {
        Task<bool> SyncData();
    }
}
