/*
 * Runs a quiz level: creation sets the layout, wires the progress strip and answer lists, starts
 * both the Polish and English speech engines and subscribes to answer responses. Each response
 * updates progress, plays the correct or incorrect sound and, after a 300 ms pause, loads the next
 * question, scrolls the strip and reads the question aloud. The first reading waits until both
 * engines report ready, and the replay button forces speech. The response subscription is dropped
 * before the base releases the engines and players.
 */
using Android.App;
using Android.Graphics;
using Android.Media;
using Android.Runtime;
using Android.Speech.Tts;
using Android.Util;
using Android.Views;

using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.Core.Content;

using CheeseBind;

using Java.Util;

using Melrivik.Core;
using Melrivik.Core.ViewModels;
using static Melrivik.Data.Models.Enums;

using MvvmCross.ViewModels;
using MvvmCross.DroidX.RecyclerView;
using Task = System.Threading.Tasks.Task;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class QuizLevelActivity : BaseLevelActivity<QuizLevelViewModel>
    {
        [BindView(Resource.Id.toolbar)]
        private Toolbar toolbar;

        [BindView(Resource.Id.previewListenAnswersRecyclerView)]
        private MvxRecyclerView progressRecyclerView;

        [BindView(Resource.Id.quizAnswersRecyclerView)]
        private MvxRecyclerView answersRecyclerView;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            // The base must run first: it sets BaseViewModel, subscribes to the next-question
            // event and creates the sound players.
            base.OnCreate(bundle);

            // The toolbar and both lists configured below belong to this layout.
            SetContentView(Resource.Layout.activity_quiz_level);
            SetToolbar(toolbar, true);
            SetProgressRecyclerView(progressRecyclerView);
            OptimizeRecyclerView(progressRecyclerView);
            OptimizeRecyclerView(answersRecyclerView);
            // Quiz questions can be read in either language, so both engines are created.
            SetPlTts();
            SetEnTts();

            ViewModel.ProcessResponseEvent += ProcessResponseEvent_Handler;
        }

        protected override void OnDestroy()
        {
            // Removed before base.OnDestroy, so a late response does not try to play sounds on
            // players the base is about to release.
            ViewModel.ProcessResponseEvent -= ProcessResponseEvent_Handler;

            base.OnDestroy();
        }

        protected override void SetNextQuestion()
        {
            RunOnUiThread(async () =>
            {
                // The question is loaded before scrolling and speaking, so SpeakOut falls back to
                // the new question text.
                await ViewModel.SetQuestionAndAnswers();

                // For example, at question index 3 the strip scrolls to position 5.
                progressRecyclerView.SmoothScrollToPosition(ViewModel.QuestionIndex + 2);

                if (ViewModel.CanSpeak)
                {
                    if (isFirstSpeakOut)
                    {
                        // Waits until both engines are ready, as the first question may be read in
                        // either language.
                        while (!isPlTtsInitialized || !isEnTtsInitialized)
                        {
                            await Task.Delay(500);
                        }

                        isFirstSpeakOut = false;
                    }

                    // With no arguments, IsOpposite picks Polish or English, and the current
                    // question is the text.
                    SpeakOut();
                }
            });
        }

        private async void ProcessResponseEvent_Handler(object sender, IsCorrectEventArgs e)
        {
            ViewModel.RefreshProgress(e.IsCorrect);
            PlaySound(e.IsCorrect ? SoundType.Correct : SoundType.Incorrect);

            // Short pause so the answer sound plays before the next question is read aloud.
            await Task.Delay(300);

            SetNextQuestion();
        }

        [OnClick(Resource.Id.playSoundButton)]
        private void QuestionButton_Click(object sender, System.EventArgs e)
        {
            // Forces speech even with sounds off; the locale follows the question direction.
            SpeakOut(forceSpeak: true);
        }
    }
}
