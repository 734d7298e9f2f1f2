/*
 * Runs a listening level: one question per word of a set, each answered by picking one of several
 * generated answer buttons. Prepare reads the navigation JSON into LevelResult and optional Words.
 * Initialize loads the set's words, then builds levelWords and one ProgressItem per word. The
 * events SetNextQuestionEvent and ProcessResponseEvent hand control to their subscribers between
 * steps. SetQuestionAndAnswers shows the next word, or ends the level through ShowLevelSummary
 * once QuestionIndex passes the last one. IsBusy, set on a pick and cleared on the next question,
 * allows one answer per question.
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
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Melrivik.Data.Models.Entities;
using Microsoft.Extensions.Logging;

namespace Melrivik.Core.ViewModels
{
    public class ListenLevelViewModel : BaseLevelViewModel, IMvxViewModel<string>
    {
        private readonly IWordRepository _wordRepository;

        private bool isLearnStarted;

        private IMvxCommand<AnswerButtonModel> _selectAnswerCommand;
        private MvxObservableCollection<AnswerButtonModel> _answers;

        public ListenLevelViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, IWordRepository wordRepository) : base(logProvider, navigationService)
        {
            _wordRepository = wordRepository;
        }

        public void Prepare(string parameter)
        {
            // CategoryId, SetId and SetName are read unconditionally, while Words is optional.
            // When Words is given, it replaces the repository words in Initialize.
            var parsedParameter = JsonConvert.DeserializeObject<JObject>(parameter);
            if (parsedParameter.ContainsKey("Words"))
            {
                Words = parsedParameter["Words"].ToObject<List<WordDTO>>();
            }

            LevelResult = new LevelResultModel
            {
                LearnType = LearnType.Listen,
                CategoryId = parsedParameter["CategoryId"].ToObject<Guid>(),
                SetId = parsedParameter["SetId"].ToObject<Guid>(),
                SetName = parsedParameter[nameof(LevelResult.SetName)].ToObject<string>(),
                Date = DateTime.UtcNow,
                UserId = userService.UserId,
            };
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // The repository is queried even when Words was passed. In that case the passed words
            // override its result and are mapped with Guid.Empty.
            var setWords = await _wordRepository.GetAllById(LevelResult.SetId);
            if (Words != null)
            {
                setWords = Mapper.MapWords(Words, Guid.Empty);
            }

            // With no words there is nothing to ask, so an error toast is shown and the screen
            // closes before levelWords is set.
            if (setWords == null || (setWords != null && !setWords.Any()))
            {
                ShowToast("Błąd");
                await NavigationService.Close(this);
                return;
            }

            // Listen mode passes false to GetLevelWords, while QuizLevelViewModel passes true.
            levelWords = setWords.GetLevelWords(false);

            ProgressItems = new MvxObservableCollection<ProgressItem>(levelWords.Select(x => new ProgressItem(SettingsService.IsNightMode)));
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // The flag raises SetNextQuestionEvent only on the first appearance, so returning to
            // the view does not raise it again.
            if (!isLearnStarted)
            {
                isLearnStarted = true;
                SetNextQuestionEvent?.Invoke(this, EventArgs.Empty);
            }

        }

        public async Task SetQuestionAndAnswers()
        {
            // Clearing IsBusy re-enables SelectAnswerCommand for the new question. The level timer
            // starts with the first question.
            IsBusy = false;
            if (!levelTimer.Enabled)
            {
                levelTimer.Start();
            }

            // When QuestionIndex reaches levelWords.Count (e.g. 10 with ten words), the level ends
            // and the summary is shown.
            if (QuestionIndex < levelWords.Count)
            {
                // Questions follow the order of levelWords. The English value is shown, and the
                // buttons come from GenerateAnswers.
                QuestionModel = levelWords.ElementAt(QuestionIndex).Key;
                Question = QuestionModel.EnglishValue;
                Answers = new MvxObservableCollection<AnswerButtonModel>(GenerateAnswers());

            }
            else
            {
                CanSpeak = false;
                await ShowLevelSummary();
            }
        }

        public IMvxCommand<AnswerButtonModel> SelectAnswerCommand =>
        _selectAnswerCommand ??= new MvxCommand<AnswerButtonModel>((AnswerButtonModel answer) =>
        {
            // Taps are ignored while an answer is being processed or the buttons are disabled, so
            // each question takes a single answer.
            if (IsBusy || !isButtonsEnabled)
            {
                return;
            }

            IsBusy = true;
            answer.SetColors();
            // The result is stored under the current word. ProcessResponseEvent then passes
            // correctness to its subscriber.
            levelWords[QuestionModel] = answer.IsCorrect;
            CurrentAnswer = answer.AnswerText;
            ProcessResponseEvent?.Invoke(this, new IsCorrectEventArgs(answer.IsCorrect));
        });

        public MvxObservableCollection<AnswerButtonModel> Answers
        {
            get => _answers;
            set => SetProperty(ref _answers, value);
        }
    }
}
