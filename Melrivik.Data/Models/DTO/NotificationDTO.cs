/*
 * Extends the message shape with a notification type, an optional related item id, a title and a
 * displayed flag.
 */
using System;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Data.Models.DTO
{
    public class NotificationDTO : MessageDTO
    {
        public NotificationType NotificationType { get; set; }
        public Guid? ItemId { get; set; }
        public string Title { get; set; }
        public bool IsDisplayed { get; set; }
    }
}
