/*
 * Runs a typing exercise in which each word's Polish text is shown and the English translation
 * must be typed. Prepare reads a JSON parameter into optional Words and a LevelResult, and it must
 * run before Initialize, which reads LevelResult.SetId. Initialize builds levelWords and one
 * progress item per word, or closes the view if there are no words. Showing the view raises
 * SetNextQuestionEvent, and SetQuestion then shows the word at QuestionIndex or the summary.
 * CheckAnswerCommand judges the typed text, records the verdict in levelWords and raises
 * ProcessResponseEvent.
 */
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.Entities;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using Melrivik.Data.Repository;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melrivik.Core.ViewModels
{
    public class WriteLevelViewModel : BaseLevelViewModel, IMvxViewModel<string>
    {
        private readonly IWordRepository _wordRepository;

        public WriteLevelViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService,
            IWordRepository wordRepository) : base(logProvider, navigationService)
        {
            _wordRepository = wordRepository;
        }

        public void Prepare(string parameter)
        {
            // The parameter must be a JSON object; CategoryId, SetId and SetName are read without
            // a presence check, unlike Words.
            JObject jObject = JsonConvert.DeserializeObject<JObject>(parameter);

            if (jObject.ContainsKey("Words"))
                Words = jObject["Words"].ToObject<List<WordDTO>>();

            LevelResult = new LevelResultModel
            {
                LearnType = LearnType.Write,
                CategoryId = jObject["CategoryId"].ToObject<Guid>(),
                SetId = jObject["SetId"].ToObject<Guid>(),
                SetName = jObject["SetName"].ToObject<string>(),
                Date = DateTime.UtcNow,
                UserId = userService.UserId
            };
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // When Words was passed in, it replaces this repository result, so the exercise uses
            // the passed words rather than the stored set.
            List<WordEntity> setWords = await _wordRepository.GetAllById(LevelResult.SetId);

            if (Words != null)
                setWords = Mapper.MapWords(Words, Guid.Empty);

            // A null or empty word list ends the level at once: a toast is shown and the view
            // closes before levelWords or ProgressItems are set.
            if (setWords == null || (setWords != null && !setWords.Any()))
            {
                ShowToast("Błąd", false, false);
                await NavigationService.Close(this);
                return;
            }

            levelWords = setWords.GetLevelWords(false);

            ProgressItems = new MvxObservableCollection<ProgressItem>(levelWords.Select(x => new ProgressItem(SettingsService.IsNightMode)));

            IsCheckButtonVisible = true;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            SetNextQuestionEvent?.Invoke(this, EventArgs.Empty);
        }

        public async Task SetQuestion()
        {
            // The timer is started on the first question only; later calls find it already
            // running.
            if (!levelTimer.Enabled)
                levelTimer.Start();

            Answer = string.Empty;

            // Once QuestionIndex reaches levelWords.Count, no question is shown and the summary
            // follows.
            if (QuestionIndex < levelWords.Count)
            {
                IsCorrectAnswerVisible = false;
                IsCheckButtonVisible = true;
                IsContinueButtonVisible = false;
                QuestionModel = levelWords.ElementAt(QuestionIndex).Key;
                Question = QuestionModel.PolishValue;
            }
            else
            {
                CanSpeak = false;
                await ShowLevelSummary();
            }
        }

        private IMvxAsyncCommand _checkAnswerCommand;
        public IMvxAsyncCommand CheckAnswerCommand =>
            _checkAnswerCommand ?? (_checkAnswerCommand = new MvxAsyncCommand(async () =>
            {
                await ProcessIsBusy(() =>
                {
                    bool isAnswerCorrect = false;

                    // Hyphens and apostrophes become spaces and the ends are trimmed, so
                    // "ice-cream" and "ice cream" compare equal, while "don't" becomes "don t".
                    string answer = Answer.Replace("-", " ").Replace("'", " ").Trim().RemovePolishChars();

                    if (!string.IsNullOrEmpty(answer))
                    {
                        string correctAnswer = QuestionModel.EnglishValue.Replace("-", " ").Replace("'", " ").Trim().RemovePolishChars();

                        if (answer == correctAnswer)
                        {
                            isAnswerCorrect = true;
                        }
                        else
                        {
                            string questionInPolish = QuestionModel.PolishValue.Replace("-", " ").Replace("'", " ").Trim().RemovePolishChars();

                            // Another entry with the same normalised Polish text can supply the
                            // answer: if two words share one Polish value with English values
                            // "castle" and "lock", typing "lock" for the "castle" entry is
                            // accepted.
                            if (levelWords.Keys.Where(x => x.PolishValue.Replace("-", " ").Replace("'", " ").Trim().RemovePolishChars() == questionInPolish).FirstOrDefault(x => x.EnglishValue.Replace("-", " ").Replace("'", " ").Trim().RemovePolishChars() == answer) != null)
                                isAnswerCorrect = true;
                        }

                        // A correct answer already given earlier is rejected before it is
                        // recorded, so the field is cleared and a different translation is asked
                        // for; the question stays open.
                        if (isAnswerCorrect && correctAnswers.Contains(answer))
                        {
                            Answer = string.Empty;
                            ShowToast("Wprowadź inne tłumaczenie", true, false);
                            return;
                        }
                    }
                    else
                    {
                        // An empty answer returns before anything is recorded, so the question is
                        // not marked.
                        ShowToast("Odpowiedź nie może być pusta", false, false);
                        return;
                    }

                    // The verdict is stored under the question's key.
                    levelWords[QuestionModel] = isAnswerCorrect;

                    CurrentAnswer = Answer;

                    // The normalised form is stored, which is what the duplicate check at the top
                    // compares against.
                    if (isAnswerCorrect)
                        correctAnswers.Add(answer);
                    else
                    {
                        // On a wrong answer, the expected English value is shown and the check
                        // button gives way to the continue button, which runs
                        // SetNextQuestionCommand.
                        CorrectAnswer = QuestionModel.EnglishValue;
                        IsCorrectAnswerVisible = true;
                        IsCheckButtonVisible = false;
                        IsContinueButtonVisible = true;
                    }                                        

                    ProcessResponseEvent?.Invoke(this, new IsCorrectEventArgs(isAnswerCorrect));
                }, false);
            }));

        private IMvxAsyncCommand _setNextQuestionCommand;
        public IMvxAsyncCommand SetNextQuestionCommand =>
            _setNextQuestionCommand ?? (_setNextQuestionCommand = new MvxAsyncCommand(async () =>
            {
                await ProcessIsBusy(() =>
                {
                    // Unlike ViewAppearing, this raises the event with a null sender.
                    SetNextQuestionEvent?.Invoke(null, EventArgs.Empty);
                }, false);
            }));

        private string _answer;
        public string Answer { get => _answer; set => SetProperty(ref _answer, value); }

        private string _correctAnswer;
        public string CorrectAnswer { get => _correctAnswer; set => SetProperty(ref _correctAnswer, value); }

        private bool _isCheckButtonVisible;
        public bool IsCheckButtonVisible { get => _isCheckButtonVisible; set => SetProperty(ref _isCheckButtonVisible, value); }

        private bool _isContinueButtonVisible;
        public bool IsContinueButtonVisible { get => _isContinueButtonVisible; set => SetProperty(ref _isContinueButtonVisible, value); }

        private bool _isCorrectAnswerVisible;
        public bool IsCorrectAnswerVisible { get => _isCorrectAnswerVisible; set => SetProperty(ref _isCorrectAnswerVisible, value); }

        /// <summary>
        /// Holds the normalised text of every accepted answer for the life of this view model,
        /// across all questions.
        /// </summary>
        private readonly List<string> correctAnswers = new List<string>();
    }
}
