/*
 * Loads the current user's level results for a chosen period and turns them into one statistics
 * row per learning type, plus a heading, for the view to bind to. Initialize shows the daily
 * period first, and SetStatistics can be called again to switch periods. Each call fetches the
 * results once, then runs four aggregate helpers over that same list for every row. Each helper
 * filters by LearnType in the same way. The repository, user and loader services used here are
 * inherited fields, since this class does not declare them.
 */
using Melrivik.Data.Models.Entities;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melrivik.Core.ViewModels
{
    public class StatisticsViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for the rows. SetStatistics replaces the whole collection on each call
        /// instead of clearing it, so the setter's change notification tells bindings to pick up
        /// the new instance.
        /// </summary>
        private MvxObservableCollection<StatisticsModel> _statistics;
        public MvxObservableCollection<StatisticsModel> Statistics 
        {
            get => _statistics;
            set => SetProperty(ref _statistics, value);  
        }

        /// <summary>
        /// Heading for the period being shown. It is assigned only after all rows are built.
        /// </summary>
        private string _statisticsText;
        public string StatisticsText
        {
            get => _statisticsText;
            set => SetProperty(ref _statisticsText, value);
        }

        public StatisticsViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {

        }

        /// <summary>
        /// Awaits base initialization before loading, then uses the daily period as the default
        /// view.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            await SetStatistics(StatisticType.Daily);
        }

        /// <summary>
        /// Navigation to the calendar screen runs through the base class's ProcessIsBusy wrapper.
        /// </summary>
        public async Task ShowCalendar()
        {
            await ProcessIsBusy(async () =>
            {
                await NavigationService.Navigate<StatisticsCalendarViewModel>();
            });
        }

        /// <summary>
        /// Fetches results for the period, then builds rows from that single list. For example, two
        /// quiz results with 3 and 5 correct answers and one writing result with 2 give the Quiz
        /// row 8, the Write row 2 and the AllLearn row 10.
        /// </summary>
        public async Task SetStatistics(StatisticType statisticType)
        {
            // Starts as an empty list, so a period value matched by no case yields rows of zeros
            // and "-" study times.
            var data = new List<LevelResultEntity>();
            loaderService.ShowLoader("Pobieranie statystyk...");

            switch (statisticType)
            {
                // Daily passes one date. Weekly and Monthly pass a range from seven days or one
                // month before today up to today.
                case StatisticType.Daily:
                    data = await levelResultRepository.GetByDate(DateTime.Today, userService.UserId);
                    break;
                case StatisticType.Weekly:
                    data = await levelResultRepository.GetByDate(DateTime.Today.AddDays(-7), DateTime.Today, userService.UserId);
                    break;
                case StatisticType.Monthly:
                    data = await levelResultRepository.GetByDate(DateTime.Today.AddMonths(-1), DateTime.Today, userService.UserId);
                    break;
                case StatisticType.All:
                    data = await levelResultRepository.GetAll(userService.UserId);
                    break;
            }

            // The new collection is assigned before the rows are added. The adds still reach the
            // view through the collection's own change events.
            Statistics = new MvxObservableCollection<StatisticsModel>();
            // Produces one row per StatisticLearnType value, in ascending order of underlying
            // value, including the AllLearn totals row.
            foreach (StatisticLearnType statValue in Enum.GetValues(typeof(StatisticLearnType)))
            {
                Statistics.Add(new StatisticsModel()
                {
                    Name = GetStatisticLearnTypeName(statValue),
                    CorrectAnswersValue = GetCorrectAnswers(statValue, data),
                    IncorrectAnswersValue = GetIncorrectAnswers(statValue, data),
                    CompletedStudiesValue = GetCompletedStudies(statValue, data),
                    StudyTimeValue = GetStudyTime(statValue, data)
                });
            }

            StatisticsText = GetStatisticTypeName(statisticType);

            loaderService.HideLoader();
        }

        /// <summary>
        /// Maps the period to its heading text. All and any unknown value share the fallback
        /// heading.
        /// </summary>
        private string GetStatisticTypeName(StatisticType statisticType)
        {
            switch (statisticType)
            {
                case StatisticType.Daily:
                    return "Statystyki: dziś";
                case StatisticType.Weekly:
                    return "Statystyki: w tym tygodniu";
                case StatisticType.Monthly:
                    return "Statystyki: w tym miesiącu";
                case StatisticType.All:
                default:
                    return "Statystyki: od początku";
            }
        }

        /// <summary>
        /// Maps a learning type to its row label. AllLearn and any unlisted value fall back to the
        /// totals label.
        /// </summary>
        private string GetStatisticLearnTypeName(StatisticLearnType statisticLearnType)
        {
            switch (statisticLearnType)
            {
                case StatisticLearnType.QuizLearn:
                    return "Quiz:";
                case StatisticLearnType.ListenLearn:
                    return "Nauka ze słuchu:";
                case StatisticLearnType.WriteLearn:
                    return "Nauka pisania:";
                case StatisticLearnType.SpeechLearn:
                    return "Nauka wymowy";
                case StatisticLearnType.AllLearn:
                default:
                    return "Wszystkie nauki:";
            }
        }

        /// <summary>
        /// AllLearn sums every result, and each other type sums only results with the matching
        /// LearnType. An empty list or an unmatched type gives 0.
        /// </summary>
        private int GetCorrectAnswers(StatisticLearnType type, List<LevelResultEntity> levelResults)
        {
            switch (type)
            {
                case StatisticLearnType.AllLearn:
                    return levelResults.Sum(x => x.CorrectAnswers);
                case StatisticLearnType.QuizLearn:
                    return levelResults.Where(x => x.LearnType == LearnType.Quiz).Sum(x => x.CorrectAnswers);
                case StatisticLearnType.ListenLearn:
                    return levelResults.Where(x => x.LearnType == LearnType.Listen).Sum(x => x.CorrectAnswers);
                case StatisticLearnType.WriteLearn:
                    return levelResults.Where(x => x.LearnType == LearnType.Write).Sum(x => x.CorrectAnswers);
                case StatisticLearnType.SpeechLearn:
                    return levelResults.Where(x => x.LearnType == LearnType.Speech).Sum(x => x.CorrectAnswers);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Same filtering as the correct-answer helper, summing IncorrectAnswers instead.
        /// </summary>
        private int GetIncorrectAnswers(StatisticLearnType type, List<LevelResultEntity> levelResults)
        {
            switch (type)
            {
                case StatisticLearnType.AllLearn:
                    return levelResults.Sum(x => x.IncorrectAnswers);
                case StatisticLearnType.QuizLearn:
                    return levelResults.Where(x => x.LearnType == LearnType.Quiz).Sum(x => x.IncorrectAnswers);
                case StatisticLearnType.ListenLearn:
                    return levelResults.Where(x => x.LearnType == LearnType.Listen).Sum(x => x.IncorrectAnswers);
                case StatisticLearnType.WriteLearn:
                    return levelResults.Where(x => x.LearnType == LearnType.Write).Sum(x => x.IncorrectAnswers);
                case StatisticLearnType.SpeechLearn:
                    return levelResults.Where(x => x.LearnType == LearnType.Speech).Sum(x => x.IncorrectAnswers);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Counts results, one per completed study. AllLearn uses the list's Count directly, and
        /// the other types count filtered matches.
        /// </summary>
        private int GetCompletedStudies(StatisticLearnType type, List<LevelResultEntity> levelResults)
        {
            switch (type)
            {
                case StatisticLearnType.AllLearn:
                    return levelResults.Count;
                case StatisticLearnType.QuizLearn:
                    return levelResults.Where(x => x.LearnType == LearnType.Quiz).Count();
                case StatisticLearnType.ListenLearn:
                    return levelResults.Where(x => x.LearnType == LearnType.Listen).Count();
                case StatisticLearnType.WriteLearn:
                    return levelResults.Where(x => x.LearnType == LearnType.Write).Count();
                case StatisticLearnType.SpeechLearn:
                    return levelResults.Where(x => x.LearnType == LearnType.Speech).Count();
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Sums LevelTime in seconds as a double and converts the total back to a TimeSpan. For
        /// example, 90 s plus 45 s gives 135 s, shown as "2 min 15 s". Any exception, such as
        /// FromSeconds overflowing on a huge total, returns "-".
        /// </summary>
        private string GetStudyTime(StatisticLearnType type, List<LevelResultEntity> levelResults)
        {
            try
            {
                TimeSpan time;
                switch (type)
                {
                    case StatisticLearnType.AllLearn:
                        time = TimeSpan.FromSeconds(levelResults.Sum(x => x.LevelTime.TotalSeconds));
                        break;
                    case StatisticLearnType.QuizLearn:
                        time = TimeSpan.FromSeconds(levelResults.Where(x => x.LearnType == LearnType.Quiz).Sum(x => x.LevelTime.TotalSeconds));
                        break;
                    case StatisticLearnType.ListenLearn:
                        time = TimeSpan.FromSeconds(levelResults.Where(x => x.LearnType == LearnType.Listen).Sum(x => x.LevelTime.TotalSeconds));
                        break;
                    case StatisticLearnType.WriteLearn:
                        time = TimeSpan.FromSeconds(levelResults.Where(x => x.LearnType == LearnType.Write).Sum(x => x.LevelTime.TotalSeconds));
                        break;
                    case StatisticLearnType.SpeechLearn:
                        time = TimeSpan.FromSeconds(levelResults.Where(x => x.LearnType == LearnType.Speech).Sum(x => x.LevelTime.TotalSeconds));
                        break;
                    default:
                        return "-";
                }

                // A zero total is shown as "-" because GetTimeText would return an empty string
                // for it.
                return time == TimeSpan.Zero ? "-" : GetTimeText(time);
            }
            catch
            {
                return "-";
            }
        }

        /// <summary>
        /// Appends only the nonzero days, hours, minutes and seconds, and drops milliseconds. For
        /// example, 90061 s gives "1 dni 1 h 1 min 1 s", 3600 s gives "1 h " with a trailing space,
        /// and anything under a second gives "".
        /// </summary>
        private string GetTimeText(TimeSpan time)
        {
            string timeText = "";

            if (time.Days > 0)
            {
                timeText += $"{time.Days} dni ";
            }

            if (time.Hours > 0)
            {
                timeText += $"{time.Hours} h ";
            }

            if (time.Minutes > 0)
            {
                timeText += $"{time.Minutes} min ";
            }

            if (time.Seconds > 0)
            {
                timeText += $"{time.Seconds} s";
            }

            return timeText;
        }
    }
}
