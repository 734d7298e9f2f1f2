/*
 * Builds one conversation-list row from a ConversationDTO as the logged user sees it. The other
 * participant supplies name, image and frame, the newest message supplies the preview text and
 * time (prefixed when the logged user sent it), and IsDisplayed reports whether the newest message
 * sent to the logged user has been seen.
 */
using Melrivik.Data.Models.DTO;
using MvvmCross.ViewModels;
using System;
using System.Linq;

namespace Melrivik.Data.Models.ViewModels
{
    public class ConversationModel : MvxViewModel
    {
        public string SenderName { get; set; }
        public string LastMessage { get; set; }
        public string Frame { get; set; }
        public string LastMessageDateString { get; set; }
        public byte[] Image { get; set; }
        public bool IsDisplayed { get; set; }
        public DateTime LastMessageDate { get; set; }
        public ConversationDTO Conversation { get; set; }

        public ConversationModel(ConversationDTO conversation, Guid loggedUserId)
        {
            // The first participant whose UserId differs from the logged user is taken as the
            // other side.
            var recipient = conversation.Users.FirstOrDefault(x => x.UserId != loggedUserId);
            // Sorting by Date ascending and taking the last item gives the newest message. With no
            // messages it is null and the preview fields stay null.
            var lastMessage = conversation.Messages.OrderBy(x => x.Date).LastOrDefault();

            SenderName = recipient.User.Username;
            Image = recipient.User.Image;
            Frame = recipient.User.Frame;

            //set last message data
            if (lastMessage != null)
            {
                LastMessage = lastMessage.Message;
                LastMessageDate = lastMessage.Date;
                LastMessageDateString = $"{lastMessage.Date.ToLocalTime().ToShortDateString()} {lastMessage.Date.ToLocalTime().ToShortTimeString()}";

                if (lastMessage.SenderId == loggedUserId)
                {
                    LastMessage = "Ty: " + LastMessage;
                }
            }

            Conversation = conversation;

            // Reuses lastMessage for the newest message addressed to the logged user.
            lastMessage = conversation.Messages.Where(x => x.RecipientId == loggedUserId).OrderBy(x => x.Date).LastOrDefault();
            // This is true when no message was ever sent to the logged user. For example, if an
            // incoming message has a DisplayedDate and the user replied after it, IsDisplayed is
            // true, because the reply is not counted.
            IsDisplayed = lastMessage == null || (lastMessage != null && lastMessage.DisplayedDate.HasValue);
        }
    }
}
