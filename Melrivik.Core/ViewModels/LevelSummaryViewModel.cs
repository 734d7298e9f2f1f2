/*
 * Shows the end-of-level summary and settles its rewards. Prepare takes the finished
 * LevelResultModel, fills the bound texts, works out the percentage, credits coins to the current
 * user through userService and rebuilds the per-question answers list from JSON. It then stores
 * the result in the background through levelResultRepository and publishes RefreshProgressMessage
 * if the add succeeds. ContinueCommand closes the screen, and ShowDetailsCommand toggles the
 * answers list together with its arrow icon.
 */
using static Melrivik.Core.Constants;
using static Melrivik.Core.Helpers;
using Melrivik.Data;
using Melrivik.Data.Models;
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.ViewModels;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Repository;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Melrivik.Data.Models.Entities;
using Microsoft.Extensions.Logging;

namespace Melrivik.Core.ViewModels
{
    public class LevelSummaryViewModel : BaseViewModel, IMvxViewModel<LevelResultModel>
    {
        public LevelResultModel LevelResult { get; private set; }
        private IMvxAsyncCommand _continueCommand;
        private IMvxCommand _showDetailsCommand;
        private string _setName;
        private string _progressValue;
        private string _scoresText;
        private string _timeText;
        private string _setNameText;
        private string _icon;
        private bool _isAnswersVisible;
        /// <summary>
        /// Per-question progress of the finished level, rebuilt in Prepare from the JSON in
        /// LevelResult.SerializedProgress.
        /// </summary>
        private MvxObservableCollection<ProgressItem> _answers;
        private string _coinsText;

        public int Scores { get; set; }
        public double PercentageResult { get; set; }

        public LevelSummaryViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
        }

        public void Prepare(LevelResultModel parameter)
        {
            LevelResult = parameter;
            SetName = LevelResult.SetName;
            Scores = LevelResult.Scores;
            // Only the Minutes and Seconds parts of the TimeSpan are printed, so a time of 1:02:05
            // shows as 02:05.
            TimeText = $"Czas: {LevelResult.LevelTime.Minutes:00}:{LevelResult.LevelTime.Seconds:00}";
            // The double division keeps the fraction, e.g. 7 correct and 3 incorrect give 70.0;
            // with no answers at all, 0/0 yields NaN instead of throwing.
            PercentageResult = ((double)LevelResult.CorrectAnswers / ((double)LevelResult.CorrectAnswers + (double)LevelResult.IncorrectAnswers)) * 100;
            // Coins are credited inside Prepare, so each call to Prepare adds them to the user's
            // balance again.
            UpdateCoins(LevelResult.CorrectAnswers, LevelResult.LearnType);
            Answers = new MvxObservableCollection<ProgressItem>(JsonConvert.DeserializeObject<List<ProgressItem>>(LevelResult.SerializedProgress));

            // Prepare does not await this thread-pool task, so it returns before the repository
            // add finishes. The refresh message is sent only when Add returns true.
            Task.Run(async () =>
            {
                if (await levelResultRepository.Add(new LevelResultEntity(LevelResult, userService.UserId)))
                {
                    messenger.Publish(new RefreshProgressMessage(this));
                }
            });
        }

        /// <summary>
        /// The rate per correct answer depends on the learning mode and rises from Quiz to Speech.
        /// A mode with no case leaves coins at 0 and shows "+ 0".
        /// </summary>
        private void UpdateCoins(int correctAnswers, LearnType learnType)
        {
            double coins = 0;
            switch (learnType)
            {
                case LearnType.Quiz:
                    coins = correctAnswers * 1.3;
                    break;
                case LearnType.Listen:
                    coins = correctAnswers * 1.9;
                    break;
                case LearnType.Write:
                    coins = correctAnswers * 2.4;
                    break;
                case LearnType.Speech:
                    coins = correctAnswers * 2.9;
                    break;
            }

            // An active VIP date adds 25%. For example, 10 correct in Write give 24, then 30; 7
            // correct in Quiz give 9.1, then 11.375.
            if(userService.User.VipExpiredDate >= DateTime.UtcNow)
            {
                coins += coins * 0.25;
            }

            // The long cast drops the fraction, so 11.375 is shown and credited as 11. The text
            // and the balance use the same truncated amount.
            CoinsText = $"+ {((long)coins)}";
            userService.User.Coins += ((long)coins);
            // The user is marked as changed before UpdateUser is called.
            userService.User.NeedSyncUserData = true;
            userService.UpdateUser();
        }

        public IMvxAsyncCommand ContinueCommand =>
        _continueCommand ??= new MvxAsyncCommand(async () =>
        {
            await ProcessIsBusy(async () => await NavigationService.Close(this));
        });

        public IMvxCommand ShowDetailsCommand =>
        _showDetailsCommand ??= new MvxCommand(() =>
        {
            // Each tap flips visibility and keeps the arrow in step: up while the answers show,
            // down while they are hidden.
            IsAnswersVisible = !IsAnswersVisible;
            Icon = IsAnswersVisible ? "ic_arrow_up" : "ic_arrow_down";

        });

        public string SetName
        {
            get => _setName;
            set => SetProperty(ref _setName, value);
        }

        public string ProgressValue
        {
            get => _progressValue;
            set => SetProperty(ref _progressValue, value);
        }

        public string ScoresText
        {
            get => _scoresText;
            set => SetProperty(ref _scoresText, value);
        }

        public string TimeText
        {
            get => _timeText;
            set => SetProperty(ref _timeText, value);
        }

        public string SetNameText
        {
            get => _setNameText;
            set => SetProperty(ref _setNameText, value);
        }

        public string Icon
        {
            get
            {
                // Until an icon is set, the getter falls back to the down arrow, which matches the
                // answers starting hidden.
                if (string.IsNullOrEmpty(this._icon))
                {
                    _icon = "ic_arrow_down";
                }

                return this._icon;
            }
            set => this.SetProperty(ref this._icon, value);
        }

        public bool IsAnswersVisible
        {
            get => _isAnswersVisible;
            set => SetProperty(ref _isAnswersVisible, value);
        }

        public MvxObservableCollection<ProgressItem> Answers
        {
            get => _answers;
            set => SetProperty(ref _answers, value);
        }

        public string CoinsText
        {
            get => _coinsText;
            set => SetProperty(ref _coinsText, value);
        }
    }
}
