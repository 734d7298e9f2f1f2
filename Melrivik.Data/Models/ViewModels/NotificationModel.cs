/*
 * Turns a notification DTO into a list row: the constructor copies each field, keeps the DTO
 * itself in Notification and formats DateText once. The base class gets the same Id and the
 * messenger, and the selection command publishes through that inherited messenger.
 */
using Melrivik.Data.Models.DTO;
using static Melrivik.Data.Models.Enums;
using MvvmCross.Plugin.Messenger;
using SQLite;
using System;

namespace Melrivik.Data.Models.ViewModels
{
    /// <summary>
    /// Notification row that can be deleted through the base command and stored by SQLite with Id
    /// as key.
    /// </summary>
    public class NotificationModel : DeletableItem
    {
        /// <summary>
        /// Created on first access and then cached, so every binding gets the same command
        /// instance.
        /// </summary>
        private MvvmCross.Commands.IMvxCommand _selectNotificationCommand;

        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid SenderId { get; set; }
        public Guid RecipientId { get; set; }
        public DateTime Date { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public NotificationType NotificationType { get; set; }
        /// <summary>
        /// Nullable and copied as is, so a notification without a linked item keeps null here.
        /// </summary>
        public Guid? ItemId { get; set; }
        public string DateText { get; set; }
        public NotificationDTO Notification { get; set; }

        /// <summary>
        /// A null notification throws in the base call, before any property is set.
        /// </summary>
        public NotificationModel(NotificationDTO notification, IMvxMessenger messenger)
            : base(notification.Id, messenger)
        {
            Notification = notification;
            Id = notification.Id;
            SenderId = notification.SenderId;
            RecipientId = notification.RecipientId;
            Date = notification.Date;
            Title = notification.Title;
            Message = notification.Message;
            ItemId = notification.ItemId;
            NotificationType = notification.NotificationType;
            // Fixed day.month.year format, for example "07.03.2024 09:05", without time-zone
            // conversion.
            DateText = $"{Date.Day:00}.{Date.Month:00}.{Date.Year} {Date.Hour:00}:{Date.Minute:00}";
        }

        public MvvmCross.Commands.IMvxCommand SelectNotificationCommand => _selectNotificationCommand ?? (_selectNotificationCommand = new MvvmCross.Commands.MvxCommand(() =>
        {
            // Only friend invitations react to selection; other types do nothing.
            if (NotificationType == NotificationType.FriendInvitation)
            {
                // Sends this row's own Id, not ItemId or SenderId, with this model as the sender.
                _messenger.Publish(new SelectItemMessage(this, Id));
            }
        }));
    }
}
