/*
 * Turns a learner's raw numbers into game values and display text. Experience thresholds come from
 * a cubic formula and are cached for levels 1 to 1000 in ExperienceTable, which both
 * GetCurrentLevel and GetProgress read; GetExperienceToNextLevel evaluates the same formula
 * directly. Lesson scores combine answer counts, average answer time and a learn-type multiplier.
 * GetLevelWords turns word lists into shuffled quiz entries, each word also reversed. The
 * remaining methods map positions, achievements and skin values to Polish labels, resource names
 * and hex colors.
 */
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.Entities;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Net.Mail;

namespace Melrivik.Core
{
    public class Helpers
    {
        /// <summary>
        /// Runs in 33 steps from red to green. Green rises by 16 from 0 to 255 at full red,
        /// reaching yellow at index 16, and then red falls by 16 to 0, ending at pure green at
        /// index 32.
        /// </summary>
        public static readonly List<Color> progressColors = new List<Color>
        {
            Color.FromArgb (255, 0, 0),
            Color.FromArgb (255, 16, 0),
            Color.FromArgb (255, 32, 0),
            Color.FromArgb (255, 48, 0),
            Color.FromArgb (255, 64, 0),
            Color.FromArgb (255, 80, 0),
            Color.FromArgb (255, 96, 0),
            Color.FromArgb (255, 112, 0),
            Color.FromArgb (255, 128, 0),
            Color.FromArgb (255, 144, 0),
            Color.FromArgb (255, 160, 0),
            Color.FromArgb (255, 176, 0),
            Color.FromArgb (255, 192, 0),
            Color.FromArgb (255, 208, 0),
            Color.FromArgb (255, 224, 0),
            Color.FromArgb (255, 240, 0),
            Color.FromArgb (255, 255, 0),
            Color.FromArgb (240, 255, 0),
            Color.FromArgb (224, 255, 0),
            Color.FromArgb (208, 255, 0),
            Color.FromArgb (192, 255, 0),
            Color.FromArgb (176, 255, 0),
            Color.FromArgb (160, 255, 0),
            Color.FromArgb (144, 255, 0),
            Color.FromArgb (128, 255, 0),
            Color.FromArgb (112, 255, 0),
            Color.FromArgb (96, 255, 0),
            Color.FromArgb (80, 255, 0),
            Color.FromArgb (64, 255, 0),
            Color.FromArgb (48, 255, 0),
            Color.FromArgb (32, 255, 0),
            Color.FromArgb (16, 255, 0),
            Color.FromArgb (0, 255, 0)
        };

        private static Dictionary<int, long> _experienceTable;
        public static Dictionary<int, long> ExperienceTable
        {
            get
            {
                // The table is built on the first read and kept for the life of the process, so
                // later reads return the same dictionary.
                if (_experienceTable == null)
                {
                    _experienceTable = new Dictionary<int, long>();

                    for (int i = 1; i <= 1000; i++)
                    {
                        // The threshold for level i is (i³ − 6i² + 17i − 12) / 0.06, rounded:
                        // level 1 needs 0, level 2 needs 100, level 3 needs 200, level 4 needs 400
                        // and level 10 needs 9300. Rounding absorbs floating-point error from 1 /
                        // 0.06. The cubic's slope is always positive, so thresholds strictly
                        // increase.
                        _experienceTable.Add(i, (long)Math.Round(1 / 0.06 * (Math.Pow(i, 3) - (6 * (Math.Pow(i, 2))) + (17 * i) - 12)));
                    }
                }

                return _experienceTable;
            }
        }

        public static long GetExperienceToNextLevel(int currentLevel, long currentExperience)
        {
            int nextLevel = currentLevel + 1;
            // Uses the same formula as ExperienceTable but computes it directly, so it also works
            // past level 1000. At level 2 with 150 experience, the result is 200 − 150 = 50. The
            // result goes negative once experience already exceeds the next threshold.
            return (long)Math.Round(1 / 0.06 * (Math.Pow(nextLevel, 3) - (6 * (Math.Pow(nextLevel, 2))) + (17 * nextLevel) - 12)) - currentExperience;
        }

        public static int GetCurrentLevel(long experience)
        {
            // Picks the highest threshold the experience has reached, so 450 gives 400. Negative
            // experience matches nothing, and FirstOrDefault then returns 0, which is level 1's
            // threshold, so the result is still level 1. The reverse lookup on the next line is
            // unambiguous only because thresholds strictly increase.
            long levelExperience = ExperienceTable.Values.OrderByDescending(x => x).FirstOrDefault(x => experience >= x);
            return ExperienceTable.FirstOrDefault(x => x.Value == levelExperience).Key;
        }

