/*
 * Schedules a repeating wake-up alarm that broadcasts to SynchronizationReceiver, which performs
 * each data sync; BootReceiver starts this service after boot. The alarm is set once per service
 * instance and cancelled when the service is destroyed. OnBind returns null, so binding is not
 * supported.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.OS;
using Android.Util;
using Melrivik.Droid.Receivers;

namespace Melrivik.Droid.Services
{
    [Service(Name = "com.quateria.melrivik.SynchronizationService", Enabled = true, DirectBootAware = true, Exported = true, Icon = "@mipmap/ic_launcher", Label = "MelrivikSynchronizationService")]
    public class SynchronizationService : Service
    {
        /// <summary>
        /// Milliseconds, used for both the first delay and the repeat period: the first fire is
        /// about 2 s after setup, then every 2 s as far as the system allows.
        /// </summary>
        private readonly long interval = 2000;
        private bool isStarted;
        private PendingIntent contentIntent;
        private AlarmManager alarmManager;

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // Makes repeated start commands idempotent while the service instance lives; a failed
            // SetAlarm leaves it unstarted, so the next start command tries again.
            if (!isStarted)
            {
                isStarted = SetAlarm();
            }

            return base.OnStartCommand(intent, flags, startId);
        }

        public override void OnDestroy()
        {
            isStarted = false;
            // alarmManager is null if SetAlarm failed before assigning it.
            alarmManager?.Cancel(contentIntent);
            base.OnDestroy();
        }

        private bool SetAlarm()
        {
            try
            {
                // CancelCurrent replaces any earlier pending intent for this receiver, and the
                // Cancel below clears an alarm registered with it, so each setup starts from no
                // alarm.
                contentIntent = PendingIntent.GetBroadcast(this, 0, new Intent(this, typeof(SynchronizationReceiver)), PendingIntentFlags.CancelCurrent);
                alarmManager = (AlarmManager)GetSystemService(Context.AlarmService);
                alarmManager.Cancel(contentIntent);
                // ElapsedRealtimeWakeup counts time since boot, including sleep, and wakes the
                // device when the alarm is due.
                alarmManager.SetRepeating(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + interval, interval, contentIntent);
                return true;
            }
            catch (Exception e)
            {
                Log.Error("SynchronizationService", e.Message);
                return false;
            }
        }
    }
}
