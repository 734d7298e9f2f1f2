/*
 * Drives the learning screens through the phone as the seeded tester and answers levels by reading
 * the screen text. Screen names the activity now shown, Question and the spoken lines give the
 * prompt, and Translate finds the answer in Pets. Row turns that answer into the number on the "N.
 * text" line after the list's last mention, so an older list in the output never matches. OpenPets
 * signs in, records coins and experience and opens the pets set; Summary then checks the result
 * screen against those figures, so it must follow OpenPets in the same test. Level tests loop
 * until the activity header changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.Entities;
using Melrivik.Data.Models.Http;
using Melrivik.Device;
using Xunit;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Tests
{
    /// <summary>
    /// The learning jobs on the phone, signed in as tester (a quiz result for "Zwierzęta domowe", that set as a favourite,
    /// folder "Szkoła", public set "Kolory"), against the server replacement with a fresh seed.
    /// </summary>
    [Collection("app")]
    public sealed class LearningTests : PhoneTest
    {
        /// <summary>The words of the seed's "Zwierzęta domowe", Polish to English.</summary>
        private static readonly Dictionary<string, string> Pets = new()
        {
            ["pies"] = "dog", ["kot"] = "cat", ["ryba"] = "fish", ["ptak"] = "bird", ["koń"] = "horse", ["królik"] = "rabbit",
        };

        /// <summary>
        /// The locally held user, read afresh on each access so coin and experience checks see
        /// current values.
        /// </summary>
        private static UserEntity User => TestApp.Get<IUserService>().User;

        /// <summary>
        /// The name in the last "== Name ==" header of the output, i.e. the activity on screen
        /// after the last command; Last throws if the output has none.
        /// </summary>
        private static string Screen(string output) => Regex.Matches(output, "== (\\w+) ==").Last().Groups[1].Value;

        /// <summary>
        /// Works both ways: "kot" gives "cat" and "cat" gives "kot"; Single throws for a word
        /// outside Pets, so a prompt from another set fails the test.
        /// </summary>
        private static string Translate(string word) => Pets.TryGetValue(word, out var english) ? english : Pets.Single(p => p.Value == word).Key;

        /// <summary>
        /// The quoted text of questionText, or "" when the screen has none, since a failed match's
        /// group value is empty.
        /// </summary>
        private static string Question(string screen) => Regex.Match(screen, "questionText TextView \"([^\"]*)\"").Groups[1].Value;

        /// <summary>The number of the row of <paramref name="list"/> that reads <paramref name="text"/>.</summary>
        private static int Row(string screen, string list, string text) =>
            int.Parse(Regex.Match(screen.Substring(screen.LastIndexOf(list)), "\n\\s+(\\d+)\\. " + Regex.Escape(text) + "\n").Groups[1].Value);

        /// <summary>
        /// Balances before a level, set by OpenPets and compared by Summary.
        /// </summary>
        private long _coins, _experience;

        /// <summary>Signs in and opens "Zwierzęta domowe" from the course, noting the coins and points before.</summary>
        private string OpenPets()
        {
            SignIn();
            (_coins, _experience) = (User.Coins, User.Experience);
            Run("menu nav_learn");
            Run("tap startLearnButton");
            // Row 3 of the course is the animals category and row 2 within it the pets set, as
            // BrowseCourse shows; row 1 is VIP-only.
            Run("row recyclerView 3");
            return Run("row recyclerView 2");
        }

        /// <summary>Past the level-up screen (the seed's tester has more XP than his level) to the summary, till its count-up
        /// reaches <paramref name="percent"/>; checks that its coins and points were credited.</summary>
        private string Summary(string screen, int percent)
        {
            // The level-up screen is skipped when present rather than required.
            if (Screen(screen) == "LevelUpActivity")
                screen = Run("tap continueButton");
            Assert.Equal("LevelSummaryActivity", Screen(screen));
            var result = "progressValueText TextView \"" + percent + " %\"";
            // The percentage counts up on screen, so the loop refreshes for up to 300 × 100 ms =
            // 30 s.
            for (var wait = 0; !screen.Contains(result) && wait < 300; wait++)
            {
                Thread.Sleep(100);
                screen = Run("screen");
            }
            Assert.Contains(result, screen);
            Assert.Contains("setNameText TextView \"Zwierzęta domowe\"", screen);
            // Parses the "+ N" coins figure; the stored balance must have grown by exactly that
            // amount.
            var earned = long.Parse(Regex.Match(screen, "coinsText TextView \"\\+ (\\d+)\"").Groups[1].Value);
            Assert.True(earned > 0);
            Assert.Equal(_coins + earned, User.Coins);
            Assert.True(User.Experience > _experience); // the points on screen may still be counting up
            return screen;
        }

        [Fact]
        public void BrowseCourse()
        {
            SignIn();
            Run("menu nav_learn");
            var screen = Run("tap startLearnButton");
            // The category row lists its set count, two for the animals.
            Assert.Contains("3. Zwierzęta | Ilość zestawów: 2", screen);
            screen = Run("row recyclerView 3");
            Assert.Contains("headerText TextView \"Zwierzęta | Zestawy słówek\"", screen);
            Assert.Contains("1. Dzikie zwierzęta | Liczba słówek: 6 | VIP", screen);
            screen = Run("row recyclerView 1");
            // The VIP set is refused with a toast and the list stays on screen, while row 2 opens
            // the learning-type choice.
            Assert.Contains("toast: Ten zestaw wymaga pakietu VIP.", screen);
            Assert.Equal("SetsActivity", Screen(screen));
            Assert.Equal("LearnTypeActivity", Screen(Run("row recyclerView 2")));
        }

        [Fact]
        public void LearnSet()
        {
            var screen = OpenPets();
            // The seeded quiz result shows as complete, while listening has no result yet.
            Assert.Contains("quizLearnProgressText TextView \"100 %\"", screen);
            Assert.Contains("quizLearnDoneText TextView \"Ukończono\"", screen);
            Assert.Contains("listenLearnProgressText TextView \"0 %\"", screen);
            Assert.Contains("1. Quiz | 100 % | ", Run("tap showDetailsButton"));
            screen = Run("row recyclerView 1");
            Assert.Equal("LearnTypeProgressActivity", Screen(screen));
            Assert.Contains("headerText TextView \"Quiz\"", screen);
        }

        [Fact]
        public void QuizLevel()
        {
            OpenPets();
            var screen = Run("tap quizLearnButton");
            // Each question is answered by tapping the row of its translation until
            // QuizLevelActivity is left; all right answers give 100 %.
            while (Screen(screen) == "QuizLevelActivity")
                screen = Run("row quizAnswersRecyclerView " + Row(screen, "quizAnswersRecyclerView", Translate(Question(screen))));
            screen = Summary(screen, 100);
            // The answers list reaches question 12, twice the six words of the set.
            Assert.Contains("12. Pytanie: ", Run("tap showAnswersButton"));
        }

        [Fact]
        public void ListenLevel()
        {
            OpenPets();
            var screen = Run("tap listenLearnButton");
            while (Screen(screen) == "ListenLevelActivity")
            {
                // The prompt is the last "spoken: [tag] text" line, with \w+ skipping the tag; the
                // heard word is translated and its row tapped.
                var heard = Regex.Matches(screen, "spoken: \\[\\w+\\] (.*)\n").Last().Groups[1].Value;
                screen = Run("row listenAnswersRecyclerView " + Row(screen, "listenAnswersRecyclerView", Translate(heard)));
            }
            Summary(screen, 100);
        }

        [Fact]
        public void WriteLevel()
        {
            OpenPets();
            Run("tap writeLearnButton");
            // "zebra" is not in the set, so the first answer is always wrong and the correct
            // translation is shown.
            Run("type answerEditText zebra");
            var screen = Run("tap checkButton");
            Assert.Contains("correctAnswerText TextView \"" + Translate(Question(screen)) + "\"", screen);
            screen = Run("tap continueButton");
            while (Screen(screen) == "WriteLevelActivity")
            {
                Run("type answerEditText " + Translate(Question(screen)));
                screen = Run("tap checkButton");
            }
            // One wrong answer out of six: 5 / 6 ≈ 83.3, shown as 83 %.
            Summary(screen, 83);
        }

        /// <summary>Coming back from the recogniser (a pause, not a stop) must not move on past a wrong answer.</summary>
        [Fact]
        public void SpeechLevel()
        {
            OpenPets();
            var screen = Run("tap speechLearnButton");
            var question = Question(screen);
            Run("tap speechButton");
            screen = Run("speak zebra");
            // After the recogniser returns, the same question must still be on screen with the
            // correct answer shown.
            Assert.Contains("questionText TextView \"" + question + "\"", screen);
            Assert.Contains("correctAnswerText TextView \"" + Translate(question) + "\"", screen);
            screen = Run("tap continueButton");
            while (Screen(screen) == "SpeechLevelActivity")
            {
                Run("tap speechButton");
                screen = Run("speak " + Translate(Question(screen)));
            }
            // As in WriteLevel, one miss in six gives 83 %.
            Summary(screen, 83);
        }

        [Fact]
        public void Favourites()
        {
            SignIn();
            Run("menu nav_learn");
            Run("tap startLearnButton");
            // Row 1 twice opens the first category's first set; the favourite toggle sits in the
            // quiz screen's menu.
            Run("row recyclerView 1");
            Run("row recyclerView 1");
            Run("tap quizLearnButton");
            Assert.Contains("toast: Dodano do ulubionych", Run("menu menuFavoriteToggle"));
            // Five backs return from the quiz to MainActivity, where the favourites menu is.
            for (var i = 0; i < 5; i++)
                Run("back");
            var screen = Run("menu nav_favorites");
            Assert.Contains(". Owoce | Liczba słówek: 6", screen);
            // Holding the pets row opens its menu; the removal needs confirming, after which the
            // row is gone.
            Run("hold recyclerView " + Row(screen, "recyclerView", "Zwierzęta domowe | Liczba słówek: 6"));
            Run("dialog Usuń z ulubionych");
            screen = Run("dialog Potwierdź");
            Assert.Contains("toast: Usunięto", screen);
            Assert.DoesNotContain("Zwierzęta domowe", screen);
            // Row 1 is now a remaining favourite, and opening it leads to LearnTypeActivity.
            Run("hold recyclerView 1");
            Assert.Equal("LearnTypeActivity", Screen(Run("dialog Otwórz")));
        }

        /// <summary>Also issue 8: the first "load more" must bring the second page, not the first again.</summary>
        [Fact]
        public async Task UserSets()
        {
            SignIn();
            // Twenty empty sets with fresh ids are uploaded as the tester's own, enough to fill
            // the first page of the list.
            var many = Enumerable.Range(1, 20).Select(i => new SetDTO { Id = Guid.NewGuid(), Name = "Zestaw " + i, CreatedDate = DateTime.UtcNow, Words = new List<WordDTO>() });
            Assert.Equal(Result.Success, await TestApp.Get<IAccountService>().UpdateUserData(new UpdateModel { Sets = many.ToList() }));
            Run("menu nav_learn");
            var screen = Run("tap startSetsButton");
            Assert.Contains("20. Zestaw ", screen);
            Assert.DoesNotContain("Pogoda", screen);
            screen = Run("scroll recyclerView");
            // One scroll appends the next page, where the public "Pogoda" is row 22 and nothing
            // follows it.
            Assert.Contains("22. Pogoda | marek99 | ", screen);
            Assert.DoesNotContain("23. ", screen);

            // Typing into the search action replaces the list with results; the single match opens
            // to a quiz drawn from its weather words.
            screen = Run("type action_search pogo");
            Assert.Contains("headerText TextView \"Wyniki wyszukiwania\"", screen);
            Assert.Contains("1. Pogoda | marek99", screen);
            Run("row recyclerView 1");
            screen = Run("tap quizLearnButton");
            Assert.Equal("QuizLevelActivity", Screen(screen));
            Assert.Contains(Question(screen), "deszcz rain śnieg snow słońce sun wiatr wind chmura cloud".Split(' '));
        }

        [Fact]
        public void OwnSets()
        {
            SignIn();
            Run("menu nav_learn");
            Run("tap startOwnSetsButton");
            // The seeded own set holds five words.
            Assert.Contains("1. Moje słówka | Liczba słówek: 5", Run("row recyclerView 1"));
            Run("back");
            Run("tap addFolderButton");
            Run("type input_popup Podróże");
            // A new folder starts with no sets.
            Assert.Contains("1. Podróże | Liczba zestawów: 0", Run("tap button_popup_confirm"));
            Run("tap addSetButton");
            Run("type setNameEditText Wakacje");
            // Without VIP, ticking the private box is refused with a toast.
            Assert.Contains("toast: Tworzyć zestawy prywatne mogą tylko użytkownicy posiadający pakiet VIP.", Run("tap privateCheckBox"));
            // Row 3 of the folder picker selects the new folder.
            var screen = Run("row autoCompleteTextView 3");
            Assert.Contains("autoCompleteTextView AutoCompleteTextView \"Podróże\"", screen);
            var words = new[] { "morze", "sea", "plaża", "beach", "słońce", "sun", "hotel", "hotel", "walizka", "suitcase" };
            // Words are Polish/English pairs, so i steps by two; five pairs end at row 5, shown
            // English first.
            for (var i = 0; i < words.Length; i += 2)
            {
                Run("tap showWordViewButton");
                Run("type polishWordEditText " + words[i]);
                Run("type englishWordEditText " + words[i + 1]);
                screen = Run("tap addWordButton");
            }
            Assert.Contains("5. suitcase | walizka", screen);
            // Saving adds the set to the folder, whose count goes to 1.
            screen = Run("tap saveButton");
            Assert.Contains("toast: Zestaw został dodany", screen);
            Assert.Contains("1. Podróże | Liczba zestawów: 1", screen);
            Assert.Contains("1. Wakacje | Liczba słówek: 5", Run("row recyclerView 1"));
            Run("row recyclerView 1");
            // The quiz's first question must be one of the typed words.
            Assert.Contains(Question(Run("tap quizLearnButton")), words);
            Run("back");
            Run("back");
            // Holding the set and confirming deletion leaves the folder with no sets.
            Run("hold recyclerView 1");
            Run("dialog Usuń");
            screen = Run("dialog Usuń zestaw");
            Assert.Contains("toast: Zestaw został usunięty", screen);
            Assert.Contains("noSetsText TextView \"Brak zestawów\"", screen);
        }
    }
}
