/*
 * Join record that ties one user to one conversation, with the user optionally nested.
 */
using System;

namespace Melrivik.Data.Models.DTO
{
    public class ConversationUserDTO
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public Guid ConversationId { get; set; }
        public UserDTO User { get; set; }
    }
}
