// Replacement of the app's backend: the REST endpoints the client calls, an ASP.NET Core minimal API over the in-memory Store.
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.Http;
using Newtonsoft.Json;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Server;

public static class Program
{
    public static void Main(string[] args) => ServerHost.Build(args).Run();
}

/// <summary>One request as a handler sees it: the caller (null on anonymous endpoints), the body and the query.</summary>
public class Call
{
    public Account Me;
    public string Token;
    public string Body;
    public HttpRequest Request;
    public Guid MyId => Me.User.Id;
    public T Read<T>() => JsonConvert.DeserializeObject<T>(Body) ?? throw new JsonSerializationException("empty body");
    public string Query(string key) => Request.Query[key];
    public Guid QueryId(string key) => Guid.TryParse(Request.Query[key], out var id) ? id : Guid.Empty;
}

public static class ServerHost
{
    /// <summary>Builds the server over a fresh store from seed.json (beside the assembly); <c>--urls</c> says where it listens.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
        var app = builder.Build();
        Map(app, Store.Load(Path.Combine(Path.GetDirectoryName(typeof(ServerHost).Assembly.Location), "seed.json")));
        return app;
    }

    /// <summary>Starts the server in-process (tests); stop it with StopAsync / DisposeAsync.</summary>
    public static WebApplication Start(string url = "http://127.0.0.1:5000")
    {
        var app = Build(new[] { "--urls", url });
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    static ResponseMessage M(Result result, string message = "") => new(result, message);

    static ResponseModel<T> V<T>(T value, Result result = Result.Success) => new(result, value);

    static AuthorizationResponseModel Denied(Result result) => new() { error = result.ToString(), error_description = result.ToString() };

    static void Map(WebApplication app, Store s)
    {
        // Every handler runs under one lock; anonymous ones ignore the token, the others answer 401 without a known one.
        void On(string verb, string path, Func<Call, object> handler, bool anon = false) =>
            app.MapMethods(path, new[] { verb }, async (HttpContext context) =>
            {
                var body = verb == "POST" ? await new StreamReader(context.Request.Body).ReadToEndAsync() : null;
                lock (s)
                {
                    s.BaseUrl = $"{context.Request.Scheme}://{context.Request.Host}";
                    var call = new Call { Body = body, Request = context.Request };
                    if (!anon)
                    {
                        var header = (string)context.Request.Headers.Authorization;
                        call.Token = header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : null;
                        if (call.Token == null || !s.Tokens.TryGetValue(call.Token, out var id))
                        {
                            return Results.Unauthorized();
                        }
                        call.Me = s.Find(id);
                        if (call.Me == null || Store.IsBanned(call.Me))
                        {
                            return Json(M(call.Me == null ? Result.NotFoundUser : Result.IsBanned));
                        }
                    }
                    try
                    {
                        return Json(handler(call));
                    }
                    catch (JsonException)
                    {
                        return Results.BadRequest();
                    }
                }
            });
        void Get(string path, Func<Call, object> handler, bool anon = false) => On("GET", path, handler, anon);
        void Post(string path, Func<Call, object> handler, bool anon = false) => On("POST", path, handler, anon);
        var now = () => DateTime.UtcNow;

        app.MapGet("/account/confirm", (HttpRequest r) => { lock (s) return Results.Text(s.OpenLink(r.Query["token"]), "text/plain; charset=utf-8"); });
        Get("api/ping", c => M(Result.Success), anon: true);

        #region Account

        Post("api/account/login", c =>
        {
            var m = c.Read<LoginModel>();
            Account a;
            switch (m.AuthorizationType)
            {
                case AuthorizationType.Facebook:
                case AuthorizationType.Google:
                    if (string.IsNullOrEmpty(m.SocialId)) return Denied(Result.IncorrectData);
                    a = s.Accounts.FirstOrDefault(x => x.SocialType == m.AuthorizationType && x.SocialId == m.SocialId);
                    if (a == null)
                    {
                        a = s.Create(null, !string.IsNullOrEmpty(m.Email) && s.ByEmail(m.Email) == null ? m.Email : null, Role.User);
                        a.Confirmed = true;
                        a.SocialType = m.AuthorizationType;
                        a.SocialId = m.SocialId;
                    }
                    break;
                case AuthorizationType.Guest:
                    if (string.IsNullOrEmpty(m.DeviceId)) return Denied(Result.IncorrectData);
                    a = s.Accounts.FirstOrDefault(x => x.User.Role == Role.Guest && x.DeviceId == m.DeviceId);
                    if (a == null)
                    {
                        a = s.Create(null, null, Role.Guest);
                        a.Confirmed = true;
                        a.DeviceId = m.DeviceId;
                    }
                    break;
                default:
                    a = s.ByEmail(m.Email);
                    if (a == null || a.Password == null || a.Password != m.Password) return Denied(Result.IncorrectData);
                    break;
            }
            if (!a.Confirmed) return Denied(Result.NotConfirmed);
            if (Store.IsBanned(a)) return Denied(Result.IsBanned);
            a.User.LastActivity = now();
            var token = s.NewToken();
            s.Tokens[token] = a.User.Id;
            return new AuthorizationResponseModel { access_token = token, refresh_token = s.NewToken() };
        }, anon: true);

        Post("api/account/register", c =>
        {
            var m = c.Read<RegisterModel>();
            var result = string.IsNullOrEmpty(m.Password) ? Result.IncorrectData : s.Check(m.Username ?? "", m.Email ?? "", null);
            if (result != Result.Success) return M(result);
            var a = s.Create(m.Username, m.Email, Role.User);
            a.Password = m.Password;
            a.User.HasPassword = true;
            s.SendLink("confirm", a, null, "link aktywacyjny");
            return M(Result.Success);
        }, anon: true);

        Post("api/account/register/ResendConfirmation", c =>
        {
            var a = s.ByEmail(c.Read<EmailModel>().Email);
            if (a == null) return M(Result.NotFoundUser);
            if (!a.Confirmed) s.SendLink("confirm", a, null, "link aktywacyjny");
            return M(Result.Success);
        }, anon: true);

        Post("api/account/configureAccount", c =>
        {
            var m = c.Read<ConfigureAccountModel>();
            if (c.Me.User.Role != Role.Guest) return M(Result.Failure);
            var result = string.IsNullOrEmpty(m.Password) ? Result.IncorrectData : s.Check(m.Username ?? "", m.Email ?? "", c.Me);
            if (result != Result.Success) return M(result);
            c.Me.User.Username = m.Username;
            c.Me.User.Email = m.Email;
            c.Me.User.Role = Role.User;
            c.Me.User.HasPassword = true;
            c.Me.Password = m.Password;
            c.Me.Confirmed = false;
            c.Me.DeviceId = null;
            s.SendLink("confirm", c.Me, null, "link aktywacyjny");
            return M(Result.Success);
        });

        Post("api/account/logout", c =>
        {
            s.Tokens.Remove(c.Token);
            c.Me.FcmToken = null;
            return M(Result.Success);
        });

        Post("api/account/updateUserData", c =>
        {
            var m = c.Read<UpdateModel>();
            var u = c.Me.User;
            if (m.Favorites != null)
            {
                m.Favorites.ForEach(x => x.UserId = u.Id);
                u.Favorites = m.Favorites;
            }
            if (m.Sets != null)
            {
                foreach (var set in m.Sets)
                {
                    set.Type = SetType.User;
                    set.User = null;
                    set.SearchName = Store.Normalize(set.Name);
                    set.Words ??= new();
                    set.Words.ForEach(x => x.Set = null);
                }
                u.Sets = m.Sets;
            }
            if (m.Folders != null)
            {
                m.Folders.ForEach(x => { x.UserId = u.Id; x.Sets = null; });
                u.Folders = m.Folders;
            }
            return M(Result.Success);
        });

        // The device keeps the user's progress and purchases; the server stores what it sends.
        Post("api/account/updateUser", c =>
        {
            var m = c.Read<UserDTO>();
            var u = c.Me.User;
            if (m.Username != u.Username)
            {
                var result = s.Check(m.Username ?? "", null, c.Me);
                if (result != Result.Success) return M(result);
                u.Username = m.Username;
            }
            u.Frame = m.Frame;
            u.Appearance = m.Appearance ?? u.Appearance;
            u.UnlockedItems = m.UnlockedItems ?? u.UnlockedItems;
            u.Sex = m.Sex;
            u.Image = m.Image;
            u.Coins = m.Coins;
            u.Experience = m.Experience;
            u.Level = m.Level;
            u.VipExpiredDate = m.VipExpiredDate;
            return M(Result.Success);
        });

        Post("api/account/changeEmail", c =>
        {
            var email = c.Read<EmailModel>().Email;
            var result = s.Check(null, email ?? "", c.Me);
            if (result != Result.Success) return M(result);
            s.SendLink("email", c.Me, email, $"potwierdzenie zmiany adresu email na {email}");
            return M(Result.Success);
        });

        Get("api/account/getBonus", c =>
        {
            var code = s.BonusCodes.FirstOrDefault(x => string.Equals(x.Code, c.Query("code"), StringComparison.OrdinalIgnoreCase));
            if (code == null) return V(0L, Result.NotExist);
            if (code.ExpireDate < now()) return V(0L, Result.Expired);
            if (code.UsedBy.Contains(c.MyId)) return V(0L, Result.AlreadyUsed);
            code.UsedBy.Add(c.MyId);
            return V(code.Coins);
        });

        Get("api/account/getUser", c => V(s.Own(c.Me)));
        Get("api/account/getRankingPosition", c => V(s.Ranking().IndexOf(c.Me) + 1));

        Post("api/account/deleteAccount", c =>
        {
            if (string.IsNullOrEmpty(c.Me.User.Email)) s.DeleteAccount(c.Me);
            else s.SendLink("delete", c.Me, null, "potwierdzenie usunięcia konta");
            return M(Result.Success);
        });

        Post("api/account/changePassword", c =>
        {
            var m = c.Read<ChangePasswordModel>();
            if (string.IsNullOrEmpty(m.NewPassword) || (c.Me.Password != null && m.OldPassword != c.Me.Password)) return M(Result.IncorrectData);
            c.Me.Password = m.NewPassword;
            c.Me.User.HasPassword = true;
            return M(Result.Success);
        });

        Post("api/account/updateFcmToken", c =>
        {
            c.Me.FcmToken = c.Read<string>();
            return M(Result.Success);
        });

        Post("api/account/updateLevelResults", c =>
        {
            var mine = c.Me.User.LevelResults ??= new();
            foreach (var r in c.Read<List<LevelResultDTO>>())
            {
                r.UserId = c.MyId;
                r.SendDate = now();
                mine.RemoveAll(x => x.Id == r.Id);
                mine.Add(r);
            }
            return M(Result.Success);
        });

        Post("api/account/updateUserLastActivity", c =>
        {
            c.Me.User.LastActivity = now();
            return M(Result.Success);
        });

        Post("api/account/blockUser", c =>
        {
            var id = c.Read<Guid>();
            if (s.Find(id) == null) return M(Result.NotFoundUser);
            if (id == c.MyId) return M(Result.IncorrectData);
            if (s.Blocked.Any(x => x.UserId == c.MyId && x.BlockedUserId == id)) return M(Result.AlreadyExist);
            s.Blocked.Add(new BlockedUserDTO { Id = Guid.NewGuid(), UserId = c.MyId, BlockedUserId = id });
            return M(Result.Success);
        });

        Get("api/account/getBlockedUsers", c => V(s.Blocked.Where(x => x.UserId == c.MyId || x.BlockedUserId == c.MyId).Select(s.WithUsers).ToList()));

        Post("api/account/unblockUser", c =>
        {
            var id = c.Read<Guid>();
            return M(s.Blocked.RemoveAll(x => x.Id == id && x.UserId == c.MyId) > 0 ? Result.Success : Result.NotExist);
        });

        Get("api/account/GetLevelResults", c => V(c.Me.User.LevelResults ?? new()));

        #endregion

        #region Friends

        Get("api/friends/getFriends", c => V(s.Friends.Where(x => x.SenderUserId == c.MyId || x.RecipientUserId == c.MyId).Select(s.WithUsers).ToList()));

        Post("api/friends/inviteFriend", c =>
        {
            var id = c.Read<Guid>();
            var other = s.Find(id);
            if (other == null || !other.Confirmed || other.User.Role != Role.User) return M(Result.NotFoundUser);
            if (id == c.MyId) return M(Result.IncorrectData);
            if (s.Friends.Any(x => (x.SenderUserId == c.MyId && x.RecipientUserId == id) || (x.SenderUserId == id && x.RecipientUserId == c.MyId))) return M(Result.AlreadyExist);
            if (s.IsBlocked(c.MyId, id)) return M(Result.Failure);
            var f = new FriendDTO { Id = Guid.NewGuid(), SenderUserId = c.MyId, RecipientUserId = id, Date = now() };
            s.Friends.Add(f);
            s.NotifyInvitation(f);
            return M(Result.Success, f.Id.ToString());
        });

        // Confirm, reject and cancel take the friendship id; the one who may act is the recipient, or the sender for cancel.
        object Answer(Call c, Func<FriendDTO, bool> allowed, Action<FriendDTO> act)
        {
            var id = c.Read<Guid>();
            var f = s.Friends.FirstOrDefault(x => x.Id == id && !x.IsConfirmed && allowed(x));
            if (f == null) return M(Result.NotFoundFriendship);
            act(f);
            return M(Result.Success);
        }
        void Remove(FriendDTO f)
        {
            s.Friends.Remove(f);
            s.Notifications.RemoveAll(x => x.ItemId == f.Id);
        }
        Post("api/friends/confirmFriendInvitation", c => Answer(c, x => x.RecipientUserId == c.MyId, x => { x.IsConfirmed = true; x.ConfirmDate = now(); }));
        Post("api/friends/rejectFriendInvitation", c => Answer(c, x => x.RecipientUserId == c.MyId, Remove));
        Post("api/friends/cancelFriendInvitation", c => Answer(c, x => x.SenderUserId == c.MyId, Remove));

        // Callers pass the friendship id; a user id is accepted too.
        Post("api/friends/deleteFriend", c =>
        {
            var id = c.Read<Guid>();
            var f = s.Friends.FirstOrDefault(x => (x.SenderUserId == c.MyId || x.RecipientUserId == c.MyId) && (x.Id == id || x.SenderUserId == id || x.RecipientUserId == id) && id != c.MyId);
            if (f == null) return M(Result.NotFoundFriendship);
            Remove(f);
            return M(Result.Success);
        });

        #endregion

        #region Application

        Get("api/application/getRequiredAppVersion", c => V(s.RequiredAppVersion), anon: true);
        bool OtherLanguage(Call c) => c.Query("languageId") != null && c.QueryId("languageId") != s.Language.Id;
        Get("api/application/getLanguageVersion", c => OtherLanguage(c) ? V(0L, Result.NotExist) : V(s.Language.Version), anon: true);
        Get("api/application/getLanguage", c => OtherLanguage(c) ? V<LanguageDTO>(null, Result.NotExist) : V(s.Language), anon: true);
        Get("api/application/getTopUsers", c => V(s.Ranking().Take(50).Select(x => s.Public(x.User.Id)).ToList()));
        Get("api/application/getAllUsers", c => V(s.Accounts.Where(x => x.Confirmed).Select(x => s.Public(x.User.Id)).ToList()));

        Get("api/application/getUserProfile", c =>
        {
            var a = s.Find(c.QueryId("userId"));
            if (a == null) return V<UserProfileDTO>(null, Result.NotFoundUser);
            var results = a.User.LevelResults ?? new();
            var user = s.Public(a.User.Id);
            user.Achievements = s.Achievements(a);
            return V(new UserProfileDTO
            {
                LearnSeconds = (long)results.Sum(x => x.LevelTime.TotalSeconds),
                CompletedLearns = results.Count,
                AverageResult = results.Count == 0 ? 0 : results.Average(x => x.Result),
                User = user
            });
        });

        HttpUserSetModel Listing((Account Owner, SetDTO Set) x) =>
            new() { Id = x.Set.Id, User = s.Public(x.Owner.User.Id), Name = x.Set.Name, CreatedDate = x.Set.CreatedDate, WordsCount = x.Set.Words?.Count ?? 0 };
        Get("api/application/getUserSets", c => V(s.PublicSets().Skip(int.TryParse(c.Query("index"), out var i) ? i * 20 : 0).Take(20).Select(Listing).ToList()));
        Get("api/application/findUserSets", c =>
        {
            var name = Store.Normalize(c.Query("name"));
            return V(s.PublicSets().Where(x => Store.Normalize(x.Set.Name).Contains(name)).Take(50).Select(Listing).ToList());
        });

        Get("api/application/getUserSet", c =>
        {
            var id = c.QueryId("id");
            var owner = s.Accounts.FirstOrDefault(a => a.User.Sets?.Any(x => x.Id == id && (!x.IsPrivate || a == c.Me)) == true);
            if (owner == null) return V<SetDTO>(null, Result.NotExist);
            var set = Store.Clone(owner.User.Sets.First(x => x.Id == id));
            set.User = s.Public(owner.User.Id);
            return V(set);
        });

        Post("api/application/resetPassword", c =>
        {
            var a = s.ByEmail(c.Read<EmailModel>().Email);
            if (a == null) return M(Result.NotFoundUser);
            s.SendLink("password", a, null, "link do ustawienia nowego hasła");
            return M(Result.Success);
        }, anon: true);

        Post("api/application/sendReport", c =>
        {
            var r = c.Read<ReportDTO>();
            r.Id = r.Id == Guid.Empty ? Guid.NewGuid() : r.Id;
            r.UserId = c.MyId;
            r.Date = now();
            s.Reports.Add(r);
            Console.WriteLine($"[report {r.ReportType} from {c.Me.User.Username}, item {r.ItemId}, device {r.DeviceId}] {r.Title}: {r.Message}");
            return M(Result.Success);
        });

        #endregion

        #region Messages and notifications

        bool Joined(ConversationDTO x, Guid userId) => x.Users.Any(u => u.UserId == userId);

        Get("api/messages/getConversations", c =>
            V(s.Conversations.Where(x => Joined(x, c.MyId)).Select(s.View).OrderByDescending(x => x.Messages.FirstOrDefault()?.Date).ToList()));

        Get("api/messages/getMessages", c =>
        {
            var conversation = s.Conversations.FirstOrDefault(x => x.Id == c.QueryId("conversationId") && Joined(x, c.MyId));
            if (conversation == null) return V<List<MessageDTO>>(null, Result.NotExist);
            return V(Store.Page(conversation, int.TryParse(c.Query("index"), out var i) ? i : 0));
        });

        Post("api/messages/sendMessage", c =>
        {
            var m = c.Read<MessageDTO>();
            var to = s.Find(m.RecipientId);
            if (to == null || m.RecipientId == c.MyId) return M(Result.NotFoundUser);
            if (string.IsNullOrWhiteSpace(m.Message)) return M(Result.IncorrectData);
            if (s.IsBlocked(c.MyId, m.RecipientId)) return M(Result.Failure);
            bool Between(ConversationDTO x) => Joined(x, c.MyId) && Joined(x, m.RecipientId);
            var conversation = s.Conversations.FirstOrDefault(x => x.Id == m.ConversationId && Between(x)) ?? s.Conversations.FirstOrDefault(Between);
            if (conversation == null)
            {
                var id = m.ConversationId != Guid.Empty && s.Conversations.All(x => x.Id != m.ConversationId) ? m.ConversationId : Guid.NewGuid();
                conversation = new ConversationDTO
                {
                    Id = id,
                    Messages = new(),
                    Users = new() { new() { Id = Guid.NewGuid(), UserId = c.MyId, ConversationId = id }, new() { Id = Guid.NewGuid(), UserId = m.RecipientId, ConversationId = id } }
                };
                s.Conversations.Add(conversation);
            }
            var messageId = m.Id == Guid.Empty || s.Conversations.Any(x => x.Messages.Any(y => y.Id == m.Id)) ? Guid.NewGuid() : m.Id;
            conversation.Messages.Add(new MessageDTO(messageId, c.MyId, m.RecipientId, m.Message, now()) { ConversationId = conversation.Id });
            s.Notify(c.MyId, m.RecipientId, NotificationType.Message, conversation.Id, "Nowa wiadomość", $"{c.Me.User.Username}: {m.Message}");
            return M(Result.Success, conversation.Id.ToString());
        });

        Post("api/messages/setMessagesAsDisplayed", c =>
        {
            var ids = c.Read<List<Guid>>();
            foreach (var m in s.Conversations.SelectMany(x => x.Messages).Where(x => x.RecipientId == c.MyId && x.DisplayedDate == null && ids.Contains(x.Id)))
            {
                m.DisplayedDate = now();
            }
            return M(Result.Success);
        });

        Get("api/notifications/getNotifications", c => V(s.Notifications.Where(x => x.RecipientId == c.MyId).OrderByDescending(x => x.Date).ToList()));

        Post("api/notifications/deleteNotifications", c =>
        {
            var ids = c.Read<List<Guid>>();
            s.Notifications.RemoveAll(x => x.RecipientId == c.MyId && ids.Contains(x.Id));
            return M(Result.Success);
        });

        Post("api/notifications/setNotificationsAsDisplayed", c =>
        {
            var ids = c.Read<List<Guid>>();
            s.Notifications.Where(x => x.RecipientId == c.MyId && ids.Contains(x.Id)).ToList().ForEach(x => x.IsDisplayed = true);
            return M(Result.Success);
        });

        #endregion
    }

    static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json; charset=utf-8");
}