        public static int GetLevelScores(int correctAnswers, int incorrectAnswers, int levelTime, LearnType learnType)
        {
            double learnTypeValue = GetLearnTypeValue(learnType);
            // Both operands are int, so the division truncates before conversion: 7 seconds over 2
            // answers gives 3, not 3.5. Zero total answers throws DivideByZeroException.
            double averageTime = levelTime / (correctAnswers + incorrectAnswers);
            double positiveScores = GetLevelTimeValue(correctAnswers, averageTime, true);
            double negativeScores = GetLevelTimeValue(incorrectAnswers, averageTime, false);

            // Take 8 correct, 2 incorrect, 40 seconds and EAbsolutnyPoczatek. The average of 4
            // falls in the middle band, so the score is 1 × (8 × 1.5) − 2 × 1.3 = 9.4, truncated
            // to 9.
            int scores = (int)((learnTypeValue * positiveScores) - negativeScores);

            if (scores < 0)
            {
                return 0;
            }
            else
            {
                return scores;
            }
        }

        private static double GetLearnTypeValue(LearnType learnType)
        {
            // Any learn type not listed here counts as a multiplier of 1.
            switch (learnType)
            {
                case LearnType.EAbsolutnyPoczatek:
                    return 1;
                case LearnType.EPoczatek:
                    return 1.3;
                case LearnType.EAmbitny:
                    return 1.8;
                case LearnType.EZaawansowany:
                    return 2;
                default:
                    return 1;
            }
        }

        private static double GetLevelTimeValue(int answersCount, double averageTime, bool isCorrectAnswers)
        {
            // There are three average-time bands: up to 3 seconds, above 3 up to 5, and above 5.
            // Correct answers earn 2, 1.5 and 1 each, and incorrect ones cost 1, 1.3 and 1.5, so
            // speed helps and slowness hurts.
            if (averageTime <= 3)
            {
                return answersCount * (isCorrectAnswers ? 2 : 1);
            }
            else if (averageTime > 3 && averageTime <= 5)
            {
                return answersCount * (isCorrectAnswers ? 1.5 : 1.3);
            }
            else
            {
                return answersCount * (isCorrectAnswers ? 1 : 1.5);
            }
        }

