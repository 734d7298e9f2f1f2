/*
 * Extends UserModel with a date text built from ConfirmDate behind a fixed prefix. An unconfirmed
 * friendship leaves Date null.
 */
using Melrivik.Data.Models.DTO;
using System;

namespace Melrivik.Data.Models.ViewModels
{
    public class FriendModel : UserModel
    {
        public string Date { get; set; }

        public FriendModel(FriendDTO friend, Guid userId)
            : base(friend, userId)
        {
            if (friend.ConfirmDate.HasValue)
            {
                Date = "Od: " + friend.ConfirmDate.Value.ToShortDateString() + " " + friend.ConfirmDate.Value.ToShortTimeString();
            }
        }
    }
}
