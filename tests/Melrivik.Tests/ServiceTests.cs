/*
 * Runs the account, sign-in, registration, language download, friends, messages, notifications,
 * bonus and sync flows against a freshly started app and seed. Each test signs in through SignIn,
 * which mirrors the app's sign-in sequence in LoadUser, so later service calls act as that user.
 * The tests share static state through SettingsService and the MvvmCross container, and xUnit does
 * not run tests of one collection in parallel. Long-running view model work is awaited by polling
 * with Until.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melrivik.Core;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Core.ViewModels;
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.Entities;
using Melrivik.Data.Models.Http;
using Melrivik.Data.Repository;
using MvvmCross;
using Xunit;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Tests
{
    /// <summary>
    /// The rules the server-backed jobs rest on, through Core's services and view models as the booted app joins them,
    /// against the server replacement with a fresh seed (users' password: haslo123).
    /// </summary>
    [Collection("app")]
    public sealed class ServiceTests : IAsyncLifetime
    {
        /// <summary>
        /// These fixed ids must match the users and invitation in the seed, because the tests
        /// compare server answers against them.
        /// </summary>
        private static readonly Guid Tester = Guid.Parse("313c9617-ce78-5dd1-9c8f-397811216724");
        private static readonly Guid Anna = Guid.Parse("0f67a819-9bfa-576d-b798-fcaf5cc71c85");
        private static readonly Guid Marek = Guid.Parse("c420f3ae-b016-559e-99f3-8ce034ed28fe");
        /// <summary>The seed's pending invitation from marek99 to tester.</summary>
        private static readonly Guid MarekInvitesTester = Guid.Parse("dcebafa8-5484-57a5-8a6e-6bac05a65842");

        /// <summary>
        /// xUnit builds a new instance for every test, and InitializeAsync starts a new app for
        /// each one. No test sees another's changes.
        /// </summary>
        private TestApp _app;

        public Task InitializeAsync()
        {
            _app = TestApp.Start();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs after every test, whatever its outcome, so the next test's TestApp.Start begins
        /// from a disposed app.
        /// </summary>
        public async Task DisposeAsync() => await _app.DisposeAsync();

        /// <summary>
        /// Each property resolves the service from the currently started app on every access, never
        /// caching one from an earlier test.
        /// </summary>
        private static IAccountService Account => TestApp.Get<IAccountService>();
        private static IUserService Users => TestApp.Get<IUserService>();
        private static IFriendsService Friends => TestApp.Get<IFriendsService>();
        /// <summary>
        /// Passwords are hashed with the app's encrypter before they reach Login or Register, so
        /// the tests send what the app sends.
        /// </summary>
        private static string Hash(string password) => TestApp.Get<IEncrypterService>().GetHash(password);

        /// <summary>LoginViewModel's sign-in: on success the server's user, its data and level results become the local ones.</summary>
        private static async Task<Result> SignIn(string email, string password = "haslo123")
        {
            // The device id comes from SettingsService, so a test that changes it first affects
            // this sign-in too.
            var result = await Account.Login(new LoginModel(email, Hash(password), SettingsService.DeviceId, AuthorizationType.Default));
            // On any other result LoadUser is skipped and the local user stays as it was, so
            // callers can assert the refusal code alone.
            if (result == Result.Success)
            {
                await LoadUser();
            }
            return result;
        }

        /// <summary>
        /// Order matters: the user id is needed by Users.Initialize before UpdateUser can store the
        /// server's user. Level results must be fetched before SynchronizeLocalData merges them.
        /// Each step asserts, so a broken step fails here rather than later.
        /// </summary>
        private static async Task LoadUser()
        {
            var user = await Account.GetUser();
            Assert.Equal(Result.Success, user.Result);
            await Users.Initialize(user.Value.Id);
            Assert.True(await Users.UpdateUser(user.Value));
            var levelResults = await Account.GetLevelResults();
            Assert.Equal(Result.Success, await Account.SynchronizeLocalData(user.Value, Users.User, levelResults.Value));
        }

        private static async Task Until(Func<bool> condition)
        {
            // Polls every 100 ms for at most 100 rounds, about ten seconds in all.
            for (var wait = 0; !condition() && wait < 100; wait++)
                await Task.Delay(100);
            // Checks once more after the loop, so a timeout fails with an assertion instead of
            // letting the test go on with unloaded data.
            Assert.True(condition());
        }

        /// <summary>A guarded command whose work throws leaves the view model free for the next one.</summary>
        [Fact]
        public async Task Busy_IsClearedWhenTheGuardedWorkThrows()
        {
            // IoCConstruct fills the view model's constructor from the started app's container, as
            // navigation would.
            var model = Mvx.IoCProvider.IoCConstruct<ReportViewModel>();
            // The casts pick the asynchronous and the synchronous overloads of ProcessIsBusy. Each
            // throwing call must pass the exception on to the caller and still reset IsBusy.
            await Assert.ThrowsAsync<InvalidOperationException>(() => model.ProcessIsBusy((Func<Task>)(() => throw new InvalidOperationException())));
            Assert.False(model.IsBusy);
            await Assert.ThrowsAsync<InvalidOperationException>(() => model.ProcessIsBusy((Action)(() => throw new InvalidOperationException())));
            Assert.False(model.IsBusy);
        }

        /// <summary>The set editor appearing again (after a resume) keeps the words being added.</summary>
        [Fact]
        public async Task ManageSet_AppearingAgainKeepsTheNewWords()
        {
            await SignIn("tester@example.com");
            var model = Mvx.IoCProvider.IoCConstruct<ManageSetViewModel>();
            // ViewAppeared starts loading without waiting, so the test polls for Words.
            model.ViewAppeared();
            await Until(() => model.Words != null);
            model.PolishValue = "kot";
            model.EnglishValue = "cat";
            model.AddWordCommand.Execute();
            // Waits for IsBusy as well as the count, so the add has fully finished before the view
            // appears again.
            await Until(() => model.Words.Count == 1 && !model.IsBusy);
            model.ViewAppeared();
            // A fixed pause gives any reload started by the second ViewAppeared time to replace
            // Words before the check.
            await Task.Delay(500);
            Assert.Equal(new[] { "kot" }, model.Words.Select(x => x.PolishValue));
        }

        /// <summary>A search typed before the folders and sets have loaded applies to them once they have.</summary>
        [Fact]
        public async Task ManageFolderSets_SearchBeforeTheLoadFiltersIt()
        {
            await SignIn("tester@example.com");
            var model = Mvx.IoCProvider.IoCConstruct<ManageFolderSetsViewModel>();
            // The search is typed before ViewAppeared starts loading. "szk" must match "Szkoła",
            // so the filter has to ignore case once it is applied to the loaded data.
            model.SearchItems("szk");
            model.ViewAppeared();
            await Until(() => model.Data != null);
            Assert.Equal(new[] { "Szkoła" }, model.Data.Select(x => x.Name));
        }

        [Fact]
        public async Task SignIn_RefusesWrongPasswordUnconfirmedAndBannedAccounts()
        {
            // Wrong password, unconfirmed account and banned account each get their own result
            // code, so the screen can react to each one.
            Assert.Equal(Result.IncorrectData, await SignIn("tester@example.com", "zlehaslo"));
            Assert.Equal(Result.NotConfirmed, await SignIn("nowak@example.com"));
            Assert.Equal(Result.IsBanned, await SignIn("ban@example.com"));
            // None of the three refusals may leave an access token behind.
            Assert.True(string.IsNullOrEmpty(SettingsService.AccessToken));
            // The unconfirmed account's popup offers to send the link again.
            Assert.Equal(Result.Success, await Account.ResendConfirmation(new EmailModel("nowak@example.com")));

            // The same account succeeds once the right password is given, and the signed-in user's
            // id is then stored in settings.
            Assert.Equal(Result.Success, await SignIn("tester@example.com"));
            Assert.Equal(Tester, SettingsService.CurrentUserId);
        }

        [Fact]
        public async Task SignIn_AsGuestKeepsTheDevicesAccount()
        {
            // UpdateViewModel stores the device's id before the start screen offers "continue as guest".
            SettingsService.DeviceId = "urzadzenie-1";
            // A guest login carries empty email and password, so the device id is the only thing
            // that tells guests apart.
            var guest = new LoginModel(string.Empty, string.Empty, SettingsService.DeviceId, AuthorizationType.Guest);

            Assert.Equal(Result.Success, await Account.Login(guest));
            await LoadUser();
            Assert.Equal(Role.Guest, Users.User.Role);
            var id = Users.UserId;

            Assert.Equal(Result.Success, await Account.LogOut());
            // The local user is reset as logging out does, so the second login must rebuild the
            // user from the server alone.
            Users.ResetUser();
            Assert.Equal(Result.Success, await Account.Login(guest));
            await LoadUser();
            // The same device id leads back to the same guest account after logging out.
            Assert.Equal(id, Users.UserId);

            // Another device id gets a different guest account, which GetUser reports without a
            // local reload.
            Assert.Equal(Result.Success, await Account.Login(new LoginModel(string.Empty, string.Empty, "inne-urzadzenie", AuthorizationType.Guest)));
            Assert.NotEqual(id, (await Account.GetUser()).Value.Id);
        }

        [Fact]
        public async Task Register_RefusesTakenNameOrEmail_NewAccountAwaitsConfirmation()
        {
            Assert.Equal(Result.AlreadyUsedUsername, await Account.Register(new RegisterModel("tester", "nowy@example.com", Hash("haslo123"))));
            // The email differs from the seed's only in letter case and is still refused, so
            // emails are compared without case.
            Assert.Equal(Result.AlreadyUsedEmail, await Account.Register(new RegisterModel("nowy12", "Tester@Example.com", Hash("haslo123"))));

            Assert.Equal(Result.Success, await Account.Register(new RegisterModel("nowy12", "nowy@example.com", Hash("haslo123"))));
            // The account just registered now owns the name, and a name differing only in case is
            // refused too.
            Assert.Equal(Result.AlreadyUsedUsername, await Account.Register(new RegisterModel("Nowy12", "inny@example.com", Hash("haslo123"))));
            // A new account cannot sign in until it is confirmed.
            Assert.Equal(Result.NotConfirmed, await SignIn("nowy@example.com"));
        }

        [Fact]
        public async Task LanguageDownload_StoresCategoriesSetsAndWords()
        {
            // UpdateViewModel / StartLearnViewModel: a newer server version brings the whole language into the local DB.
            var application = TestApp.Get<IApplicationService>();
            var version = await application.GetLanguageVersion();
            Assert.Equal(Result.Success, version.Result);
            // A fresh app's stored version is lower than the server's, which is what triggers the
            // download.
            Assert.True(SettingsService.Version < version.Value);
            var language = await application.GetLanguage();
            Assert.Equal(Result.Success, language.Result);
            var repository = TestApp.Get<ILanguageRepository>();
            Assert.True(await repository.Update(Mapper.MapLanguage(language.Value)));
            // A later version replaces the stored language rather than adding to it.
            Assert.True(await repository.Update(Mapper.MapLanguage(language.Value)));

            var categories = TestApp.Get<ICategoryService>();
            var all = (await categories.GetWordCategories()).ToList();
            // Names are sorted ordinally, so the check does not depend on the order the server or
            // local database returns them in.
            Assert.Equal(new[] { "Jedzenie", "Podróże", "Zwierzęta" }, all.Select(x => x.Name).OrderBy(x => x, StringComparer.Ordinal));
            var sets = (await categories.GetCategorySets(all.Single(x => x.Name == "Zwierzęta").Id)).ToList();
            Assert.Equal(new[] { "Dzikie zwierzęta", "Zwierzęta domowe" }, sets.Select(x => x.Name).OrderBy(x => x, StringComparer.Ordinal));
            Assert.True(sets.Single(x => x.Name == "Dzikie zwierzęta").RequiredSubscription);
            var words = await TestApp.Get<IWordRepository>().GetAllById(sets.Single(x => x.Name == "Zwierzęta domowe").Id);
            Assert.Equal(6, words.Count);
            Assert.Contains(words, x => x.PolishValue == "pies" && x.EnglishValue == "dog");
        }

        [Fact]
        public async Task FriendInvitation_IsPendingUntilConfirmedRejectedOrCancelled()
        {
            await SignIn("anna@example.com");
            var invitation = await Friends.InviteFriend(Marek);
            Assert.Equal(Result.Success, invitation.Result);
            // The invitation's id comes back as a Guid string in the result's Message.
            var id = Guid.Parse(invitation.Message);
            Assert.False((await Friends.GetFriends()).Value.Single(x => x.Id == id && x.RecipientUserId == Marek).IsConfirmed);
            // While the invitation is pending, a second one to the same user is refused, and the
            // inviter cannot confirm their own invitation.
            Assert.NotEqual(Result.Success, (await Friends.InviteFriend(Marek)).Result);
            Assert.NotEqual(Result.Success, await Friends.ConfirmFriendInvitation(id));

            await SignIn("marek@example.com");
            Assert.Equal(Result.Success, await Friends.ConfirmFriendInvitation(id));
            // Once the recipient confirms, the invitation shows as confirmed in their friends
            // list.
            Assert.True((await Friends.GetFriends()).Value.Single(x => x.Id == id).IsConfirmed);

            await SignIn("tester@example.com");
            // Rejecting the seed's pending invitation removes it from the recipient's list.
            Assert.Equal(Result.Success, await Friends.RejectFriendInvitation(MarekInvitesTester));
            Assert.DoesNotContain((await Friends.GetFriends()).Value, x => x.Id == MarekInvitesTester);

            await SignIn("marek@example.com");
            // After the rejection, the same pair can invite each other again.
            var again = Guid.Parse((await Friends.InviteFriend(Tester)).Message);
            Assert.Equal(Result.Success, await Friends.CancelFriendInvitation(again));
            Assert.DoesNotContain((await Friends.GetFriends()).Value, x => x.Id == again);
            await SignIn("tester@example.com");
            // A cancelled invitation can no longer be confirmed by its recipient.
            Assert.NotEqual(Result.Success, await Friends.ConfirmFriendInvitation(again));
        }

        [Fact]
        public async Task Message_SendAnswersTheConversationIdThatGetMessagesFinds()
        {
            var messages = TestApp.Get<IMessagesService>();
            await SignIn("tester@example.com");
            // The first message has no ConversationId. The server opens a conversation and returns
            // its id in Message.
            var first = await messages.SendMessage(new MessageDTO(Guid.NewGuid(), Tester, Anna, "Cześć!", DateTime.UtcNow));
            Assert.Equal(Result.Success, first.Result);
            var conversation = Guid.Parse(first.Message);
            // A later message that names the conversation must be answered with that same id.
            var second = await messages.SendMessage(new MessageDTO(Guid.NewGuid(), Tester, Anna, "Co słychać?", DateTime.UtcNow) { ConversationId = conversation });
            Assert.Equal(conversation, Guid.Parse(second.Message));

            await SignIn("anna@example.com");
            Assert.Contains((await messages.GetConversations()).Value, x => x.Id == conversation);
            var found = await messages.GetMessages(conversation);
            Assert.Equal(Result.Success, found.Result);
            // Messages come back newest first.
            Assert.Equal(new[] { "Co słychać?", "Cześć!" }, found.Value.Select(x => x.Message));

            await SignIn("marek@example.com");
            // A user outside the conversation is refused its messages.
            Assert.NotEqual(Result.Success, (await messages.GetMessages(conversation)).Result);
        }

        [Fact]
        public async Task Notification_FromAnInvitation_IsMarkedDisplayedAndDeleted()
        {
            var notifications = TestApp.Get<INotificationsService>();
            await SignIn("anna@example.com");
            // Sending the invitation creates a notification for the recipient whose ItemId is the
            // invitation's id.
            var invitation = Guid.Parse((await Friends.InviteFriend(Marek)).Message);

            await SignIn("marek@example.com");
            var notification = (await notifications.GetNotifications()).Value.Single(x => x.ItemId == invitation);
            Assert.Equal(NotificationType.FriendInvitation, notification.NotificationType);
            Assert.False(notification.IsDisplayed);
            // Marking as displayed and deleting both take lists of ids, and each change is checked
            // by fetching the notifications again.
            Assert.Equal(Result.Success, await notifications.SetNotificationsAsDisplayed(new List<Guid> { notification.Id }));
            Assert.True((await notifications.GetNotifications()).Value.Single(x => x.Id == notification.Id).IsDisplayed);
            Assert.Equal(Result.Success, await notifications.DeleteNotifications(new List<Guid> { notification.Id }));
            Assert.DoesNotContain((await notifications.GetNotifications()).Value, x => x.Id == notification.Id);
        }

        [Fact]
        public async Task BonusCode_GivesCoinsOnce_ExpiredOrUsedOnesAreRefused()
        {
            await SignIn("tester@example.com");
            var bonus = await Account.GetBonus("BONUS100");
            // A valid code returns its coin amount as a long.
            Assert.Equal((Result.Success, 100L), (bonus.Result, bonus.Value));
            // The code just redeemed is refused on its second use, as are the seed's used, expired
            // and unknown codes, each with its own result.
            Assert.Equal(Result.AlreadyUsed, (await Account.GetBonus("BONUS100")).Result);
            Assert.Equal(Result.AlreadyUsed, (await Account.GetBonus("UZYTY30")).Result);
            Assert.Equal(Result.Expired, (await Account.GetBonus("STARY50")).Result);
            Assert.Equal(Result.NotExist, (await Account.GetBonus("NIEMA")).Result);
        }

        [Fact]
        public async Task SyncData_PushesWhatIsMarkedAndUnsent_ThenClearsTheMarks()
        {
            await SignIn("tester@example.com");
            var user = Users.User;
            var sets = TestApp.Get<ISetRepository>();
            var results = TestApp.Get<ILevelResultRepository>();
            // The seed gives this user two sets and no unsent level results, which the counts
            // below build on.
            Assert.Equal(2, (await sets.GetAll(Tester)).Count);
            Assert.Empty(await results.GetAllWithoutSendDate(Tester));

            // As the shop, the set manager and the level summary leave them.
            user.Coins += 50;
            // The flags mark the user data and the sets for the next sync, and a level result
            // without a send date is picked up on its own.
            user.NeedSyncUserData = user.NeedSyncSets = true;
            var set = new SetEntity { Id = Guid.NewGuid(), Name = "Kuchnia", UserId = Tester, Type = SetType.User, CreatedDate = DateTime.UtcNow };
            set.Words = new List<WordEntity> { new WordEntity { Id = Guid.NewGuid(), SetId = set.Id, PolishValue = "nóż", EnglishValue = "knife" } };
            Assert.True(await sets.Add(set, includeWords: true));
            var result = new LevelResultEntity { Id = Guid.NewGuid(), SetId = set.Id, SetName = set.Name, UserId = Tester, Date = DateTime.Now, LevelTime = TimeSpan.FromSeconds(65), Result = 80, Scores = 40 };
            Assert.True(await results.Add(result));
            // Without this save, the flags set above would stay in memory only, and the repository
            // reads below would not see them.
            Assert.True(await Users.UpdateUser());

            // A failed call keeps every mark for the next run.
            var token = SettingsService.AccessToken;
            // An invalid token makes the sync fail at the server.
            SettingsService.AccessToken = "niewazny";
            Assert.False(await TestApp.Get<ISyncService>().SyncData());
            var stored = await TestApp.Get<IUserRepository>().Get(Tester);
            // Every mark is checked in the stored user and results, not in memory, so the next run
            // can still find them.
            Assert.Equal((true, true), (stored.NeedSyncUserData, stored.NeedSyncSets));
            Assert.Single(await results.GetAllWithoutSendDate(Tester));

            SettingsService.AccessToken = token;
            Assert.True(await TestApp.Get<ISyncService>().SyncData());
            stored = await TestApp.Get<IUserRepository>().Get(Tester);
            // After the successful sync both flags are cleared and no level result is left without
            // a send date.
            Assert.Equal((false, false), (stored.NeedSyncUserData, stored.NeedSyncSets));
            Assert.Empty(await results.GetAllWithoutSendDate(Tester));

            var server = (await Account.GetUser()).Value;
            // The seed's 200 coins plus the 50 added above give 250, so only the pushed change
            // reached the server, and only once.
            Assert.Equal(250, server.Coins);
            Assert.Equal("nóż", server.Sets.Single(x => x.Id == set.Id).Words.Single().PolishValue);
            // The server now holds the new set with its word and the level result with a send
            // date.
            Assert.Contains((await Account.GetLevelResults()).Value, x => x.Id == result.Id && x.SendDate != null);
        }
    }
}
