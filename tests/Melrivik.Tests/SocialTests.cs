/*
 * Drives the phone app's social screens through text commands and checks the screen text each one
 * returns. Each test signs in as tester through `PhoneTest` and then walks one feature: ranking,
 * profile, friends, conversations, notifications, reports, the loader and push messages.
 * `AnnaWrites` and `Post` play anna12 by logging in to the server over HTTP and sending messages
 * before or during a test, so the phone has something to show. Steps within a test depend on the
 * ones before them, because each command acts on whatever the last one left on screen.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Core.ViewModels;
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.Http;
using Melrivik.Device;
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Tests
{
    /// <summary>
    /// The social jobs on the phone, signed in as tester (anna12 is a friend, marek99 has invited tester), against the
    /// server replacement with a fresh seed; anna12's side goes straight to the server.
    /// </summary>
    [Collection("app")]
    public sealed class SocialTests : PhoneTest
    {
        /// <summary>
        /// Ids used as receiver and sender in every message this class builds, so they must be the
        /// ids of the seeded tester and anna12 accounts.
        /// </summary>
        private static readonly Guid Tester = Guid.Parse("313c9617-ce78-5dd1-9c8f-397811216724");
        private static readonly Guid Anna = Guid.Parse("0f67a819-9bfa-576d-b798-fcaf5cc71c85");

        /// <summary>anna12 sends tester these messages in one conversation (made by the first one) and returns its id.</summary>
        private static async Task<Guid> AnnaWrites(params string[] texts)
        {
            // A fresh client per call keeps anna12's bearer token off any other request.
            using var http = new HttpClient { BaseAddress = new Uri(TestApp.ServerUrl) };
            // The login model takes the password already hashed by the app's own encrypter
            // service, not the plain text.
            var hash = TestApp.Get<IEncrypterService>().GetHash("haslo123");
            var login = await Post(http, "api/account/login", new LoginModel("anna@example.com", hash, "anna-phone", AuthorizationType.Default));
            // Every later request in this call sends the access token from the login reply.
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)login["access_token"]);
            // The first message goes out with a fresh id; after that the loop reuses the id the
            // server returns.
            var conversation = Guid.NewGuid();
            foreach (var text in texts)
            {
                var sent = await Post(http, "api/messages/sendMessage", new MessageDTO(Guid.NewGuid(), Anna, Tester, text, DateTime.UtcNow) { ConversationId = conversation });
                // The reply's `Message` field holds the conversation id the server used, so later
                // texts join the same conversation rather than starting new ones.
                conversation = Guid.Parse((string)sent["Message"]);
            }
            return conversation;
        }

        /// <summary>
        /// Posts the body as JSON and parses the reply body without checking the status code; a
        /// body that is not JSON makes `JObject.Parse` throw.
        /// </summary>
        private static async Task<JObject> Post(HttpClient http, string path, object body)
        {
            var response = await http.PostAsync(path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public void Ranking()
        {
            SignIn();
            var screen = Run("menu nav_ranking");
            // With 2400 points for anna12 and 600 for marek99, tester's own position must come out
            // as 2, between the two.
            Assert.Contains("myPositionText TextView \"2\"", screen);
            Assert.Contains("1. 1 | anna12 Lv. 4 | Punkty: 2400", screen);
            Assert.Contains("3. 3 | marek99 Lv. 2 | Punkty: 600", screen);
            screen = Run("tap myRankingLayout");
            Assert.Contains("usernameText TextView \"tester\"", screen);
            // Opening one's own profile from the ranking must not offer a friend button.
            Assert.DoesNotContain("friendButton", screen);
        }

        [Fact]
        public void Profile()
        {
            SignIn();
            Run("menu nav_ranking");
            // Row 1 of the ranking is anna12, the top scorer.
            var screen = Run("row RecyclerView 1");
            Assert.Contains("usernameText TextView \"anna12\"", screen);
            // The steps run in order because the friend button changes with each one: remove a
            // friend, then invite, then the invitation can be cancelled.
            Run("tap friendButton");
            screen = Run("dialog Potwierdź");
            Assert.Contains("toast: Usunięto anna12 z przyjaciół.", screen);
            Assert.Contains("friendButton Button \"Zaproś do przyjaciół\"", screen);
            screen = Run("tap friendButton");
            Assert.Contains("toast: Zaproszenie do przyjaciół zostało wysłane.", screen);
            Assert.Contains("friendButton Button \"Anuluj zaproszenie do przyjaciół\"", screen);
            Run("menu block");
            screen = Run("dialog Potwierdź");
            Assert.Contains("toast: Użytkownik został zablokowany.", screen);
            // After blocking, the same menu entry now offers to unblock.
            Assert.Contains("menu block \"Odblokuj użytkownika\"", screen);
        }

        /// <summary>Also issue 8: a confirmed invitation must leave the shared list a rebuilt invitations screen starts from.</summary>
        [Fact]
        public void Friends()
        {
            SignIn();
            Assert.Contains("1. anna12 | Od:", Run("menu nav_friends"));
            Assert.Contains("1. Uzytkownik marek99 wysłał Ci zaproszenie do przyjaciół", Run("row tabLayout 2"));
            var screen = Run("tap confirmInvitationButton");
            Assert.Contains("toast: Zaproszenie zostało zatwierdzone.", screen);
            Assert.DoesNotContain("marek99", screen);
            // A view model built fresh from the container has no state of its own, so an empty
            // `Invitations` shows the confirmed invitation also left the shared list.
            var rebuilt = Mvx.IoCProvider.IoCConstruct<FriendsRequestsViewModel>();
            rebuilt.ViewCreated();
            Assert.Empty(rebuilt.Invitations);
            // Tears the extra view model down so it does not stay alive for the rest of the test.
            rebuilt.ViewDestroy();
            // Confirming the invitation makes marek99 the second friend, after anna12.
            Assert.Contains("2. marek99", Run("row tabLayout 1"));

            Run("tap addFriendButton");
            Run("type input_popup zbanowany");
            screen = Run("tap button_popup_confirm");
            Assert.Contains("toast: Zaproszenie do przyjaciół zostało wysłane.", screen);
            Assert.Contains("Wysłałeś użytkownikowi zbanowany zaproszenie do przyjaciół", Run("row tabLayout 2"));
            screen = Run("tap cancelInvitationButton");
            Assert.Contains("toast: Zaproszenie do przyjaciół zostało anulowane.", screen);
            Assert.DoesNotContain("zbanowany", screen);

            Run("row tabLayout 1");
            // A long press on row 1 opens the actions dialog; here row 1 is anna12.
            Run("hold recyclerView 1");
            Run("dialog Usuń z przyjaciół");
            screen = Run("dialog Potwierdź");
            Assert.Contains("toast: Usunąłeś anna12 z przyjaciół.", screen);
            Assert.DoesNotContain("anna12 | Od:", screen);
            // Once anna12 is removed, row 1 is marek99, and writing to a friend from this dialog
            // must open a conversation.
            Run("hold recyclerView 1");
            Assert.Contains("== ConversationActivity ==", Run("dialog Napisz wiadomość"));
        }

        [Fact]
        public async Task Conversations()
        {
            var texts = new List<string>();
            // Twenty-five messages make a list longer than the first screen can show.
            for (var i = 1; i <= 25; i++)
                texts.Add("Wiadomość " + i);
            await AnnaWrites(texts.ToArray());
            SignIn();
            var screen = Run("tap messagesButton");
            // The conversation list shows the newest message, Wiadomość 25, and marks it new.
            Assert.Contains("1. anna12 | Wiadomość 25 |", screen);
            Assert.Contains("| Nowa", screen);
            screen = Run("row recyclerView 1");
            Assert.Contains("1. anna12 | Wiadomość 25 |", screen);
            // The trailing space pins the match to message 5, which must not be on screen until
            // the list is scrolled.
            Assert.DoesNotContain("Wiadomość 5 ", screen);
            // After scrolling, the oldest message, Wiadomość 1, is row 25.
            Assert.Contains("25. anna12 | Wiadomość 1 |", Run("scroll recyclerView"));
            Run("type messageEditText Cześć Anno");
            Assert.Contains("1. tester | Cześć Anno | ic_sent", Run("tap sendMessageButton"));
            screen = Run("back");
            // Once tester replies, the list previews tester's own text and the new mark is gone.
            Assert.Contains("1. anna12 | Ty: Cześć Anno |", screen);
            Assert.DoesNotContain("| Nowa", screen);

            Run("tap createConversationButton");
            Run("type input_popup marek99");
            // A conversation with marek99 has no messages yet, so the empty-state text shows.
            Assert.Contains("noMessagesText TextView \"Brak wiadomości\"", Run("tap button_popup_confirm"));
            Run("menu action_block_user");
            Assert.Contains("toast: Użytkownik został zablokowany.", Run("dialog Potwierdź"));
            Run("type messageEditText Hej");
            // After blocking, a message to marek99 is refused with a toast instead of being sent.
            Assert.Contains("toast: Nie możesz wysłać wiadomości do zablokowanego użytkownika.", Run("tap sendMessageButton"));
        }

        [Fact]
        public async Task Notifications()
        {
            // Writing before sign-in means the new-notification indicator must already be up on
            // the screen that sign-in returns.
            await AnnaWrites("Jesteś?");
            Assert.Contains("notificationsIndicator TextView \"Nowe\"", SignIn());
            var screen = Run("tap notificationsButton");
            Assert.Contains("1. Nowa wiadomość | anna12: Jesteś? |", screen);
            Assert.Contains("2. Zaproszenie do przyjaciół | marek99 zaprasza Cię do grona przyjaciół. |", screen);
            // Row 2, marek99's invitation, leads to the friends screen.
            Assert.Contains("== FriendsActivity ==", Run("row recyclerView 2"));
            Run("back");
            // Deletes the first notification, anna12's message.
            screen = Run("tap deleteNotificationButton");
            Assert.DoesNotContain("anna12: Jesteś?", screen);
            Assert.DoesNotContain("notificationsIndicator", Run("back"));
        }

        [Fact]
        public void Report()
        {
            SignIn();
            Run("menu action_bug");
            Run("type reportTitleEditText Błąd");
            Run("type reportMessageEditText Nie działa ranking");
            Assert.Contains("toast: Dziękujemy, zgłoszenie zostało wysłane.", Run("tap sendReportButton"));
            Run("back");
            Run("menu nav_ranking");
            Run("row RecyclerView 3");
            Assert.Contains("== ReportActivity ==", Run("menu report"));
            Run("type reportTitleEditText Spam");
            Run("type reportMessageEditText Wysyła spam");
            Assert.Contains("toast: Dziękujemy, zgłoszenie zostało wysłane.", Run("tap sendReportButton"));
        }

        /// <summary>A loader shown and at once hidden off the UI thread, as a service call's continuation may, does not stay up.</summary>
        [Fact]
        public void Loader_HiddenRightAfterShowingOffTheUiThread()
        {
            SignIn();
            var loader = TestApp.Get<ILoaderService>();
            // Showing and then hiding on a pool thread, with `Wait` blocking until both calls
            // return, so any UI-thread work they queue has to settle into a hidden loader.
            Task.Run(() =>
            {
                loader.ShowLoader("Wysyłanie zgłoszenia...");
                loader.HideLoader();
            }).Wait();
            Assert.DoesNotContain("Wysyłanie zgłoszenia...", Run("screen"));
        }

        [Fact]
        public async Task Push()
        {
            SignIn();
            var conversation = await AnnaWrites("Cześć");
            // The push payload nests JSON twice: the `FcmMessage` entry holds a serialized
            // `NotificationDTO`, whose `Message` holds a serialized `MessageDTO` in anna12's
            // conversation.
            string Push(string text) => Run("push " + JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                ["FcmMessage"] = JsonConvert.SerializeObject(new NotificationDTO
                {
                    NotificationType = NotificationType.Message,
                    Title = "anna12",
                    ItemId = conversation,
                    Message = JsonConvert.SerializeObject(new MessageDTO(Guid.NewGuid(), Anna, Tester, text, DateTime.UtcNow) { ConversationId = conversation })
                })
            }));
            // The number captured from the shown notification is what the tap command needs to
            // open it.
            var shown = Regex.Match(Push("Jesteś?"), @"notification (\d+): anna12: Jesteś\?");
            Assert.True(shown.Success);
            var screen = Run("tap notification " + shown.Groups[1].Value);
            Assert.Contains("== ConversationActivity ==", screen);
            Assert.Contains("1. anna12 | Cześć |", screen);
            // While the conversation is open, a push for it must go straight into the list and
            // must not raise a notification.
            screen = Push("Odpisz");
            Assert.Contains("1. anna12 | Odpisz |", screen);
            Assert.DoesNotContain("notification", screen);
        }
    }
}
