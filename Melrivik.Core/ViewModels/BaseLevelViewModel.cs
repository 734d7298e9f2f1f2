/*
 * A base view model for quiz levels that runs a one-second level clock, tracks per-question
 * progress, builds five answer buttons for the current word, and at the end scores the level,
 * updates the user and navigates to a summary. Subclasses set QuestionModel, levelWords,
 * ProgressItems and LevelResult before calling GenerateAnswers, RefreshProgress or
 * ShowLevelSummary. The navigation listener is attached in ViewCreated and removed in ViewDestroy,
 * where the timer is also disposed. When the summary or level-up screen is opened, this view model
 * closes itself.
 */
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.ViewModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Timers;

namespace Melrivik.Core.ViewModels
{
    public class BaseLevelViewModel : BaseViewModel
    {
        protected int levelSeconds;
        /// <summary>
        /// Each word of the level maps to whether it was answered correctly, and ShowLevelSummary
        /// counts the true entries.
        /// </summary>
        protected Dictionary<WordModel, bool> levelWords;
        protected Timer levelTimer;
        private MvxObservableCollection<ProgressItem> _progressItems;
        private string _question;
        private string _timeText;

        public WordModel QuestionModel { get; set; }
        public bool CanSpeak { get; set; } = true;
        public LevelResultModel LevelResult { get; set; }
        public EventHandler SetNextQuestionEvent { get; set; }
        public EventHandler<IsCorrectEventArgs> ProcessResponseEvent { get; set; }

        public int QuestionIndex { get; set; }
        public string CurrentAnswer { get; set; }

        public List<WordDTO> Words { get; set; }

        public BaseLevelViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
            TimeText = "00:00";
            // The timer starts disabled, and each tick adds one second to levelSeconds.
            levelTimer = new Timer(1000) { Enabled = false };
            levelTimer.Elapsed += Timer_Elapsed;
        }

        public override void ViewCreated()
        {
            base.ViewCreated();
            NavigationService.WillNavigate += NavigationService_WillNavigate;
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            levelTimer.Dispose();
            NavigationService.WillNavigate -= NavigationService_WillNavigate;
            base.ViewDestroy(viewFinishing);
        }

        public void RefreshProgress(bool isCorrect)
        {
            // Calls beyond the last progress item are ignored, so QuestionIndex stops at
            // ProgressItems.Count.
            if (QuestionIndex < ProgressItems.Count)
            {
                ProgressItems[QuestionIndex].UpdateIcon(isCorrect, Question, CurrentAnswer);

                QuestionIndex++;
            }
        }        

        /// <summary>
        /// The answer set needs at least four other words in levelWords with the same IsOpposite as
        /// the question, otherwise restWords.First() throws once it runs out.
        /// </summary>
        protected List<AnswerButtonModel> GenerateAnswers()
        {
            var answers = new List<WordModel>() 
            {
                new WordModel
                {
                    Id = QuestionModel.Id,
                    IsOpposite = QuestionModel.IsOpposite,
                    EnglishValue = QuestionModel.EnglishValue,
                    PolishValue = QuestionModel.PolishValue
                }
            };

            // Distractors come only from the same translation direction and never share the
            // question's Id, and shuffling picks a random set each call.
            var restWords = levelWords.Keys.Where(x => x.IsOpposite == QuestionModel.IsOpposite && x.Id != answers.First().Id).ToList();
            restWords.Shuffle();

            while (answers.Count < 5)
            {
                // A distractor is preferred if its shown value differs from the question's: Polish
                // for normal words, English for opposite ones; the first remaining word is used
                // only when none differs.
                var answer = !QuestionModel.IsOpposite 
                        ? restWords.FirstOrDefault(x => x.PolishValue != QuestionModel.PolishValue) 
                        : restWords.FirstOrDefault(x => x.EnglishValue != QuestionModel.EnglishValue);

                if (answer == null)
                {
                    answer = restWords.First();
                }

                answers.Add(answer);
                restWords.Remove(answer);
            }

            // A button counts as correct when its Polish or English value matches the question's,
            // compared after RemovePolishChars.
            var correctAnswers = answers.Where(x => x.PolishValue.RemovePolishChars() == QuestionModel.PolishValue.RemovePolishChars() ||
                                                    x.EnglishValue.RemovePolishChars() == QuestionModel.EnglishValue.RemovePolishChars()).ToList();

            // Any remaining option whose Polish text equals that of a correct one is also marked
            // correct, so two buttons with the same label never disagree.
            foreach(var answer in answers.Where(x => !correctAnswers.Contains(x)))
            {
                if (correctAnswers.Any(x => x.PolishValue.RemovePolishChars() == answer.PolishValue.RemovePolishChars()))
                {
                    correctAnswers.Add(answer);
                }
            }

            answers.Shuffle();

            // Every button shows the Polish value, whatever the direction.
            return answers.Select(x => new AnswerButtonModel(x.PolishValue, correctAnswers.Contains(x), SettingsService.IsNightMode)).ToList();
        }

