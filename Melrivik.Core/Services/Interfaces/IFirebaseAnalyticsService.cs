using System;
using System.Collections.Generic;

namespace Melrivik.Core.Services.Interfaces
{
    /// <summary>
    /// The three LogEvent overloads take no parameters, a single name and value pair, or a
    /// dictionary of pairs; use the dictionary form when an event carries more than one parameter.
    /// </summary>
    public interface IFirebaseAnalyticsService
    {
        /// <summary>
        /// Logs an event through the FirebaseAnalytics component
        /// </summary>
        /// <param name="eventId">Standard or custom event id</param>
        void LogEvent(string eventId);

        /// <summary>
        /// Logs an event through the FirebaseAnalytics component
        /// </summary>
        /// <param name="eventId">Standard or custom event id</param>
        /// <param name="paramName">Standard or custom parameter name</param>
        void LogEvent(string eventId, string paramName, string value);

        /// <summary>
        /// Logs an event through the FirebaseAnalytics component
        /// </summary>
        /// <param name="eventId">Standard or custom event id</param>
        /// <param name="parameters">List of standard or custom parameters</param>
        void LogEvent(string eventId, IDictionary<string, string> parameters);

        /// <summary>
        /// It will throw/report an error
        /// Firebase will identify such error and it will be visible on your console
        /// </summary>
        void LogError(Exception exception);
    }
}
