/*
 * Display model for a user in lists. It is built either from a UserDTO or from a FriendDTO as seen
 * from one user's side.
 */
using System;
using Melrivik.Data.Models.DTO;

namespace Melrivik.Data.Models.ViewModels
{
    public class UserModel
    {
        public Guid Id { get; set; }
        public Guid FriendId { get; set; }
        public string Name { get; set; }
        public string Frame { get; set; }
        public string RegisterDateText { get; set; }
        public UserDTO User { get; set; }
        public long Experience { get; set; }

        public UserModel()
        {
        }

        public UserModel(UserDTO user)
        {
            Id = user.Id;
            Name = user.Username;
            Frame = user.Frame;
            User = user;
            Experience = user.Experience;
            // Builds the pattern dd.MM.yyyy HH:mm by hand from RegistrationDate as stored, without
            // time zone conversion or culture formatting.
            RegisterDateText = $"{user.RegistrationDate.Day:00}.{user.RegistrationDate.Month:00}" +
                               $".{user.RegistrationDate.Year} {user.RegistrationDate.Hour:00}:{user.RegistrationDate.Minute:00}";
        }

        public UserModel(FriendDTO friend, Guid userId)
        {
            // Picks the other party: if the given user sent the request, the friend is the
            // recipient; otherwise the friend is the sender. The chosen side's nested user must be
            // non-null. Experience and RegisterDateText are left unset by this constructor.
            Id = friend.SenderUserId == userId ? friend.RecipientUserId : friend.SenderUserId;
            FriendId = friend.Id;
            Frame = friend.SenderUserId == userId ? friend.RecipientUser.Frame : friend.SenderUser.Frame;
            Name = friend.SenderUserId == userId ? friend.RecipientUser.Username : friend.SenderUser.Username;
            User = friend.SenderUserId == userId ? friend.RecipientUser : friend.SenderUser;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
