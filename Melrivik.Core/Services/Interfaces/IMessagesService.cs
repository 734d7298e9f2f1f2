/*
 * Sends messages, lists conversations and fetches a conversation's messages, wrapping replies in
 * response models and results.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivik.Data.Models.DTO;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.Http;

namespace Melrivik.Core.Services.Interfaces
{
    public interface IMessagesService
    {
        Task<ResponseMessage> SendMessage(MessageDTO message);
        Task<Result> SetMessagesAsDisplayed(List<Guid> messageIds);
        Task<ResponseModel<List<ConversationDTO>>> GetConversations();
        /// <summary>
        /// index defaults to 0 when callers leave it out.
        /// </summary>
        Task<ResponseModel<List<MessageDTO>>> GetMessages(Guid conversationId, int index = 0);
    }
}
