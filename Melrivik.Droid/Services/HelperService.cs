/*
 * Wraps Android platform calls behind IHelperService for the shared code. These cover
 * connectivity, package version, display density, device id, store and mail intents, sharing,
 * cache clearing, app restart and local notifications. Most members reach the foreground activity
 * through CrossCurrentActivity on each access. Failures are mostly caught and then either logged
 * through its own FirebaseAnalyticsService or turned into a fallback value. Notifications share
 * one channel, and their ids come from a counter plus a static map that lets notifications about
 * the same item reuse one id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.Provider;
using Android.Webkit;
using Android.Widget;
using Melrivik.Core;
using Plugin.CurrentActivity;
using System.IO;
using Melrivik.Core.Services.Interfaces;
using Plugin.Connectivity;
using AndroidX.Core.App;
using Android.Util;
using AndroidX.Core.Content;
using Android.OS;
using System.Net.Http;
using System.Net.Http.Headers;
using MvvmCross;
using static Melrivik.Data.Models.Enums;
using Melrivik.Droid.Common;
using Android.Graphics;
using Newtonsoft.Json;
using Melrivik.Data.Models.DTO;
using Application = Android.App.Application;
using Melrivik.Droid.Views;

using AToast = Android.Widget.Toast;
using ActivityFlags = Android.Content.ActivityFlags;

namespace Melrivik.Droid.Services
{
    public class HelperService : IHelperService
    {
        private readonly FirebaseAnalyticsService _analyticsService;
        private const string CHANNEL_ID = "melrivik_channel";
        private string _imageFolder;
        /// <summary>
        /// Source of fresh notification ids. It starts at 0 and is incremented before use, so the
        /// first id handed out is 1.
        /// </summary>
        private readonly Java.Util.Concurrent.Atomic.AtomicInteger _atomicInteger = new Java.Util.Concurrent.Atomic.AtomicInteger(0);
        /// <summary>
        /// Maps an item id to the notification id it was first given. Entries are only added, never
        /// removed. Because the field is static, the map is shared by every HelperService instance
        /// for the life of the process, while the counter above belongs to each instance.
        /// </summary>
        private static Dictionary<Guid, int> idGroupedByItemId = new Dictionary<Guid, int>();

        public HelperService()
        {
            _analyticsService = new FirebaseAnalyticsService();
        }

        public OS CurrentOS => OS.Android;

        public bool IsConnected
        {
            get
            {
                try
                {
                    return CrossConnectivity.Current.IsConnected;
                }
                catch
                {
                    return false;
                }
            }
        }

        public long VersionCode
        {
            get
            {
                try
                {
                    // Below API 28 (P) the int VersionCode is read, and from 28 on LongVersionCode
                    // is read. Any failure, such as Context being null, yields 0.
                    return Build.VERSION.SdkInt < BuildVersionCodes.P ?
                        (long)Context.PackageManager.GetPackageInfo(Context.PackageName, 0).VersionCode :
                        Context.PackageManager.GetPackageInfo(Context.PackageName, 0).LongVersionCode;
                }
                catch
                {
                    return 0;
                }
            }
        }

        public string VersionName
        {
            get
            {
                try
                {
                    return Context.PackageManager.GetPackageInfo(Context.PackageName, 0).VersionName;
                }
                catch
                {
                    return "1.0.0";
                }
            }
        }

        public string ImageFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_imageFolder))
                {
                    // Computed once and then cached. Densities of xxhdpi (480 dpi) and above pick
                    // "large", and anything lower picks "medium"; for example, a 420 dpi screen
                    // gets "medium".
                    _imageFolder = Application.Context.Resources.DisplayMetrics.DensityDpi >= Android.Util.DisplayMetricsDensity.Xxhigh ? "large" : "medium";
                }

                return _imageFolder;
            }
        }

        /// <summary>
        /// Read fresh on each access, so it follows whichever activity the CurrentActivity plugin
        /// reports as current.
        /// </summary>
        public Activity Context
        {
            get
            {
                return CrossCurrentActivity.Current.Activity;
            }
        }

        public string DeviceId
        {
            get
            {
                try
                {
                    // Reads the Settings.Secure ANDROID_ID. Any failure returns an empty string
                    // instead of throwing.
                    return Settings.Secure.GetString(Context.ContentResolver, Settings.Secure.AndroidId);
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public void ShowMarket()
        {
            try
            {
                // Opens the store app on this package's market: URI. NewTask is needed because the
                // intent is started from the application context, not from an activity.
                var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + Context.PackageName));
                intent.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            { // if market not available use web
                // When no app handles market: URIs, the same page is opened as a web address
                // through ShowWebsite.
                ShowWebsite("http://play.google.com/store/apps/details?id=" + CrossCurrentActivity.Current.Activity.PackageName);
            }
        }

        public void SendMail(string email, string subject)
        {
            var activity = CrossCurrentActivity.Current.Activity;
            var intent = new Intent(Intent.ActionSend);
            // The message/rfc822 type narrows the chooser to apps that handle email.
            intent.SetType("message/rfc822");
            intent.PutExtra(Intent.ExtraEmail, new[] { email });
            intent.PutExtra(Intent.ExtraSubject, subject);

            try
            { 
                activity.StartActivity(Intent.CreateChooser(intent, "Wyślij mail"));
            }
            catch (ActivityNotFoundException ex)
            {
                AToast.MakeText(activity, "Brak zainstalowanych klientów e-mail.", ToastLength.Short).Show();
                _analyticsService.LogError(ex);
            }
        }

        private void ShowWebsite(string url)
        {
            try
            {
                var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                intent.AddFlags(ActivityFlags.NewTask);
                Context.StartActivity(intent);
            }
            catch (Exception ex)
            {
                // A failure to open the URL is only logged; the caller sees nothing.
                _analyticsService.LogError(ex);
            }
        }

        /// <summary>
        /// Restarts the app by launching UpdateActivity, adding a "show" extra only when showView
        /// is non-empty. It then finishes MainActivity and exits the process.
        /// </summary>
        public void ReloadApp(string showView)
        {
            var intent = new Intent(Context, typeof(UpdateActivity));
            if (!string.IsNullOrEmpty(showView))
            {
                intent.PutExtra("show", showView);
            }
            intent.AddFlags(ActivityFlags.NewTask);

            Context.StartActivity(intent);
            MainActivity.mainActivity.Finish();
            // Exiting terminates this process, so no code after this call runs.
            Java.Lang.Runtime.GetRuntime().Exit(0);    
        }

        /// <summary>
        /// Deletes a file, or deletes a directory depth-first, because Delete fails on a non-empty
        /// directory. The first child that can't be deleted stops the walk and returns false,
        /// leaving the remaining entries in place.
        /// </summary>
        private bool DeleteDir(Java.IO.File dir)
        {
            // The type test also rejects null, so a null argument falls through to return false.
            if (dir is Java.IO.File && dir.IsDirectory)
            {
                var children = dir.List();
                for (int i = 0; i < children.Length; i++)
                {
                    var success = DeleteDir(new Java.IO.File(dir, children[i]));
                    if (!success)
                    {
                        return false;
                    }
                }
                return dir.Delete();
            }

            if (dir is Java.IO.File && dir.IsFile)
            {
                return dir.Delete();
            }

            // Reached for null, or for a path that is neither a file nor a directory, such as one
            // that doesn't exist.
            return false;
        }

        public bool ClearCache()
        {
            try
            {
                // Removes the activity's cache directory itself along with its contents. Any
                // exception is logged and reported as false.
                return DeleteDir(CrossCurrentActivity.Current.Activity.CacheDir);
            }
            catch (Exception ex)
            {
                _analyticsService.LogError(ex);
                return false;
            }
        }

        public void UpdateTheme()
        {
            AndroidHelper.SetTheme(Context);
        }

        public void ShowTextToSpeechSettings()
        {
            Context.StartActivityForResult(new Intent("com.android.settings.TTS_SETTINGS"), 0);
        }

        public void ShareContent(string value)
        {
            // Any failure while building or starting the share chooser is silently ignored.
            try
            {
                var sendIntent = new Intent();
                sendIntent.SetAction(Intent.ActionSend);
                sendIntent.PutExtra(Intent.ExtraText, value);
                sendIntent.SetType("text/plain");
                Intent shareIntent = Intent.CreateChooser(sendIntent, "Opcje udostępniania");
                CrossCurrentActivity.Current.Activity.StartActivity(shareIntent);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Posts a local notification that opens MainActivity, passing extra on as the "show"
        /// extra. All failures are swallowed, so the caller gets no signal when nothing was shown.
        /// </summary>
        public void ShowNotification(string title, string message, string extra, Guid? itemId)
        {
            try
            {
                var notificationId = GetNotificationId(itemId);
                var notificationManager = (NotificationManager)Context.GetSystemService(Android.Content.Context.NotificationService);
                
                // From API 26 (O) a notification must belong to a channel. The channel is created
                // only when it doesn't exist yet, and is reused after that.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    NotificationChannel channel = notificationManager.GetNotificationChannel(CHANNEL_ID);
                    if (channel == null)
                    {
                        channel = new NotificationChannel(CHANNEL_ID, "Melrivik notification channel", NotificationImportance.Default);
                        channel.EnableVibration(true);
                        channel.EnableLights(true);
                        channel.SetVibrationPattern(new long[] { 100, 200, 300 });
                        notificationManager.CreateNotificationChannel(channel);
                    }
                }

                var resultIntent = new Intent(Context, typeof(MainActivity));
                // Extras don't make two intents differ, but the action does. A distinct action per
                // notification id therefore gives each notification its own PendingIntent rather
                // than sharing one.
                resultIntent.SetAction("dummy_action_" + notificationId);
                // NewTask with ClearTask starts MainActivity in a fresh task, removing the
                // activities already in it.
                resultIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                if (!string.IsNullOrEmpty(extra))
                {
                    resultIntent.PutExtra("show", extra);
                }
                // CancelCurrent replaces any existing PendingIntent for an equal intent. A reused
                // id therefore carries the latest extra.
                PendingIntent resultPendingIntent = PendingIntent.GetActivity(Context, 0, resultIntent, PendingIntentFlags.CancelCurrent);

                NotificationCompat.Builder builder = new NotificationCompat.Builder(Context, CHANNEL_ID)
                    .SetCategory(NotificationCompat.CategoryProgress)
                    .SetSmallIcon(Resource.Mipmap.ic_launcher)
                    .SetContentTitle(title)
                    .SetAutoCancel(true)
                    .SetContentText(message)
                    .SetContentIntent(resultPendingIntent)
                    .SetLights((int)Color.Blue, 2000, 2000)
                    .SetVibrate(new long[] { 100, 200, 300 })
                    .SetVisibility((int)NotificationVisibility.Public);

                var notification = builder.Build();
                // Notifying with an id already on screen updates that notification instead of
                // adding a second one.
                notificationManager.Notify(notificationId, notification);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns a fresh counter value unless itemId was seen before, in which case that item's
        /// first id is reused. Example: the first call for item A gets 1 and stores A→1, and a call
        /// with no item gets 2. A second call for A then raises the counter to 3 but returns 1.
        /// </summary>
        private int GetNotificationId(Guid? itemId)
        {
            int id = _atomicInteger.IncrementAndGet();
            if (itemId.HasValue)
            {
                if (idGroupedByItemId.ContainsKey(itemId.Value))
                {
                    id = idGroupedByItemId[itemId.Value];
                }
                else
                {
                    idGroupedByItemId.Add(itemId.Value, id);
                }
            }

            return id;
        }
    }
}
