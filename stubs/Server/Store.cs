// Replacement of the app's backend (data part): the in-memory store, seeded from seed.json.
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Melrivik.Data.Models.DTO;
using Newtonsoft.Json;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Server;

/// <summary>A user with what only the server knows. User holds the profile and the own favorites, sets, folders and level results.</summary>
public class Account
{
    public UserDTO User { get; set; }
    public string Password { get; set; }
    public bool Confirmed { get; set; }
    public AuthorizationType SocialType { get; set; }
    public string SocialId { get; set; }
    public string DeviceId { get; set; }
    public string FcmToken { get; set; }
}

public class BonusCode
{
    public string Code { get; set; }
    public long Coins { get; set; }
    public DateTime ExpireDate { get; set; }
    public List<Guid> UsedBy { get; set; } = new();
}

/// <summary>A link "sent by e-mail" (written to the console): opening it confirms an account, applies an e-mail change, deletes an account or resets the password.</summary>
public record Link(string Kind, Guid AccountId, string Value, DateTime Expires);

public class Store
{
    public int RequiredAppVersion { get; set; }
    public LanguageDTO Language { get; set; }
    public UserDTO NewUser { get; set; }
    public List<Account> Accounts { get; set; } = new();
    public List<FriendDTO> Friends { get; set; } = new();
    public List<BonusCode> BonusCodes { get; set; } = new();
    public List<BlockedUserDTO> Blocked = new();
    public List<ConversationDTO> Conversations = new();
    public List<NotificationDTO> Notifications = new();
    public List<ReportDTO> Reports = new();
    public Dictionary<string, Guid> Tokens = new();
    public Dictionary<string, Link> Links = new();
    public string BaseUrl = "http://127.0.0.1:5000";

