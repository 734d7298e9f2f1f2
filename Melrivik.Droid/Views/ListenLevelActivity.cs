/*
 * Listening level that speaks each English word and takes the chosen answer. Only the English
 * engine is created, so SpeakOut always ends on ttsEn. Each next question is loaded on the UI
 * thread, the progress list is scrolled, and the word is spoken. The first time, this waits until
 * the English engine reports ready. An answer event updates progress, plays the matching sound,
 * waits 300 ms and moves on.
 */
using Android.App;
using Android.Views;

using AndroidX.AppCompat.Widget;

using CheeseBind;

using Melrivik.Core;
using Melrivik.Core.ViewModels;
using static Melrivik.Data.Models.Enums;

using MvvmCross.DroidX.RecyclerView;
using Task = System.Threading.Tasks.Task;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ListenLevelActivity : BaseLevelActivity<ListenLevelViewModel>, View.IOnTouchListener
    {
        [BindView(Resource.Id.toolbar)]
        private Toolbar toolbar;

        [BindView(Resource.Id.previewListenAnswersRecyclerView)]
        private MvxRecyclerView progressRecyclerView;

        [BindView(Resource.Id.listenAnswersRecyclerView)]
        private MvxRecyclerView answersRecyclerView;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_listen_level);
            SetToolbar(toolbar, true);
            SetProgressRecyclerView(progressRecyclerView);
            OptimizeRecyclerView(progressRecyclerView);
            OptimizeRecyclerView(answersRecyclerView);
            SetEnTts();

            ViewModel.ProcessResponseEvent += ProcessResponseEvent_Handler;
        }

        protected override void OnDestroy()
        {
            ViewModel.ProcessResponseEvent -= ProcessResponseEvent_Handler;

            base.OnDestroy();
        }

        protected override void SetNextQuestion()
        {
            RunOnUiThread(async () =>
            {
                await ViewModel.SetQuestionAndAnswers();

                // Scrolls the progress list to two positions past the current question index.
                progressRecyclerView.SmoothScrollToPosition(ViewModel.QuestionIndex + 2);

                if (ViewModel.CanSpeak)
                {
                    if (isFirstSpeakOut)
                    {
                        // The flag is raised only by the init listener after a successful startup,
                        // so the loop waits in 500 ms steps until then.
                        while (!isEnTtsInitialized)
                        {
                            await Task.Delay(500);
                        }

                        isFirstSpeakOut = false;
                    }

                    SpeakOut();
                }
            });
        }

        /// <summary>
        /// The 300 ms pause lets the correct or incorrect sound start before the next question.
        /// SetNextQuestion posts its own work to the UI thread.
        /// </summary>
        private async void ProcessResponseEvent_Handler(object sender, IsCorrectEventArgs e)
        {
            ViewModel.RefreshProgress(e.IsCorrect);
            PlaySound(e.IsCorrect ? SoundType.Correct : SoundType.Incorrect);

            await Task.Delay(300);

            SetNextQuestion();
        }

        [OnClick(Resource.Id.playSoundButton)]
        private void QuestionButton_Click(object sender, System.EventArgs e)
        {
            // forceSpeak skips the sound-setting check, and the empty text falls back to the
            // current Question.
            SpeakOut(_englishLocale, "", true);
        }
    }
}
