/*
 * Receives boot broadcasts and starts SynchronizationService, which schedules the repeating sync
 * alarm; exceptions are logged rather than thrown.
 */
using System;
using Android.App;
using Android.Content;
using Android.Util;
using Melrivik.Droid.Services;

namespace Melrivik.Droid.Receivers
{
    [BroadcastReceiver(Name = "com.quateria.melrivik.BootReceiver", Enabled = true)]
    [IntentFilter(new[] { Intent.ActionBootCompleted, Intent.ActionLockedBootCompleted, "android.intent.action.QUICKBOOT_POWERON", "com.htc.intent.action.QUICKBOOT_POWERON" })]
    public class BootReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            StartSynchronizationService(context, intent);
        }

        private void StartSynchronizationService(Context context, Intent intent)
        {
            try
            {
                // Only ActionBootCompleted starts the service; the other actions in the filter
                // reach OnReceive and do nothing.
                if (intent.Action.Equals(Intent.ActionBootCompleted))
                {
                    context.StartService(new Intent(context, typeof(SynchronizationService)));
                }
            }
            catch (Exception e)
            {
                // Any exception is only logged, so the broadcast completes normally.
                Log.Error("BootReceiver", e.Message);
            }
        }
    }
}
