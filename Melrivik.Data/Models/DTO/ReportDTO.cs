/*
 * Report from a device with a type, title and message, and an optional item id and user id.
 */
using System;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Data.Models.DTO
{
    public class ReportDTO
    {
        public Guid Id { get; set; }
        public Guid? ItemId { get; set; }
        public Guid? UserId { get; set; }
        public ReportType ReportType { get; set; }
        public DateTime Date { get; set; }
        public string DeviceId { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Stamps Date with the current UTC time when the object is constructed, not when it is
        /// sent. Id is not assigned here, and there is no parameterless constructor.
        /// </summary>
        public ReportDTO(ReportType reportType, Guid? itemId, string deviceId, string title, string message, Guid? userId)
        {
            ReportType = reportType;
            ItemId = itemId;
            UserId = userId;
            DeviceId = deviceId;
            Title = title;
            Message = message;
            Date = DateTime.UtcNow;
        }
    }
}
