/*
 * Represents a friend invitation from the logged user's point of view. The constructor takes id,
 * name, image, frame and user from whichever side of the FriendDTO is not the logged user, and
 * builds the title and date text. Four commands report the user's choice by publishing an
 * InvitationMessage with the friendship id and an action, and messenger subscribers carry out the
 * confirm, reject, cancel or profile display.
 */
using Melrivik.Data.Models.DTO;
using static Melrivik.Data.Models.Enums;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using System;

namespace Melrivik.Data.Models.ViewModels
{
    public class InvitationModel : UserModel
    {
        protected readonly IMvxMessenger _messenger;

        private IMvxCommand _confirmInvitationCommand;
        private IMvxCommand _rejectInvitationCommand;
        private IMvxCommand _cancelInvitationCommand;
        private IMvxCommand _selectUserCommand;

        public DateTime Date { get; set; }
        public string DateText { get; set; }
        public string Title { get; set; }
        public byte[] Image { get; set; }
        public bool IsCancelButtonVisible { get; set; }

        public InvitationModel(FriendDTO friend, Guid userId, IMvxMessenger messenger)
            : base(friend, userId)
        {
            _messenger = messenger;
            // If the logged user sent the invitation, the recipient is shown; otherwise the sender
            // is. These assignments run after the base constructor, so their values are the ones
            // kept.
            Id = friend.SenderUserId == userId ? friend.RecipientUserId : friend.SenderUserId;
            FriendId = friend.Id;
            Image = friend.SenderUserId == userId ? friend.RecipientUser.Image : friend.SenderUser.Image;
            Frame = friend.SenderUserId == userId ? friend.RecipientUser.Frame : friend.SenderUser.Frame;
            Name = friend.SenderUserId == userId ? friend.RecipientUser.Username : friend.SenderUser.Username;
            User = friend.SenderUserId == userId ? friend.RecipientUser : friend.SenderUser;
            Date = friend.Date;
            DateText = Date.ToShortDateString() + " " + Date.ToShortTimeString();
            // Only the sender can cancel, so the cancel button shows only for invitations the
            // logged user sent.
            IsCancelButtonVisible = friend.SenderUserId == userId;
            Title = friend.SenderUserId == userId ? "Wysłałeś użytkownikowi " + Name + " zaproszenie do przyjaciół" : "Uzytkownik " + Name + " wysłał Ci zaproszenie do przyjaciół";
        }

        /// <summary>
        /// Each command is created on first access and reused afterwards.
        /// </summary>
        public IMvxCommand ConfirmInvitationCommand => _confirmInvitationCommand ?? (_confirmInvitationCommand = new MvxCommand(() =>
        {
            _messenger.Publish(new InvitationMessage(this, FriendId, MessageAction.Confirm));
        }));

        public IMvxCommand RejectInvitationCommand => _rejectInvitationCommand ?? (_rejectInvitationCommand = new MvxCommand(() =>
        {
            _messenger.Publish(new InvitationMessage(this, FriendId, MessageAction.Reject));
        }));

        public IMvxCommand CancelInvitationCommand => _cancelInvitationCommand ?? (_cancelInvitationCommand = new MvxCommand(() =>
        {
            _messenger.Publish(new InvitationMessage(this, FriendId, MessageAction.Cancel));
        }));

        public IMvxCommand SelectUserCommand => _selectUserCommand ?? (_selectUserCommand = new MvxCommand(() =>
        {
            _messenger.Publish(new InvitationMessage(this, FriendId, MessageAction.Show));
        }));
    }
}
