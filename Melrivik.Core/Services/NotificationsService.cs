/*
 * Sends notification ids to delete or to mark as displayed, and fetches the notification list;
 * each call delegates to the inherited TryPost or TryGet.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.Http;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Core.Services
{
    // Endpoints (wire format in BaseWebService):
    // POST api/notifications/deleteNotifications ([guid]) → Result; POST api/notifications/setNotificationsAsDisplayed
    // ([guid]) → Result; GET api/notifications/getNotifications → [NotificationDTO].
    public class NotificationsService : BaseWebService, INotificationsService
    {
        /// <summary>
        /// Both posts send the whole id list as one body and keep only the Result of the response;
        /// an empty list is still sent.
        /// </summary>
        public async Task<Result> DeleteNotifications(List<Guid> notificationIds) => (await TryPost("api/notifications/deleteNotifications", notificationIds)).Result;

        public async Task<Result> SetNotificationsAsDisplayed(List<Guid> notificationIds) => (await TryPost("api/notifications/setNotificationsAsDisplayed", notificationIds)).Result;

        public Task<ResponseModel<List<NotificationDTO>>> GetNotifications() => TryGet<List<NotificationDTO>>("api/notifications/getNotifications");
    }
}
