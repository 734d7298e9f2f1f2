/*
 * Sends analytics events and recorded exceptions to Firebase on Android. The two shorter LogEvent
 * overloads feed into the dictionary overload, which copies each pair into a Bundle as strings.
 * LogError hands an exception to Crashlytics.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Firebase.Analytics;
using MvvmCross;
using Plugin.CurrentActivity;

namespace Melrivik.Droid.Services
{
    public class FirebaseAnalyticsService : Core.Services.Interfaces.IFirebaseAnalyticsService
    {
        public void LogEvent(string eventId)
        {
            LogEvent(eventId, null);
        }

        public void LogEvent(string eventId, string paramName, string value)
        {
            LogEvent(eventId, new Dictionary<string, string> { { paramName, value } });
        }

        public void LogEvent(string eventId, IDictionary<string, string> parameters)
        {
            var analytics = FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext);

            // A null dictionary logs the event with no parameters, while an empty one logs it with
            // an empty Bundle.
            if (parameters == null)
            {
                analytics.LogEvent(eventId, null);
                return;
            }
            var bundle = new Bundle();
            foreach (var p in parameters)
            { 
                bundle.PutString(p.Key, p.Value);
            }

            analytics.LogEvent(eventId, bundle);
        }

        public void LogError(Exception exception)
        {
            try
            {
                // Any failure while recording is swallowed, so LogError never throws back to its
                // caller.
                Firebase.Crashlytics.FirebaseCrashlytics.Instance.RecordException(Java.Lang.Throwable.FromException(exception));
            }
            catch
            {

            }
        }
    }
}
