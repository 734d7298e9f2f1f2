/*
 * Drives the account features end to end through a simulated phone: each test sends text commands
 * such as "tap", "type", "row", "menu" and "dialog" to a Phone, then searches the returned screen
 * text for activity headers, widget values and toasts. Tests also cross-check the server through
 * services fetched from TestApp. InitializeAsync redirects Console.Out before the app starts, so
 * OpenLink can read back the e-mails the server prints and fetch their links over HTTP to finish
 * confirmations, resets and deletions. Each test gets a fresh app and phone and must call
 * _phone.Start before any other command; DisposeAsync stops the phone, restores the console and
 * disposes the app.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Activity = Android.App.Activity;
using AndroidHost = Android.App.AndroidHost;
using Application = Android.App.Application;
using Android.Content;
using Melrivik.Core;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models.Http;
using Melrivik.Data.Repository;
using Melrivik.Device;
using Melrivik.Droid.Views;
using Plugin.InAppBilling;
using Xunit;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Tests
{
    /// <summary>
    /// The account group's jobs, typed on the phone as a person would, against the server replacement with a fresh seed
    /// (seeded users' password: haslo123; tester has 200 coins and no VIP).
    /// </summary>
    [Collection("app")]
    public sealed class AccountTests : IAsyncLifetime
    {
        /// <summary>
        /// The seeded tester's user id, used to read that user's rows from the local repositories.
        /// </summary>
        private static readonly Guid Tester = Guid.Parse("313c9617-ce78-5dd1-9c8f-397811216724");
        private TestApp _app;
        private Phone _phone;
        /// <summary>
        /// Collects everything written to Console while a test runs; OpenLink scans it for e-mail
        /// lines, so it must stay the console writer until DisposeAsync.
        /// </summary>
        private StringWriter _console;
        /// <summary>
        /// The writer that was Console.Out before the test, kept because Console.Out is
        /// process-wide and must point at the real console again once the test ends.
        /// </summary>
        private TextWriter _stdout;

        public Task InitializeAsync()
        {
            // The server "sends" e-mails to its console.
            _stdout = Console.Out;
            // The redirection comes before TestApp.Start so nothing printed during start-up
            // escapes the buffer.
            Console.SetOut(_console = new StringWriter());
            _app = TestApp.Start(boot: false);
            // A new Phone is made here but started by each test, so a test can hook events first,
            // as the start test does with ActivityCreated.
            _phone = new Phone();
            return Task.CompletedTask;
        }

        public async Task DisposeAsync()
        {
            _phone.Stop();
            // Hands the original writer back to the process, so output after this test no longer
            // lands in this test's buffer.
            Console.SetOut(_stdout);
            await _app.DisposeAsync();
        }

        /// <summary>
        /// Runs the commands in order and returns only the last one's output; the seed "" is what a
        /// call with no commands returns. Example: Run("a", "b") returns what _phone.Run("b")
        /// returned.
        /// </summary>
        private string Run(params string[] commands) => commands.Aggregate("", (_, command) => _phone.Run(command));

        /// <summary>
        /// Types the address and password into the login form and taps the button; the defaults are
        /// the seeded tester's credentials, so SignIn(password: "zlehaslo") tries a wrong password.
        /// </summary>
        private string SignIn(string email = "tester@example.com", string password = "haslo123") =>
            Run("type loginEmailEditText " + email, "type loginPasswordEditText " + password, "tap loginButton");

        /// <summary>Opens the last link the server e-mailed to the address; returns what the page says.</summary>
        private async Task<string> OpenLink(string email)
        {
            // Matches every "[e-mail to address] ... http..." line in the captured console, with
            // the address escaped so its dots match literally, and takes the last, so the newest
            // e-mail wins; the lazy gap picks the first URL on that line. Last throws
            // InvalidOperationException when no e-mail went to the address.
            var link = Regex.Matches(_console.ToString(), @"\[e-mail to " + Regex.Escape(email) + @"\] [^\n]*?(http\S+)").Last().Groups[1].Value;
            using var http = new HttpClient();
            // GetStringAsync throws on a non-success status, so a rejected link fails the test
            // instead of returning an error page.
            return await http.GetStringAsync(link);
        }

        /// <summary>
        /// Reads the user through IAccountService.GetUser and unwraps Value; tests use it to check
        /// what reached the server rather than what the phone shows.
        /// </summary>
        private static async Task<Data.Models.DTO.UserDTO> ServerUser() => (await TestApp.Get<IAccountService>().GetUser()).Value;

        [Fact]
        public async Task Start_FreshPhoneShowsLoginAndRegister_SignedInOneRestartsIntoMain()
        {
            var splashTheme = -1;
            // Records the theme of the SplashScreen activity as it is created; -1 stays if no
            // splash appears, which fails the theme assertion.
            Action<Activity> created = a => { if (a is SplashScreen) splashTheme = a.ThemeResId; };
            AndroidHost.ActivityCreated += created;
            var screen = _phone.Start();
            // Unsubscribing right after Start keeps the static ActivityCreated event from holding
            // this handler into later tests.
            AndroidHost.ActivityCreated -= created;
            Assert.Equal(Droid.Resource.Style.MelrivikTheme, splashTheme);
            Assert.Contains("== StartActivity ==", screen);
            Assert.Contains("1. LOGOWANIE [selected]", screen);
            Assert.Contains("2. REJESTRACJA", screen);

            // A wrong password must leave the user on the start screen with the toast; the correct
            // one then reaches MainActivity and fills the local set repository for the tester.
            Assert.Contains("toast: Wprowadzono niepoprawne dane", SignIn(password: "zlehaslo"));
            Assert.Contains("== MainActivity ==", SignIn());
            Assert.Contains("Moje słówka", (await TestApp.Get<ISetRepository>().GetAll(Tester)).Select(x => x.Name));

            // Another device removes the set "Moje słówka": the restarted phone drops it and its words too.
            var sets = (await ServerUser()).Sets;
            // Single throws unless exactly one set has this name.
            var removed = sets.Single(x => x.Name == "Moje słówka");
            // Sending the list without that set is how its removal reaches the server.
            Assert.Equal(Result.Success, await TestApp.Get<IAccountService>().UpdateUserData(new UpdateModel { Sets = sets.Where(x => x != removed).ToList() }));
            _phone.Stop();
            // A new Phone launches the app afresh; already signed in, it goes straight to
            // MainActivity and reloads the sets from the server.
            _phone = new Phone();
            Assert.Contains("== MainActivity ==", _phone.Start());
            Assert.Equal(new[] { "Kolory" }, (await TestApp.Get<ISetRepository>().GetAll(Tester)).Select(x => x.Name));
            // The removed set's words are looked up by its id, so an empty result shows they were
            // dropped together with the set.
            Assert.Empty(await TestApp.Get<IWordRepository>().GetAllById(removed.Id));
        }

        [Fact]
        public void Guest_ReachesMainAndIsOfferedToFinishTheAccount()
        {
            _phone.Start();
            // A guest reaches MainActivity without an account, and the settings page then offers
            // the button to finish setting up the account.
            Assert.Contains("== MainActivity ==", Run("tap guestButton"));
            Assert.Contains("accountButton Button \"Dokończ konfigurację konta\"", Run("menu nav_settings"));
        }

        [Fact]
        public async Task Register_ConfirmByTheLinkThenSignIn()
        {
            _phone.Start();
            // Row 2 of tabLayout is the registration tab seen on the start screen; the password
            // goes into both password fields.
            Run("row tabLayout 2", "type registerUsernameEditText nowyuser", "type registerEmailEditText nowy@example.com",
                "type registerPasswordEditText tajne123", "type registerConfirmPasswordEditText tajne123");
            var screen = Run("tap registerButton");
            Assert.Contains("Rejestracja konta przebiegła pomyślnie", screen);
            Assert.Contains("resendConfirmationButton", screen);
            Run("dialog Zamknij", "row tabLayout 1");
            // Before the link is opened, signing in shows the inactive-account dialog instead of
            // MainActivity.
            Assert.Contains("-- dialog: Konto niektywne", SignIn("nowy@example.com", "tajne123"));
            Run("dialog Zamknij");

            // Opening the e-mailed link activates the account, after which the same credentials
            // reach MainActivity.
            Assert.Equal("Konto zostało aktywowane.", await OpenLink("nowy@example.com"));
            Assert.Contains("== MainActivity ==", SignIn("nowy@example.com", "tajne123"));
        }

        [Fact]
        public async Task ResetPassword_TheLinkGivesANewPassword()
        {
            _phone.Start();
            Run("tap remindPasswordButton", "type resetEmailEditText tester@example.com");
            Assert.Contains("Nowe hasło zostało wysłane na adres email", Run("tap sendNewPasswordButton"));
            Assert.Contains("== StartActivity ==", Run("dialog Zamknij"));

            // The reset page's text carries the new password after a fixed prefix; stripping the
            // prefix leaves only the password, e.g. "Nowe hasło: abc" gives "abc".
            var password = (await OpenLink("tester@example.com")).Replace("Nowe hasło: ", "");
            // After the reset the seeded password no longer works.
            Assert.Contains("toast: Wprowadzono niepoprawne dane", SignIn());
            Assert.Contains("== MainActivity ==", SignIn(password: password));
        }

        [Fact]
        public void Statistics_RefusedWithoutVip()
        {
            _phone.Start();
            SignIn();
            // The seeded tester has no VIP, so the statistics item gives the refusal toast and
            // MainActivity stays on screen.
            var screen = Run("menu nav_statistics");
            Assert.Contains("toast: Dostęp do statystyk mają tylko użytkownicy VIP.", screen);
            Assert.Contains("== MainActivity ==", screen);
        }

        [Fact]
        public void Shop_CoinsAndVipOnlyWhenTheStoreWasPaid()
        {
            _phone.Start();
            SignIn();
            Run("menu nav_shop", "tap buyCoinsButton");
            // With no purchase set on CrossInAppBilling the store reports failure, and the balance
            // stays at the seeded 200.
            var screen = Run("tap coins450Button");
            Assert.Contains("toast: Nie udało się zrealizowac transakcji.", screen);
            Assert.Contains("coinsText TextView \"200\"", screen);
            CrossInAppBilling.SetPurchase("product_coins_450");
            // After SetPurchase the same tap credits 450 coins: 200 + 450 = 650.
            Assert.Contains("coinsText TextView \"650\"", Run("tap coins450Button"));

            Run("back", "tap shopVipButton");
            Assert.Contains("toast: Nie udało się zrealizowac transakcji.", Run("tap vip1Button"));
            CrossInAppBilling.SetPurchase("product_vip_1");
            // With VIP paid, two backs return to MainActivity, and the statistics item now opens
            // StatisticsActivity, unlike in Statistics_RefusedWithoutVip.
            Run("tap vip1Button", "back", "back");
            Assert.Contains("== StatisticsActivity ==", Run("menu nav_statistics"));
        }

        [Fact]
        public void ShopItems_BoughtWithCoins()
        {
            _phone.Start();
            SignIn();
            Run("menu nav_shop", "tap shopAppearanceButton", "tap shopHeadButton");
            // The first head item costs 100 coins: 200 − 100 = 100, and its row turns to bought.
            var screen = Run("row RecyclerView 1");
            Assert.Contains("toast: Kupułeś przedmiot: Fryzura długa", screen);
            Assert.Contains("1. Fryzura długa | 100 | Kupione", screen);
            Assert.Contains("coinsText TextView \"100\"", screen);
            Run("back", "back", "tap shopFramesButton");
            // With 100 coins left, the first frame is refused and the balance is unchanged.
            screen = Run("row RecyclerView 1");
            Assert.Contains("toast: Nie posiadasz odpowiedniej ilości monet aby kupić ten przedmiot", screen);
            Assert.Contains("coinsText TextView \"100\"", screen);
        }

        [Fact]
        public void BonusCode_ExpiredUsedAndValid()
        {
            _phone.Start();
            SignIn();
            Run("menu nav_shop");
            // Opens the bonus-code popup, types the code and confirms, returning the screen after
            // confirmation.
            string Code(string code) => Run("tap bonusCodeButton", "type input_popup " + code, "dialog Dalej");
            Assert.Contains("toast: Kod stracił ważność", Code("STARY50"));
            Assert.Contains("toast: Wykorzystałeś już ten kod", Code("UZYTY30"));
            var screen = Code("BONUS100");
            Assert.Contains("toast: Gratulacje! Otrzymałeś 100 monet", screen);
            // Only the valid code pays: 200 + 100 = 300, which also shows that the expired and
            // used codes added nothing.
            Assert.Contains("coinsText TextView \"300\"", screen);
        }

        [Fact]
        public void VipPages_LeadToTheVipShop()
        {
            _phone.Start();
            SignIn();
            var screen = Run("tap showVipButton");
            Assert.Contains("== VipActivity ==", screen);
            Assert.Contains("vipFirstText", screen);
            // The VIP pages are tabs 1 to 4 of TabLayout, each with its own text view; continue
            // leads on to ShopVipActivity.
            Assert.Contains("vipSecondText", Run("row TabLayout 2"));
            Assert.Contains("vipThirdText", Run("row TabLayout 3"));
            Assert.Contains("vipFourthText", Run("row TabLayout 4"));
            Assert.Contains("== ShopVipActivity ==", Run("tap continueButton"));
        }

        [Fact]
        public async Task Sync_TheAlarmSendsLocalChangesToTheServer()
        {
            _phone.Start();
            SignIn();
            // The daily gift is claimed locally; it is worth 25 coins, as
            // DailyGift_OncePerEightHours shows.
            Run("tap rewardImageView");
            // The gift is kept locally; the next due alarm (every 2 s, fired before a command) syncs it in the background.
            Thread.Sleep(2100);
            // The 2100 ms sleep is just past the 2 s alarm period, so this command finds the alarm
            // due.
            Run("screen");
            // Polls the server for up to 300 × 100 ms = 30 s until the balance reaches 200 + 25 =
            // 225, because the upload runs in the background.
            for (var i = 0; i < 300 && (await ServerUser()).Coins != 225; i++)
                await Task.Delay(100);
            Assert.Equal(225, (await ServerUser()).Coins);
        }

        [Fact]
        public void DailyGift_OncePerEightHours()
        {
            _phone.Start();
            // The last gift's eight hours end two seconds after signing in: the countdown's end makes the gift available.
            SettingsService.LastGotRewardDate = DateTime.UtcNow.AddHours(-Constants.GIFT_HOURS).AddSeconds(2);
            SignIn();
            // Waits up to 50 × 100 ms = 5 s for the countdown label to disappear, which marks the
            // gift as available.
            for (var wait = 0; Run("screen").Contains("giftTimeText") && wait < 50; wait++)
                Thread.Sleep(100);
            var screen = Run("tap rewardImageView");
            Assert.Contains("toast: Otrzymales 25 monet.", screen);
            // The fresh countdown's first tick, a second after the claim, sets its label.
            for (var wait = 0; !screen.Contains("giftTimeText TextView \"7h 59m\"") && wait < 50; wait++)
            {
                Thread.Sleep(100);
                screen = Run("screen");
            }
            // Just after the claim, a full period minus one second remains, shown in hours and
            // minutes as 7h 59m.
            Assert.Contains("giftTimeText TextView \"7h 59m\"", screen);
            // A second claim within the period is refused.
            Assert.Contains("toast: Nagroda nie jest jeszcze dostępna.", Run("tap rewardImageView"));
            // The shop shows a single gift credited: 200 + 25 = 225.
            Assert.Contains("coinsText TextView \"225\"", Run("menu nav_shop"));
        }

        [Fact]
        public async Task Settings_AccountAppearanceEmailAndPassword()
        {
            _phone.Start();
            SignIn();
            // Picks a sex in the dialog and saves it; the account page is then reopened and saved
            // again untouched.
            Run("menu nav_settings", "tap accountButton", "tap sexButton", "dialog Kobieta", "dialog Zapisz");
            Assert.Contains("toast: Dane konta zostały zaktualizowane", Run("tap saveChangesButton"));
            // Saving again without touching the sex keeps it.
            Assert.Contains("sexButton Button \"Kobieta\"", Run("tap accountButton"));
            Run("tap saveChangesButton");
            Assert.Equal(Sex.Female, (await ServerUser()).Sex);

            // A look with a beard and glasses keeps them when only the head's colour changes.
            var user = TestApp.Get<IUserService>().User;
            // Writes the beard and glasses straight into the in-memory user's appearance JSON by
            // replacing their empty values; if those empty fields are absent, Replace changes
            // nothing and the later asserts fail.
            user.Appearance = user.Appearance.Replace("\"BeardValue\":\"\"", "\"BeardValue\":\"beard_1\"").Replace("\"GlassesValue\":\"\"", "\"GlassesValue\":\"glasses_1\"");
            // Choosing row 2 of the head colours should change only HeadColor; the asserts check
            // that the other two values survive the save.
            Run("tap appearanceButton", "tap headButton", "row colorsListView 2", "back");
            Assert.Contains("toast: Zmiany zostały zapisane", Run("tap saveChangesButton"));
            var appearance = TestApp.Get<IUserService>().User.Appearance;
            Assert.Contains("\"HeadColor\":\"#FF9639\"", appearance);
            Assert.Contains("\"BeardValue\":\"beard_1\"", appearance);
            Assert.Contains("\"GlassesValue\":\"glasses_1\"", appearance);

            Run("back", "dialog Potwierdź", "tap changePasswordButton", "type currentPasswordEditText haslo123",
                "type newPasswordEditText nowe1234", "type newPasswordConfirmEditText nowe1234");
            Assert.Contains("toast: Hasło zostało zmienione", Run("tap changePasswordButton"));

            Run("tap changeEmailButton", "type currentEmailEditText tester@example.com", "type newEmailEditText nowy@example.com",
                "type newEmailConfirmEditText nowy@example.com");
            Assert.Contains("-- dialog: Zmiana adresu email", Run("tap changeEmailButton"));
            // The confirmation link goes to the old address, and opening it makes the server hold
            // the new one.
            Assert.Equal("Adres email został zmieniony.", await OpenLink("tester@example.com"));
            Assert.Equal("nowy@example.com", (await ServerUser()).Email);
        }

        [Fact]
        public async Task SocialSignIn_FacebookAndGoogleAccountsCanChooseTheirName()
        {
            // Environment variables are process-wide, so the finally block clears them whatever
            // the outcome.
            Environment.SetEnvironmentVariable("MELRIVIK_SOCIAL_ID", "10203040");
            Environment.SetEnvironmentVariable("MELRIVIK_SOCIAL_EMAIL", "kasia@example.com");
            try
            {
                _phone.Start();
                Assert.Contains("== MainActivity ==", Run("tap login_button"));
                // Keeps the first social account's server id to compare with the second sign-in.
                var facebook = (await ServerUser()).Id;
                Run("menu nav_settings", "tap accountButton", "type usernameEditText Kasia", "tap saveChangesButton");
                Assert.Contains("usernameText TextView \"Kasia\"", Run("tap accountButton"));
                Assert.Equal("Kasia", (await ServerUser()).Username);

                Run("back", "tap logOutButton");
                Assert.Contains("== MainActivity ==", Run("tap sign_in_button"));
                // The second social button yields a separate server user, and its name field still
                // starts with "User_" rather than the first account's chosen name.
                Assert.NotEqual(facebook, (await ServerUser()).Id);
                Assert.Contains("usernameEditText EditText \"User_", Run("menu nav_settings", "tap accountButton"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MELRIVIK_SOCIAL_ID", null);
                Environment.SetEnvironmentVariable("MELRIVIK_SOCIAL_EMAIL", null);
            }
        }

        [Fact]
        public void Logout_BackToTheStartScreenAlsoAfterARestart()
        {
            _phone.Start();
            SignIn();
            // Logging out from settings returns to StartActivity, and a fresh Phone also starts
            // there, so the sign-out outlasts a restart.
            Assert.Contains("== StartActivity ==", Run("menu nav_settings", "tap logOutButton"));
            _phone.Stop();
            _phone = new Phone();
            Assert.Contains("== StartActivity ==", _phone.Start());
        }

        [Fact]
        public async Task DeleteAccount_ConfirmedByTheLink()
        {
            _phone.Start();
            SignIn();
            Run("menu nav_settings", "tap deleteAccountButton");
            // Confirming only asks for the e-mailed link; the account is removed when the link is
            // opened, after which the seeded credentials fail.
            Assert.Contains("Aby usunąć konto kliknij w link wysłany na adres email.", Run("dialog Potwierdź"));
            Assert.Contains("== StartActivity ==", Run("dialog Zamknij"));
            Assert.Equal("Konto zostało usunięte.", await OpenLink("tester@example.com"));
            Assert.Contains("toast: Wprowadzono niepoprawne dane", SignIn());
        }

        [Fact]
        public void ConsentAndBrowser_ShowThePrivacyPolicy()
        {
            _phone.Start();
            // Tapping privacyTextView with argument 2 must leave the app with a VIEW intent to the
            // policy page.
            Assert.Contains("outside the app: Intent { act=android.intent.action.VIEW dat=http://www.wordapp.example/privacy-policy }", Run("tap privacyTextView 2"));
            // ConsentActivity is started directly through the application context, since no
            // command in this test opens it.
            Application.Context.StartActivity(new Intent(Application.Context, typeof(ConsentActivity)));
            Assert.Contains("== ConsentActivity ==", Run("screen"));
            Assert.Contains("webView WebView \"http://www.game-shop.example/privacy-policy\"", Run("tap privacyPolicyButton"));

            // Three backs return to the start screen; as a guest, the settings page's policy
            // button opens a WebView at some http address.
            Run("back", "back", "back", "tap guestButton", "menu nav_settings");
            Assert.Matches("webView WebView \"http[^\"]+\"", Run("tap privacyPolicyButton"));
        }
    }
}
