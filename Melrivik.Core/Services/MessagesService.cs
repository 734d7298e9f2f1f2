using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.Http;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Core.Services
{
    // Endpoints (wire format in BaseWebService):
    // POST api/messages/sendMessage (MessageDTO) → ResponseMessage whose Message is the conversation id;
    // POST api/messages/setMessagesAsDisplayed ([guid]) → Result; GET api/messages/getConversations → [ConversationDTO];
    // GET api/messages/getMessages?conversationId={guid}&index={page of 20, newest first} → [MessageDTO].
    public class MessagesService : BaseWebService, IMessagesService
    {
        public Task<ResponseMessage> SendMessage(MessageDTO message) => TryPost("api/messages/sendMessage", message);

        public async Task<Result> SetMessagesAsDisplayed(List<Guid> messageIds) => (await TryPost("api/messages/setMessagesAsDisplayed", messageIds)).Result;

        public Task<ResponseModel<List<ConversationDTO>>> GetConversations() => TryGet<List<ConversationDTO>>("api/messages/getConversations");

        public Task<ResponseModel<List<MessageDTO>>> GetMessages(Guid conversationId, int index = 0) => TryGet<List<MessageDTO>>($"api/messages/getMessages?conversationId={conversationId}&index={index}");
    }
}
