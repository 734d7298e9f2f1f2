/*
 * Backs a screen that shows a user's progress on one set in four learning modes and lets them open
 * each mode. Prepare keeps the raw JSON navigation parameter and pulls the set id out of it.
 * Initialize and every RefreshProgressMessage call SetProgress, which loads stored level results
 * into percent labels, done flags, colours and a short history list. The commands pass the same
 * raw parameter on to the level screens. The speech mode only raises CheckPermissionEvent, and the
 * view is left to call ShowSpeechLearn.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

using Melrivik.Data;
using Melrivik.Data.Models;
using Melrivik.Data.Models.Entities;
using Melrivik.Data.Models.ViewModels;

using Microsoft.Extensions.Logging;

using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Melrivik.Core.ViewModels
{
    public class LearnTypeViewModel : BaseViewModel, IMvxViewModel<string>
    {
        /// <summary>
        /// Raised with a null sender and empty args when the speech mode is chosen, so the view can
        /// ask for a permission before speech starts.
        /// </summary>
        public EventHandler CheckPermissionEvent { get; set; }

        /// <summary>
        /// Kept from ViewCreated so ViewDestroy can unsubscribe the same handler.
        /// </summary>
        MvxSubscriptionToken refreshProgressToken;
        Guid setId;
        /// <summary>
        /// The unparsed JSON, forwarded unchanged to each level screen.
        /// </summary>
        string parameter;

        public LearnTypeViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
        }

        /// <summary>
        /// Must run before Initialize, because SetProgress reads setId. The string has to be a JSON
        /// object whose SetId converts to a Guid. If the key is absent the indexer yields null, and
        /// the ToObject call then throws.
        /// </summary>
        public void Prepare(string parameter)
        {
            this.parameter = parameter;

            JObject jsonObject = JsonConvert.DeserializeObject<JObject>(parameter);
            setId = jsonObject["SetId"].ToObject<Guid>();
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Loads the progress once on start. Later reloads come through the messenger
            // subscription.
            await SetProgress();
        }

        public override void ViewCreated()
        {
            base.ViewCreated();

            // A strong reference keeps the async handler alive for as long as the token is held.
            // That is why ViewDestroy must unsubscribe, or the handler would keep running
            // SetProgress after the view is gone.
            refreshProgressToken = messenger.Subscribe<RefreshProgressMessage>(async (message) =>
            {
                await SetProgress();
            }, MvxReference.Strong);
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            messenger.Unsubscribe<RefreshProgressMessage>(refreshProgressToken);

            base.ViewDestroy(viewFinishing);
        }

        private async Task SetProgress()
        {
            // Gets every stored result for this set and user, then splits them by learn type
            // below.
            var levelResults = await levelResultRepository.GetBySetId(setId, userService.UserId);

            // If one type has several results, only the first in repository order is used. A type
            // with none shows as 0.
            var quizResult = levelResults.FirstOrDefault(x => x.LearnType == Data.Models.Enums.LearnType.Quiz);
            var listenResult = levelResults.FirstOrDefault(x => x.LearnType == Data.Models.Enums.LearnType.Listen);
            var writeResult = levelResults.FirstOrDefault(x => x.LearnType == Data.Models.Enums.LearnType.Write);
            var speechResult = levelResults.FirstOrDefault(x => x.LearnType == Data.Models.Enums.LearnType.Speech);

            // Math.Round uses banker's rounding by default: 66.6 gives 67 and shows "67 %", while
            // 62.5 gives 62.
            var quizProgress = quizResult != null ? (int)Math.Round(quizResult.Result) : 0;
            QuizLearnProgress = $"{quizProgress} %";

            var listenProgress = listenResult != null ? (int)Math.Round(listenResult.Result) : 0;
            ListenLearnProgress = $"{listenProgress} %";

            var writeProgress = writeResult != null ? (int)Math.Round(writeResult.Result) : 0;
            WriteLearnProgress = $"{writeProgress} %";

            var speechProgress = speechResult != null ? (int)Math.Round(speechResult.Result) : 0;
            SpeechLearnProgress = $"{speechProgress} %";

            // Set by the rounded value, so a raw result of 99.6 already counts as done.
            IsQuizLearnDoneVisible = quizProgress == 100;
            IsListenLearnDoneVisible = listenProgress == 100;
            IsWriteLearnDoneVisible = writeProgress == 100;
            IsSpeechLearnDoneVisible = speechProgress == 100;

            // 3.125 is 100/32, which puts the colour index in the range 0 to 32. For example 67 /
            // 3.125 = 21.44, which truncates to index 21, and 100 gives 32. The table therefore
            // needs at least 33 entries for results up to 100.
            QuizLearnProgressColor = Helpers.progressColors[(int)(quizProgress / 3.125)];
            ListenLearnProgressColor = Helpers.progressColors[(int)(listenProgress / 3.125)];
            WriteLearnProgressColor = Helpers.progressColors[(int)(writeProgress / 3.125)];
            SpeechLearnProgressColor = Helpers.progressColors[(int)(speechProgress / 3.125)];

            // Takes up to 10 earlier results for the history list.
            var oldLevelResults = await accountService.GetLastLevelResults(setId, userService.UserId, 10);

            // Here the colour comes from the unrounded result, so 99.9 / 3.125 = 31.97 truncates
            // to 31, while the label above would round it to 100 and pick 32.
            LearnProgress = new MvxObservableCollection<LearnProgressModel>(oldLevelResults.Select(x => new LearnProgressModel(x, Helpers.progressColors[(int)(x.Result / 3.125)])));

            // The details toggle only shows when there is history to expand.
            IsShowDetailsVisible = LearnProgress.Count > 0;
        }


        /// <summary>
        /// Each command is built on first read of its property and cached in its field afterwards.
        /// </summary>
        IMvxAsyncCommand _selectQuizLearnCommand;
        public IMvxAsyncCommand SelectQuizLearnCommand
        {
            get
            {
                _selectQuizLearnCommand = _selectQuizLearnCommand ?? new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        // Navigates with the whole raw parameter, not just the set id.
                        await NavigationService.Navigate<QuizLevelViewModel, string>(parameter);
                    });
                });

                return _selectQuizLearnCommand;
            }
        }


        IMvxAsyncCommand _selectListenLearnCommand;
        public IMvxAsyncCommand SelectListenLearnCommand
        {
            get
            {
                _selectListenLearnCommand = _selectListenLearnCommand ?? new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        await NavigationService.Navigate<ListenLevelViewModel, string>(parameter);
                    });
                });

                return _selectListenLearnCommand;
            }
        }


        IMvxAsyncCommand _selectWriteLearnCommand;
        public IMvxAsyncCommand SelectWriteLearnCommand
        {
            get
            {
                _selectWriteLearnCommand = _selectWriteLearnCommand ?? new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        await NavigationService.Navigate<WriteLevelViewModel, string>(parameter);
                    });
                });

                return _selectWriteLearnCommand;
            }
        }


        IMvxAsyncCommand<LearnProgressModel> _selectProgressCommand;
        public IMvxAsyncCommand<LearnProgressModel> SelectProgressCommand
        {
            get
            {
                _selectProgressCommand = _selectProgressCommand ?? new MvxAsyncCommand<LearnProgressModel>(async progress =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        // Passes the tapped history entry to the detail screen.
                        await NavigationService.Navigate<LearnTypeProgressViewModel, LearnProgressModel>(progress);
                    });
                });

                return _selectProgressCommand;
            }
        }


        IMvxCommand _selectSpeechLearnCommand;
        public IMvxCommand SelectSpeechLearnCommand
        {
            get
            {
                // Unlike the other modes, this one does not navigate. It only raises
                // CheckPermissionEvent inside ProcessIsBusy.
                _selectSpeechLearnCommand = _selectSpeechLearnCommand ?? new MvxCommand(() =>
                {
                    // The call is not awaited.
                    ProcessIsBusy(() =>
                    {
                        // Does nothing when no view has attached a handler.
                        CheckPermissionEvent?.Invoke(null, EventArgs.Empty);
                    });
                });

                return _selectSpeechLearnCommand;
            }
        }


        async Task ShowLearnProgressDetail(LearnProgressModel progress)
        {
            await ProcessIsBusy(async () =>
            {
                await NavigationService.Navigate<LearnTypeProgressViewModel, LearnProgressModel>(progress);
            });
        }


        /// <summary>
        /// Navigates directly, without ProcessIsBusy, using the same raw parameter as the other
        /// modes.
        /// </summary>
        public async Task ShowSpeechLearn()
        {
            await NavigationService.Navigate<SpeechLevelViewModel, string>(parameter);
        }


        IMvxCommand _showDetailsCommand;
        public IMvxCommand ShowDetailsCommand
        {
            get
            {
                _showDetailsCommand = _showDetailsCommand ?? new MvxCommand(() =>
                {
                    // Flips the details panel and switches the arrow icon to match, so the two
                    // stay in step.
                    ProcessIsBusy(() =>
                    {
                        IsDetailsVisible = !IsDetailsVisible;
                        // Arrow up means the details are open and arrow down means they are
                        // closed.
                        Icon = IsDetailsVisible ? "ic_arrow_up" : "ic_arrow_down";
                    });
                });

                return _showDetailsCommand;
            }
        }

        /// <summary>
        /// Bound to the visibility of the expand control. SetProperty notifies only when the value
        /// actually changes.
        /// </summary>
        bool _isShowDetailsVisible;
        public bool IsShowDetailsVisible
        {
            get => _isShowDetailsVisible;
            set => SetProperty(ref _isShowDetailsVisible, value);
        }

        bool _isDetailsVisible;
        public bool IsDetailsVisible
        {
            get => _isDetailsVisible;
            set => SetProperty(ref _isDetailsVisible, value);
        }

        string _icon;
        public string Icon
        {
            get
            {
                // Falls back to the down arrow until the first toggle. This matches
                // IsDetailsVisible starting as false.
                if (string.IsNullOrEmpty(_icon))
                {
                    _icon = "ic_arrow_down";
                }

                return _icon;
            }
            set => SetProperty(ref _icon, value);
        }

        /// <summary>
        /// Replaced as a whole on each SetProgress rather than edited in place, so bindings see one
        /// property change.
        /// </summary>
        MvxObservableCollection<LearnProgressModel> _learnProgress;
        public MvxObservableCollection<LearnProgressModel> LearnProgress
        {
            get => _learnProgress;
            set => SetProperty(ref _learnProgress, value);
        }


        /// <summary>
        /// A display string such as "67 %", not a number.
        /// </summary>
        string _quizLearnProgress;
        public string QuizLearnProgress
        {
            get => _quizLearnProgress;
            set => SetProperty(ref _quizLearnProgress, value);
        }

        /// <summary>
        /// Chosen from Helpers.progressColors by the rounded percent.
        /// </summary>
        Color _quizLearnProgressColor;
        public Color QuizLearnProgressColor
        {
            get => _quizLearnProgressColor;
            set => SetProperty(ref _quizLearnProgressColor, value);
        }

        /// <summary>
        /// True only when the rounded quiz percent is exactly 100.
        /// </summary>
        bool _isQuizLearnDoneVisible;
        public bool IsQuizLearnDoneVisible
        {
            get => _isQuizLearnDoneVisible;
            set => SetProperty(ref _isQuizLearnDoneVisible, value);
        }


        /// <summary>
        /// Filled the same way as the quiz label, from the Listen result.
        /// </summary>
        string _listenLearnProgress;
        public string ListenLearnProgress
        {
            get => _listenLearnProgress;
            set => SetProperty(ref _listenLearnProgress, value);
        }

        Color _listenLearnProgressColor;
        public Color ListenLearnProgressColor
        {
            get => _listenLearnProgressColor;
            set => SetProperty(ref _listenLearnProgressColor, value);
        }

        /// <summary>
        /// True only when the rounded listen percent is exactly 100.
        /// </summary>
        bool _isListenLearnDoneVisible;
        public bool IsListenLearnDoneVisible
        {
            get => _isListenLearnDoneVisible;
            set => SetProperty(ref _isListenLearnDoneVisible, value);
        }


        /// <summary>
        /// Filled from the Write result, and 0 when none is stored.
        /// </summary>
        string _writeLearnProgress;
        public string WriteLearnProgress
        {
            get => _writeLearnProgress;
            set => SetProperty(ref _writeLearnProgress, value);
        }

        Color _writeLearnProgressColor;
        public Color WriteLearnProgressColor
        {
            get => _writeLearnProgressColor;
            set => SetProperty(ref _writeLearnProgressColor, value);
        }

        /// <summary>
        /// True only when the rounded write percent is exactly 100.
        /// </summary>
        bool _isWriteLearnDoneVisible;
        public bool IsWriteLearnDoneVisible
        {
            get => _isWriteLearnDoneVisible;
            set => SetProperty(ref _isWriteLearnDoneVisible, value);
        }


        /// <summary>
        /// Filled from the Speech result, even though the speech command itself only raises
        /// CheckPermissionEvent.
        /// </summary>
        string _speechLearnProgress;
        public string SpeechLearnProgress
        {
            get => _speechLearnProgress;
            set => SetProperty(ref _speechLearnProgress, value);
        }

        Color _speechLearnProgressColor;
        public Color SpeechLearnProgressColor
        {
            get => _speechLearnProgressColor;
            set => SetProperty(ref _speechLearnProgressColor, value);
        }

        /// <summary>
        /// True only when the rounded speech percent is exactly 100.
        /// </summary>
        bool _isSpeechLearnDoneVisible;
        public bool IsSpeechLearnDoneVisible
        {
            get => _isSpeechLearnDoneVisible;
            set => SetProperty(ref _isSpeechLearnDoneVisible, value);
        }
    }
}
