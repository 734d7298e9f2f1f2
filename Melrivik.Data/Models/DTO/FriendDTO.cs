/*
 * Relation between a sender and a recipient user, each given as an id and a nested UserDTO, with a
 * creation date, a nullable confirmation date and a separate confirmed flag.
 */
using System;

namespace Melrivik.Data.Models.DTO
{
    public class FriendDTO
    {
        public Guid Id { get; set; }
        public Guid SenderUserId { get; set; }
        public UserDTO SenderUser { get; set; }
        public Guid RecipientUserId { get; set; }
        public UserDTO RecipientUser { get; set; }
        public DateTime Date { get; set; }
        public DateTime? ConfirmDate { get; set; }
        public bool IsConfirmed { get; set; }
    }
}
