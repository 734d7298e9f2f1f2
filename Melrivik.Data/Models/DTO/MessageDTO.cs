/*
 * Carries one chat message between a sender and a recipient within a conversation, with its time
 * and a nullable displayed time.
 */
using System;

namespace Melrivik.Data.Models.DTO
{
    public class MessageDTO
    {
        public Guid Id { get; set; }
        public Guid SenderId { get; set; }
        public Guid RecipientId { get; set; }
        public Guid ConversationId { get; set; }
        public DateTime Date { get; set; }
        public DateTime? DisplayedDate { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Fills only the ids, text and date. ConversationId and DisplayedDate keep their defaults
        /// and must be set afterwards if they are needed.
        /// </summary>
        public MessageDTO(Guid id, Guid senderId, Guid recipientId, string message, DateTime date)
        {
            Id = id;
            SenderId = senderId;
            RecipientId = recipientId;
            Message = message;
            Date = date;
        }

        /// <summary>
        /// Lets object initializers and serializers build an empty instance.
        /// </summary>
        public MessageDTO()
        {
        }
    }
}