        public static bool IsEmailCorrect(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                // Input is accepted only when the parsed address equals the whole text, so input
                // carrying a display name fails. Null or unparsable input throws inside
                // MailAddress and ends up as false.
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        public static int GetProgress(long experience)
        {
            int currentLevel = GetCurrentLevel(experience);
            var fromExperience = ExperienceTable[currentLevel];
            var toExperience = ExperienceTable[currentLevel + 1];
            var currentLevelExperience = toExperience - fromExperience;
            // Gives the truncated percent of the way through the current level. 450 experience is
            // level 4 (400), and level 5 starts at 800, so 50 / 400 × 100 = 12.5, returned as 12.
            // At level 1000, looking up level 1001 throws KeyNotFoundException.
            return (int)((double)(experience - fromExperience) / (double)currentLevelExperience * 100);
        }

        public static Dictionary<WordModel, bool> GetLevelWords(List<WordEntity> words, bool setOpposite = true)
        {
            var dict = new Dictionary<WordModel, bool>();
            var oppositeWords = new List<WordModel>();

            // Using Guid.NewGuid as a sort key gives a random order, and each entry is a new
            // WordModel copying the word's values.
            var orderedWords = words.OrderBy(x => Guid.NewGuid()).Select(x => new WordModel { Id = x.Id, EnglishValue = x.EnglishValue, PolishValue = x.PolishValue }).ToList();

            if (setOpposite)
            {
                // Builds a reversed copy of every word, with the two values swapped and IsOpposite
                // set, in its own independent random order.
                oppositeWords = words.OrderBy(x => Guid.NewGuid()).Select(x => new WordModel { Id = x.Id, EnglishValue = x.PolishValue, PolishValue = x.EnglishValue, IsOpposite = true }).ToList();
            }

            for (int i = 0; i < orderedWords.Count; i++)
            {
                // Entries are added in pairs, the i-th forward word and then the i-th reversed
                // word, and every value starts as false.
                dict.Add(orderedWords[i], false);

                if (setOpposite)
                {
                    dict.Add(oppositeWords[i], false);
                }
            }

            // Entries with a null or empty value on either side are dropped, in both directions.
            return dict.Where(x => !string.IsNullOrEmpty(x.Key.EnglishValue) && !string.IsNullOrEmpty(x.Key.PolishValue)).ToDictionary(x => x.Key, y => y.Value);
        }

        /// <summary>
        /// Follows the same logic as the WordEntity overload but takes WordDTO, so a change to one
        /// belongs in both.
        /// </summary>
        public static Dictionary<WordModel, bool> GetLevelWords(List<WordDTO> words, bool setOpposite = true)
        {
            var dict = new Dictionary<WordModel, bool>();
            var oppositeWords = new List<WordModel>();

            var orderedWords = words.OrderBy(x => Guid.NewGuid()).Select(x => new WordModel { Id = x.Id, EnglishValue = x.EnglishValue, PolishValue = x.PolishValue }).ToList();

            if (setOpposite)
            {
                oppositeWords = words.OrderBy(x => Guid.NewGuid()).Select(x => new WordModel { Id = x.Id, EnglishValue = x.PolishValue, PolishValue = x.EnglishValue, IsOpposite = true }).ToList();
            }

            for (int i = 0; i < orderedWords.Count; i++)
            {
                dict.Add(orderedWords[i], false);

                if (setOpposite)
                {
                    dict.Add(oppositeWords[i], false);
                }
            }

            return dict.Where(x => !string.IsNullOrEmpty(x.Key.EnglishValue) && !string.IsNullOrEmpty(x.Key.PolishValue)).ToDictionary(x => x.Key, y => y.Value);
        }

        public static string GetTimeText(long seconds)
        {
            var time = TimeSpan.FromSeconds(seconds);
            // Only the minutes and seconds parts are shown, so hours are dropped: 3725 seconds (1
            // h 2 min 5 s) prints "02:05".
            return $"{time.Minutes:00}:{time.Seconds:00}";
        }

        public static string GetHexagonImageByPosition(int position)
        {
            // Positions 1, 2 and 3 each get their own image name, and every other position,
            // including 0 and negatives, gets the default.
            if (position == 1)
            {
                return "hexa_gold";
            }
            else if (position == 2)
            {
                return "hexa_silver";
            }
            else if (position == 3)
            {
                return "hexa_brown";
            }
            else
            {
                return "hexa_default";
            }
        }

        public static string GetAchievementName(AchievementType achievementType, int level)
        {
                switch (achievementType)
                {
                    case AchievementType.CompletedLessons50:
                        return $"{level}. Nauki z wynikiem 50%";
                    case AchievementType.CompletedLessons75:
                        return $"{level}. Nauki z wynikiem 75%";
                    case AchievementType.CompletedLessons100:
                        return $"{level}. Nauki z wynikiem 100%";
                    case AchievementType.RankPosition:
                        // For RankPosition the level is inverted: level 2 shows rank 2, level 1
                        // shows rank 3, and every other level, 3 included, shows rank 1.
                        // GetAchievementDescription uses the same mapping, so the two must change
                        // together.
                        switch (level)
                        {
                            case 2: return $"2. Pozycja w rankingu";
                            case 1: return $"3. Pozycja w rankingu";
                            default: return $"1. Pozycja w rankingu";
                        }
                    default:
                        return string.Empty;
                }
        }

        public static string GetAchievementDescription(AchievementType achievementType, int level)
        {
            string result = string.Empty;

            if(achievementType == AchievementType.CompletedLessons50 || achievementType == AchievementType.CompletedLessons75 || achievementType == AchievementType.CompletedLessons100)
            {
                string achievementText = string.Empty;
                string levelNumber = string.Empty;

                switch (achievementType)
                {
                    case AchievementType.CompletedLessons50:
                        achievementText = "50%";
                        break;
                    case AchievementType.CompletedLessons75:
                        achievementText = "75%";
                        break;
                    case AchievementType.CompletedLessons100:
                        achievementText = "100%";
                        break;
                }

                // Levels 1 to 3 require 100, 500 and 2000 lessons, and any other level leaves the
                // count empty in the sentence. Achievement types not handled in this method return
                // an empty string.
                switch (level)
                {
                    case 1:
                        levelNumber = "100";
                        break;
                    case 2:
                        levelNumber = "500";
                        break;
                    case 3:
                        levelNumber = "2000";
                        break;
                }

                result = $"Aby odblokować to osiągnięcie ukończ {levelNumber} nauk z wynikiem {achievementText}.";
            }
            else if (achievementType == AchievementType.RankPosition)
            {
                switch (level)
                {
                    case 2: result = $"Zdobądź 2 pozycję w rankingu.";
                        break;
                    case 1: result = $"Zdobądź 3 pozycję w rankingu.";
                        break;
                    default: result = $"Zdobądź 1 pozycję w rankingu.";
                        break;
                }
            }

            return result;
        }

        public static string GetAchievementIcon(AchievementType achievementType, int level)
        {
            // Icon names follow the pattern achievement_lv_{level}_{suffix}, so CompletedLessons75
            // at level 2 gives "achievement_lv_2_75". Unknown types return an empty string.
            switch (achievementType)
            {
                case AchievementType.CompletedLessons50:
                    return $"achievement_lv_{level}_50";
                case AchievementType.CompletedLessons75:
                    return $"achievement_lv_{level}_75";
                case AchievementType.CompletedLessons100:
                    return $"achievement_lv_{level}_100";
                case AchievementType.RankPosition:
                    return $"achievement_lv_{level}_top";
                default:
                    return string.Empty;
            }
        }

        public static string GetSkinColor(string skinValue)
        {
            // Known skin names map to fixed hex colors, and any other value, null included,
            // returns an empty string.
            switch (skinValue)
            {
                case "skin_tanned":
                    return "#653D1A";
                case "skin_yellow":
                    return "#635425";
                case "skin_light":
                    return "#665848";
                case "skin_medium":
                    return "#5F4A37";
                case "skin_brown":
                    return "#533824";
                case "skin_dark_brown":
                    return "#341C0C";
                case "skin_black":
                    return "#1D1410";
                default:
                    return string.Empty;
            }
        }
    }
}
