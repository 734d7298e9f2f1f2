using System;
using System.Threading.Tasks;
using Android.Content;
using Melrivik.Core.Services;
using Melrivik.Core.Services.Interfaces;
using MvvmCross.Platforms.Android.Core;

namespace Melrivik.Droid.Receivers
{
    [BroadcastReceiver(Name = "com.quateria.melrivik.SynchronizationReceiver", Enabled = true)]
    public class SynchronizationReceiver : BroadcastReceiver
    {
        private ISyncService syncService;

        /// <summary>
        /// Runs each time the alarm fires.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // The sync service and MvvmCross setup are created once per receiver instance,
                // since the receiver can run without the UI ever having started.
                if (syncService == null)
                {
                    MvxAndroidSetupSingleton.EnsureSingletonAvailable(context.ApplicationContext).EnsureInitialized();
                    syncService = new SyncService();
                }

                // Fire and forget: the result is dropped, and exceptions inside the task are not
                // caught here. OnReceive returns before the sync finishes.
                Task.Run(async () =>
                {
                    var result = await syncService.SyncData();
                    return result;
                });
            }
            catch
            {
            }
        }
    }
}