        protected bool isButtonsEnabled = true;        

        protected virtual async Task ShowLevelSummary()
        {
            // Buttons are disabled and the clock stopped first, so the recorded time and answers
            // cannot change while results are saved.
            isButtonsEnabled = false;
            levelTimer.Stop();

            LevelResult.LevelTime = TimeSpan.FromSeconds(levelSeconds);
            LevelResult.CorrectAnswers = levelWords.Where(x => x.Value == true).Count();
            LevelResult.IncorrectAnswers = levelWords.Count - LevelResult.CorrectAnswers;
            LevelResult.SerializedProgress = JsonConvert.SerializeObject(ProgressItems);
            // Scores must be set here before GetExperience reads them below.
            LevelResult.Scores = Helpers.GetLevelScores(LevelResult.CorrectAnswers, LevelResult.IncorrectAnswers, (int)LevelResult.LevelTime.TotalSeconds, LevelResult.LearnType);
            
            userService.User.Experience += GetExperience(LevelResult.Scores);
            userService.User.NeedSyncUserData = true;

            await userService.UpdateUser();

            //Level up
            if (userService.User.Level < Helpers.GetCurrentLevel(userService.User.Experience))
            {
                // Level rises by only one per finished level, even if the experience would allow
                // more.
                userService.User.Level++;
                userService.User.NeedSyncUserData = true;
                await userService.UpdateUser();

                await NavigationService.Navigate<LevelUpViewModel, LevelResultModel>(LevelResult);
                return;
            }

            await NavigationService.Navigate<LevelSummaryViewModel, LevelResultModel>(LevelResult);
        }

        private void NavigationService_WillNavigate(object sender, MvvmCross.Navigation.EventArguments.IMvxNavigateEventArgs e)
        {
            if (e.ViewModel is LevelUpViewModel || e.ViewModel is LevelSummaryViewModel)
            {
                // Closing this level here means that when the summary or level-up screen is
                // opened, this level is closed.
                NavigationService.Close(this);
            }
        }        

        protected void RestartDuelTimer()
        {
            levelTimer.Stop();
            levelTimer.Enabled = false;

            // Five seconds are set, and each timer tick then counts up from there.
            levelSeconds = 5;

            TimeText = Helpers.GetTimeText(levelSeconds);
        }

        private long GetExperience(long scores)
        {
            double exp = scores;

            if (userService.User.VipExpiredDate >= DateTime.UtcNow)
            {
                // An active VIP date adds half again before truncation, for example 125 scores
                // give 187.5 and then 187 experience.
                exp += exp * 0.5;
            }

            return (long)exp;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, so TimeText is set off the UI thread.
            var seconds = ++levelSeconds;
            TimeText = Helpers.GetTimeText(seconds);
        }

        public MvxObservableCollection<ProgressItem> ProgressItems
        {
            get { return _progressItems; }
            set { SetProperty(ref _progressItems, value); }
        }

        public string Question
        {
            get { return _question; }
            set { SetProperty(ref _question, value); }
        }

        public string TimeText
        {
            get { return _timeText; }
            set { SetProperty(ref _timeText, value); }
        }
    }
}
