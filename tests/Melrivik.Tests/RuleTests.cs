/*
 * Checks three rules with no server or database: an in-place shuffle keeps every element of a long
 * list while changing its order, an answer button gets text and background colors that differ, and
 * a conversation row reflects its newest incoming message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melrivik.Core;
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.ViewModels;
using Xunit;

namespace Melrivik.Tests
{
    /// <summary>The rules of Core and Data that the learning and social screens rest on and that need no server or database.</summary>
    public sealed class RuleTests
    {
        [Fact]
        public async Task Shuffle_KeepsEveryItemOfALongList()
        {
            // A vocabulary of 300 words: more items than one random byte can index.
            var words = Enumerable.Range(0, 300).ToList();
            // The shuffle runs on a worker thread under a ten-second limit, so a shuffle that
            // never ends fails the test instead of hanging the run.
            await Task.Run(() => words.Shuffle()).WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(Enumerable.Range(0, 300), words.OrderBy(x => x));
            // Sorting back to 0..299 proves nothing was lost or duplicated. The chance that a fair
            // shuffle of 300 items leaves them in order is 1 in 300!, so this check only fails
            // when the order is untouched.
            Assert.NotEqual(Enumerable.Range(0, 300), words);
        }

        [Fact]
        public void AnswerButton_RevealedAnswerStaysReadable()
        {
            var answer = new AnswerButtonModel("kot", true, false);
            // The colors are compared only after SetColors, so the assertion covers the colors
            // that call assigns.
            answer.SetColors();
            Assert.NotEqual(answer.TextColor, answer.BackgroundColor);
        }

        [Fact]
        public void ConversationRow_UnreadWhileTheNewestMessageToTheUserIsUnread()
        {
            Guid me = Guid.NewGuid(), other = Guid.NewGuid();
            var read = new MessageDTO(Guid.NewGuid(), other, me, "Cześć", new DateTime(2024, 3, 1)) { DisplayedDate = new DateTime(2024, 3, 1) };
            // Both messages go from the other user to me. Only the older one carries a
            // DisplayedDate, and the newer one is listed last.
            var unread = new MessageDTO(Guid.NewGuid(), other, me, "Jesteś?", new DateTime(2024, 3, 2));
            var conversation = new ConversationDTO
            {
                Id = Guid.NewGuid(),
                Users = new List<ConversationUserDTO> { new ConversationUserDTO { UserId = other, User = new UserDTO { Id = other, Username = "anna12" } } },
                Messages = new List<MessageDTO> { read, unread }
            };
            var row = new ConversationModel(conversation, me);
            Assert.Equal("Jesteś?", row.LastMessage);
            // Though the older message was displayed, the row must follow the newest one, which
            // has no DisplayedDate.
            Assert.False(row.IsDisplayed);
        }
    }
}
