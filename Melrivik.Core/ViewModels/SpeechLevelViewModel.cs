/*
 * Runs a speaking level: each word's Polish value is shown and the spoken English translation is
 * checked. Prepare and Initialize build LevelResult, levelWords and ProgressItems as in the other
 * level modes. SetQuestion moves through levelWords until ShowLevelSummary ends the level.
 * CheckAnswer normalizes the recognized text and accepts the word's own English value, or that of
 * any level word sharing its Polish value. It refuses an English answer already counted correct
 * earlier in the level. A wrong answer reveals the correct one and swaps the speech button for a
 * continue button, whose SetNextQuestionCommand asks for the next question.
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
    public class SpeechLevelViewModel : BaseLevelViewModel, IMvxViewModel<string>
    {
        private readonly IWordRepository _wordRepository;

        private IMvxAsyncCommand _setNextQuestionCommand;

        private string _correctAnswer;
        private bool _isSpeechButtonVisible;
        private bool _isContinueButtonVisible;
        private bool _isCorrectAnswerVisible;

        /// <summary>
        /// Holds the normalized answers accepted so far. It is kept for the whole level, so each
        /// English answer counts as correct only once.
        /// </summary>
        private readonly List<string> correctAnswers = new List<string>();

        public SpeechLevelViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, IWordRepository wordRepository) : base(logProvider, navigationService)
        {
            _wordRepository = wordRepository;
        }

        public void Prepare(string parameter)
        {
            var parsedParameter = JsonConvert.DeserializeObject<JObject>(parameter);
            if (parsedParameter.ContainsKey("Words"))
            {
                Words = parsedParameter["Words"].ToObject<List<WordDTO>>();
            }

            LevelResult = new LevelResultModel
            {
                LearnType = LearnType.Speech,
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

            var setWords = await _wordRepository.GetAllById(LevelResult.SetId);
            if(Words != null)
            {
                setWords = Mapper.MapWords(Words, Guid.Empty);
            }

            if (setWords == null || (setWords != null && !setWords.Any()))
            {
                ShowToast("Błąd");
                await NavigationService.Close(this);
                return;
            }

            levelWords = setWords.GetLevelWords(false);

            ProgressItems = new MvxObservableCollection<ProgressItem>(levelWords.Select(x => new ProgressItem(SettingsService.IsNightMode)));

            // The speech button is shown only after the words are ready; an early return from
            // Initialize leaves it hidden.
            IsSpeechButtonVisible = true;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // There is no first-start flag here, so every appearance of the view raises
            // SetNextQuestionEvent.
            SetNextQuestionEvent?.Invoke(this, EventArgs.Empty);
        }

        public async Task SetQuestion()
        {
            if (!levelTimer.Enabled)
            {
                levelTimer.Start();
            }

            if (QuestionIndex < levelWords.Count)
            {
                // Each new question resets the controls a wrong answer left behind: the correct
                // answer is hidden, the speech button shown and the continue button hidden.
                IsCorrectAnswerVisible = false;
                IsSpeechButtonVisible = true;
                IsContinueButtonVisible = false;
                QuestionModel = levelWords.ElementAt(QuestionIndex).Key;
                // The question is asked in Polish, while the quiz and listen modes show
                // EnglishValue.
                Question = QuestionModel.PolishValue;
            }
            else
            {
                CanSpeak = false;
                await ShowLevelSummary();
            }
        }

        public void CheckAnswer(string answer)
        {
            bool isCorrect = false;
            // Hyphens and apostrophes become spaces before trimming, so "ice-cream" and "ice
            // cream" compare equal, and a whitespace-only answer becomes empty.
            answer = answer.Replace("-", " ").Replace("'", " ").Trim().RemovePolishChars();

            // An empty answer gets a toast, and nothing is recorded for the question.
            if (!string.IsNullOrEmpty(answer))
            {
                var questionInEnglish = QuestionModel.EnglishValue.Replace("-", " ").Replace("'", " ").Trim().RemovePolishChars();

                if (answer == questionInEnglish)
                {
                    isCorrect = true;
                }
                else
                {
                    var questionInPolish = QuestionModel.PolishValue.Replace("-", " ").Replace("'", " ").Trim().RemovePolishChars();
                    // Synonyms are accepted. For example, if the level holds both "dom"→"house"
                    // and "dom"→"home", the answer "home" counts while the "house" word is asked.
                    if (levelWords.Keys.Where(x => x.PolishValue.Replace("-", " ").Replace("'", " ").Trim().RemovePolishChars() == questionInPolish).FirstOrDefault(x => x.EnglishValue.Replace("-", " ").Replace("'", " ").Trim().RemovePolishChars() == answer) != null)
                    {
                        isCorrect = true;
                    }
                }

                // Continuing the example, once "home" has been accepted, answering "home" again
                // for the other "dom" word gives a toast and leaves the question open. Only
                // correct repeats are refused.
                if (isCorrect && correctAnswers.Contains(answer))
                {
                    ShowToast("Wprowadź inne tłumaczenie", true);
                    return;
                }
            }
            else
            {
                ShowToast("Odpowiedź nie może być pusta");
                return;
            }

            levelWords[QuestionModel] = isCorrect;
            // CurrentAnswer receives the normalized text, not the raw input.
            CurrentAnswer = answer;
            // Only correct answers are remembered. A wrong one shows the English value and leaves
            // moving on to the continue button.
            if (isCorrect)
            {
                correctAnswers.Add(answer);
            }
            else
            {
                CorrectAnswer = QuestionModel.EnglishValue;
                IsCorrectAnswerVisible = true;
                IsSpeechButtonVisible = false;
                IsContinueButtonVisible = true;
            }

            ProcessResponseEvent?.Invoke(this, new IsCorrectEventArgs(isCorrect));
        }

        public IMvxAsyncCommand SetNextQuestionCommand =>
        _setNextQuestionCommand ??= new MvxAsyncCommand(async () =>
        {
            // The event is raised inside ProcessIsBusy with a null sender.
            await ProcessIsBusy(() => SetNextQuestionEvent?.Invoke(null, EventArgs.Empty));
        });

        public string CorrectAnswer
        {
            get => _correctAnswer;
            set => SetProperty(ref _correctAnswer, value);
        }

        public bool IsSpeechButtonVisible
        {
            get => _isSpeechButtonVisible;
            set => SetProperty(ref _isSpeechButtonVisible, value);
        }

        public bool IsContinueButtonVisible
        {
            get => _isContinueButtonVisible;
            set => SetProperty(ref _isContinueButtonVisible, value);
        }

        public bool IsCorrectAnswerVisible
        {
            get => _isCorrectAnswerVisible;
            set => SetProperty(ref _isCorrectAnswerVisible, value);
        }
    }
}
