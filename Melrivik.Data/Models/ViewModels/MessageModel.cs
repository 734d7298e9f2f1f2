/*
 * Prepares one chat message for display, choosing side and colours by whether the sender is the
 * other user. It exposes a command that asks, through the messenger, for the sender's profile to
 * be shown.
 */
using Melrivik.Data.Models.DTO;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Drawing;

namespace Melrivik.Data.Models.ViewModels
{
    public class MessageModel : MvxViewModel
    {
        private readonly IMvxMessenger _messenger;

        private IMvxCommand _selectUserCommand;

        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public string Icon { get; set; }
        public string Message { get; set; }
        public string Username { get; set; }
        public string Frame { get; set; }
        public string Gravity { get; set; }
        public Color BackgroundColor { get; set; }
        public Color TextColor { get; set; }
        public Color IconColor { get; set; }
        public byte[] Image { get; set; }
        public bool IsOtherUser { get; set; }
        public MessageDTO MessageDTO { get; set; }

        public MessageModel(
            MessageDTO message,
            UserDTO sender,
            string icon,
            Color defaultBackgroundColor,
            Color defaultTextColor,
            bool isOtherUser,
            IMvxMessenger messenger)
        {
            Id = message.Id;
            MessageDTO = message;
            Message = message.Message;
            IsOtherUser = isOtherUser;
            Image = sender.Image;
            Username = sender.Username;
            UserId = sender.Id;
            Frame = sender.Frame;
            Icon = icon;
            // The other user's messages use the caller's default colours and align "L". The logged
            // user's own messages use fixed colours and align "R".
            BackgroundColor = isOtherUser ? defaultBackgroundColor : Color.FromArgb(41, 121, 255);
            TextColor = isOtherUser ? defaultTextColor : Color.FromArgb(255, 255, 255);
            Gravity = isOtherUser ? "L" : "R";
            // Reads BackgroundColor and TextColor, so it must stay after them. The icon takes the
            // bubble colour for the other user and the text colour for own messages.
            IconColor = isOtherUser ? BackgroundColor : TextColor;
            _messenger = messenger;
        }

        /// <summary>
        /// Created on first access and then reused. It publishes the sender's id, not the message
        /// id.
        /// </summary>
        public IMvxCommand SelectUserCommand => _selectUserCommand ?? (_selectUserCommand = new MvxCommand(() =>
        {
            _messenger.Publish(new ShowUserProfileMessage(this, UserId));
        }));
    }
}
