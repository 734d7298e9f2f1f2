/*
 * Runs one data synchronization each time its broadcast arrives, which SynchronizationService's
 * repeating alarm sends; the work runs on a thread-pool task while the broadcast is held open.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Util;
using Melrivik.Core.Services;
using Melrivik.Core.Services.Interfaces;
using MvvmCross.Platforms.Android.Core;

namespace Melrivik.Droid.Receivers
{
    [BroadcastReceiver(Name = "com.quateria.melrivik.SynchronizationReceiver", Enabled = true)]
    public class SynchronizationReceiver : BroadcastReceiver
    {
        private ISyncService syncService;

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // The service is built once and reused by this receiver instance.
                if (syncService == null)
                {
                    // The alarm can deliver this broadcast when no activity has run MvvmCross
                    // setup, so setup is ensured before SyncService is built.
                    MvxAndroidSetupSingleton.EnsureSingletonAvailable(context.ApplicationContext).EnsureInitialized();
                    syncService = new SyncService();
                }

                // OnReceive returns before the sync finishes, so GoAsync keeps the broadcast (and the
                // process) alive until the task reports it finished; a failure is logged.
                var pendingResult = GoAsync();
                Task.Run(async () =>
                {
                    try
                    {
                        return await syncService.SyncData();
                    }
                    catch (Exception e)
                    {
                        Log.Error("SynchronizationReceiver", e.Message);
                        // Neither the sync result nor a failure reaches anything outside this
                        // task.
                        return false;
                    }
                    finally
                    {
                        pendingResult.Finish();
                    }
                });
            }
            catch (Exception e)
            {
                Log.Error("SynchronizationReceiver", e.Message);
            }
        }
    }
}