    public static Store Load(string path)
    {
        var store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));
        foreach (var f in store.Friends.Where(x => !x.IsConfirmed))
        {
            store.NotifyInvitation(f);
        }
        return store;
    }

    public Account Find(Guid id) => Accounts.FirstOrDefault(x => x.User.Id == id);

    public Account ByEmail(string email) => string.IsNullOrEmpty(email) ? null : Accounts.FirstOrDefault(x => string.Equals(x.User.Email, email, StringComparison.OrdinalIgnoreCase));

    public static bool IsBanned(Account a) => a.User.IsBanned && (a.User.BanExpireDate == null || a.User.BanExpireDate > DateTime.UtcNow);

    public Account Create(string username, string email, Role role)
    {
        var user = Clone(NewUser);
        var rnd = Random.Shared;
        while (username == null || Accounts.Any(x => string.Equals(x.User.Username, username, StringComparison.OrdinalIgnoreCase)))
        {
            username = "User_" + rnd.Next(100000, 999999);
        }
        user.Id = Guid.NewGuid();
        user.Username = username;
        user.Email = email;
        user.Role = role;
        user.RegistrationDate = user.LastActivity = DateTime.UtcNow;
        user.Favorites = new();
        user.Sets = new();
        user.Folders = new();
        user.LevelResults = new();
        var account = new Account { User = user };
        Accounts.Add(account);
        return account;
    }

    /// <summary>The checks behind the client's messages: username 5–15 letters/digits, unique; e-mail well-formed, unique.</summary>
    public Result Check(string username, string email, Account self)
    {
        if (username != null)
        {
            if (username.Length < 5 || username.Length > 15) return Result.IncorrectLength;
            if (!Regex.IsMatch(username, "^[a-zA-Z0-9]+$")) return Result.IncorrectFormat;
            if (Accounts.Any(x => x != self && string.Equals(x.User.Username, username, StringComparison.OrdinalIgnoreCase))) return Result.AlreadyUsedUsername;
        }
        if (email != null)
        {
            if (!IsEmail(email)) return Result.IncorrectEmailFormat;
            if (ByEmail(email) != null) return Result.AlreadyUsedEmail;
        }
        return Result.Success;
    }

    static bool IsEmail(string email)
    {
        try { return new MailAddress(email).Address == email; }
        catch (FormatException) { return false; }
    }

    public string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

    public void SendLink(string kind, Account a, string value, string what)
    {
        var token = NewToken();
        Links[token] = new Link(kind, a.User.Id, value, DateTime.UtcNow.AddHours(1));
        Console.WriteLine($"[e-mail to {a.User.Email}] {what}: {BaseUrl}/account/confirm?token={token}");
    }

    /// <summary>Opens a link and says, in Polish, what happened.</summary>
    public string OpenLink(string token)
    {
        if (token == null || !Links.Remove(token, out var link) || link.Expires < DateTime.UtcNow) return "Link jest nieprawidłowy lub wygasł.";
        var a = Find(link.AccountId);
        if (a == null) return "Konto nie istnieje.";
        switch (link.Kind)
        {
            case "confirm":
                a.Confirmed = true;
                return "Konto zostało aktywowane.";
            case "email":
                if (ByEmail(link.Value) != null) return "Adres email jest już zajęty.";
                a.User.Email = link.Value;
                return "Adres email został zmieniony.";
            case "delete":
                DeleteAccount(a);
                return "Konto zostało usunięte.";
            default:
                var password = NewToken()[..8];
                a.Password = ClientHash(password);
                a.User.HasPassword = true;
                Console.WriteLine($"[e-mail to {a.User.Email}] nowe hasło: {password}");
                return "Nowe hasło: " + password;
        }
    }

    public void DeleteAccount(Account a)
    {
        var id = a.User.Id;
        Accounts.Remove(a);
        Friends.RemoveAll(x => x.SenderUserId == id || x.RecipientUserId == id);
        Blocked.RemoveAll(x => x.UserId == id || x.BlockedUserId == id);
        Conversations.RemoveAll(x => x.Users.Any(u => u.UserId == id));
        Notifications.RemoveAll(x => x.SenderId == id || x.RecipientId == id);
    }

    /// <summary>The hash the client sends instead of a password (its EncrypterService).</summary>
    public static string ClientHash(string password) =>
        Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), Encoding.Unicode.GetBytes("SALT_PLACEHOLDER"), 10000, HashAlgorithmName.SHA1, 40));

    public static T Clone<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

    /// <summary>What other users may see of a user.</summary>
    public UserDTO Public(Guid id)
    {
        var u = Find(id)?.User;
        return u == null ? null : new UserDTO
        {
            Id = u.Id, Username = u.Username, Level = u.Level, Experience = u.Experience, Appearance = u.Appearance, Frame = u.Frame,
            UnlockedItems = u.UnlockedItems, Image = u.Image, Sex = u.Sex, Role = u.Role, IsBanned = u.IsBanned, BanExpireDate = u.BanExpireDate,
            RegistrationDate = u.RegistrationDate, LastActivity = u.LastActivity, VipExpiredDate = u.VipExpiredDate
        };
    }

    /// <summary>The caller's own user: profile, favorites, sets and folders (level results have their own endpoint).</summary>
    public UserDTO Own(Account a)
    {
        var u = Clone(a.User);
        u.LevelResults = null;
        u.Achievements = Achievements(a);
        return u;
    }

    public List<Account> Ranking() => Accounts.Where(x => x.Confirmed && !IsBanned(x)).OrderByDescending(x => x.User.Experience).ThenBy(x => x.User.RegistrationDate).ToList();

    public List<AchievementDTO> Achievements(Account a)
    {
        var results = a.User.LevelResults ?? new();
        int Level(long n) => n >= 2000 ? 3 : n >= 500 ? 2 : n >= 100 ? 1 : 0;
        AchievementDTO Lessons(AchievementType type, float min)
        {
            var n = results.LongCount(x => x.Result >= min);
            return new AchievementDTO { Id = Guid.NewGuid(), AchievementType = type, Value = n, Level = Level(n), MaxLevel = 3 };
        }
        var rank = Ranking().IndexOf(a) + 1;
        return new()
        {
            Lessons(AchievementType.CompletedLessons50, 50), Lessons(AchievementType.CompletedLessons75, 75), Lessons(AchievementType.CompletedLessons100, 100),
            new AchievementDTO { Id = Guid.NewGuid(), AchievementType = AchievementType.RankPosition, Value = rank, Level = rank is >= 1 and <= 3 ? 4 - rank : 0, MaxLevel = 3 }
        };
    }

    public FriendDTO WithUsers(FriendDTO f)
    {
        var copy = Clone(f);
        copy.SenderUser = Public(f.SenderUserId);
        copy.RecipientUser = Public(f.RecipientUserId);
        return copy;
    }

    public BlockedUserDTO WithUsers(BlockedUserDTO b) =>
        new() { Id = b.Id, UserId = b.UserId, User = Public(b.UserId), BlockedUserId = b.BlockedUserId, BlockedUser = Public(b.BlockedUserId) };

    public bool IsBlocked(Guid a, Guid b) => Blocked.Any(x => (x.UserId == a && x.BlockedUserId == b) || (x.UserId == b && x.BlockedUserId == a));

    public void Notify(Guid sender, Guid recipient, NotificationType type, Guid itemId, string title, string message)
    {
        var n = Notifications.FirstOrDefault(x => x.RecipientId == recipient && x.ItemId == itemId && x.NotificationType == type && !x.IsDisplayed);
        if (n == null)
        {
            Notifications.Add(n = new NotificationDTO { Id = Guid.NewGuid(), SenderId = sender, RecipientId = recipient, NotificationType = type, ItemId = itemId });
        }
        n.Date = DateTime.UtcNow;
        n.Title = title;
        n.Message = message;
        Console.WriteLine($"[notification to {Find(recipient)?.User.Username}] {title}: {message}");
    }

    public void NotifyInvitation(FriendDTO f) =>
        Notify(f.SenderUserId, f.RecipientUserId, NotificationType.FriendInvitation, f.Id, "Zaproszenie do przyjaciół", $"{Find(f.SenderUserId)?.User.Username} zaprasza Cię do grona przyjaciół.");

    /// <summary>Conversation as the client lists it: both participants with their users, the newest 20 messages first.</summary>
    public ConversationDTO View(ConversationDTO c) => new()
    {
        Id = c.Id,
        Users = c.Users.Select(x => new ConversationUserDTO { Id = x.Id, UserId = x.UserId, ConversationId = c.Id, User = Public(x.UserId) }).ToList(),
        Messages = Page(c, 0)
    };

    public static List<MessageDTO> Page(ConversationDTO c, int index) => c.Messages.OrderByDescending(x => x.Date).Skip(index * 20).Take(20).ToList();

    public static string Normalize(string s) => new((s ?? "").ToLowerInvariant().Select(c => "ąćęłńóśźż".IndexOf(c) is var i && i >= 0 ? "acelnoszz"[i] : c).ToArray());

    /// <summary>The public user sets, newest first.</summary>
    public IEnumerable<(Account Owner, SetDTO Set)> PublicSets() =>
        Accounts.Where(x => !IsBanned(x)).SelectMany(a => (a.User.Sets ?? new()).Where(s => !s.IsPrivate).Select(s => (a, s))).OrderByDescending(x => x.s.CreatedDate);
}
