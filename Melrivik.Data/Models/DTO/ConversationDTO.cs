/*
 * Groups a conversation's participants, through ConversationUserDTO join records, together with
 * its messages.
 */
using System;
using System.Collections.Generic;

namespace Melrivik.Data.Models.DTO
{
    public class ConversationDTO
    {
        public Guid Id { get; set; }
        public List<ConversationUserDTO> Users { get; set; }
        public List<MessageDTO> Messages { get; set; }
    }
}
