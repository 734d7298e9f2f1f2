using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivik.Data.Models.DTO;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.Http;

namespace Melrivik.Core.Services.Interfaces
{
    /// <summary>
    /// Delete and mark-displayed take a list of ids, so several notifications are handled in one
    /// call, and both report back through a Result.
    /// </summary>
    public interface INotificationsService
    {
        /// <summary>
        /// Deletes notifications by id
        /// </summary>
        /// <param name="notificationIds">List of notification Ids</param>
        Task<Result> DeleteNotifications(List<System.Guid> notificationIds);

        /// <summary>
        /// Sets notifications as displayed by id
        /// </summary>
        /// <param name="notificationIds">List of notification Ids</param>
        Task<Result> SetNotificationsAsDisplayed(List<System.Guid> notificationIds);

        /// <summary>
        /// Gets the notification list for the user
        /// </summary>
        Task<ResponseModel<List<NotificationDTO>>> GetNotifications();
    }
}
