/*
 * Defines the payload messages sent over the MvvmCross messenger. Each constructor hands the
 * sender to MvxMessage and stores one or two values that subscribers read. Subscribers register
 * per message class, so a new kind of notice needs its own class rather than a new field. The
 * delete messages for friends and invitations derive from DeleteItemMessage and reuse its Id.
 */
using Melrivik.Data.Models.DTO;
using MvvmCross.Plugin.Messenger;
using System;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Data.Models
{
    public class SelectItemMessage : MvxMessage
    {
        public Guid Id { get; set; }

        public SelectItemMessage(object sender, Guid id)
            : base(sender)
        {
            Id = id;
        }
    }

    public class AddItemMessage : MvxMessage
    {
        /// <summary>
        /// Obj is untyped, so a receiver has to check or cast it to the type it expects.
        /// </summary>
        public object Obj { get; set; }

        public AddItemMessage(object sender, object obj)
            : base(sender)
        {
            Obj = obj;
        }
    }

    public class DeleteItemMessage : MvxMessage
    {
        public Guid Id { get; set; }

        public DeleteItemMessage(object sender, Guid id)
            : base(sender)
        {
            Id = id;
        }
    }

    public class CloseViewMessage : MvxMessage
    {
        /// <summary>
        /// Carries a Type rather than an instance, identifying a view by its class.
        /// </summary>
        public Type Type { get; set; }

        public CloseViewMessage(object sender, Type type)
            : base(sender)
        {
            Type = type;
        }
    }

    public class AddOrUpdateConversationMessage : MvxMessage
    {
        public ConversationDTO Conversation { get; set; }

        public AddOrUpdateConversationMessage(object sender, ConversationDTO conversation)
            : base(sender)
        {
            Conversation = conversation;
        }
    }

    /// <summary>
    /// Has no payload; the message class alone is the signal.
    /// </summary>
    public class RefreshProgressMessage : MvxMessage
    {
        public RefreshProgressMessage(object sender)
            : base(sender)
        {
        }
    }

    /// <summary>
    /// Adds no members; the separate class lets subscribers tell a friend deletion apart from a
    /// plain DeleteItemMessage.
    /// </summary>
    public class DeleteFriendMessage : DeleteItemMessage
    {
        public DeleteFriendMessage(object sender, Guid id)
            : base(sender, id)
        {
        }
    }

    public class AddFriendMessage : MvxMessage
    {
        public Guid FriendId { get; set; }

        public AddFriendMessage(object sender, Guid friendId)
            : base(sender)
        {
            FriendId = friendId;
        }
    }

    public class DeleteInvitationMessage : DeleteItemMessage
    {
        public DeleteInvitationMessage(object sender, Guid id)
            : base(sender, id)
        {
        }
    }

    public class AddInvitationMessage : MvxMessage
    {
        public FriendDTO Friend { get; set; }

        public AddInvitationMessage(object sender, FriendDTO friend)
            : base(sender)
        {
            Friend = friend;
        }
    }

    public class ShowUserProfileMessage : MvxMessage
    {
        public Guid UserId { get; set; }

        public ShowUserProfileMessage(object sender, Guid userId)
            : base(sender)
        {
            UserId = userId;
        }
    }

    /// <summary>
    /// Pairs a friend id with a MessageAction, so one message class can carry any action for that
    /// friend.
    /// </summary>
    public class InvitationMessage : MvxMessage
    {
        public MessageAction Action { get; set; }
        public Guid FriendId { get; set; }

        public InvitationMessage(object sender, Guid friendId, MessageAction action)
            : base(sender)
        {
            FriendId = friendId;
            Action = action;
        }
    }

    public class UpdateAppearanceMessage : MvxMessage
    {
        public AppearanceType AppearanceType { get; set; }
        public string Value { get; set; }
        public string Color { get; set; }

        /// <summary>
        /// color is optional and may be left out by callers that only change a part's value.
        /// </summary>
        public UpdateAppearanceMessage(object sender, AppearanceType appearanceType, string value, string color = "")
            : base(sender)
        {
            AppearanceType = appearanceType;
            Value = value;
            Color = color;
        }
    }
}
