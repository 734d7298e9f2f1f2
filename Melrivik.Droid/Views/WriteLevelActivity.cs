/*
 * Runs one writing level on the shared BaseLevelActivity. It lays out the screen and attaches the
 * progress list. It reacts to the view model's ProcessResponseEvent by updating the progress and
 * playing a sound, and moves on 300 ms after a correct answer.
 */
using Android.App;

using AndroidX.AppCompat.Widget;

using CheeseBind;

using Melrivik.Core;
using Melrivik.Core.ViewModels;
using static Melrivik.Data.Models.Enums;

using MvvmCross.DroidX.RecyclerView;
using Task = System.Threading.Tasks.Task;

namespace Melrivik.Droid.Views
{
    /// <summary>
    /// Writing level: the answer is typed into the field bound to Answer and checked by
    /// CheckAnswerCommand; a wrong answer waits for the continue button.
    /// </summary>
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class WriteLevelActivity : BaseLevelActivity<WriteLevelViewModel>
    {
        [BindView(Resource.Id.toolbar)]
        private Toolbar toolbar;

        [BindView(Resource.Id.previewListenAnswersRecyclerView)]
        private MvxRecyclerView progressRecyclerView;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_write_level);
            SetToolbar(toolbar, true);
            SetProgressRecyclerView(progressRecyclerView);

            ViewModel.ProcessResponseEvent += ProcessResponseEvent_Handler;
        }

        protected override void OnDestroy()
        {
            // Detaching the handler stops the view model from calling into this activity after it
            // is destroyed.
            ViewModel.ProcessResponseEvent -= ProcessResponseEvent_Handler;

            base.OnDestroy();
        }

        protected override void SetNextQuestion()
        {
            RunOnUiThread(async () =>
            {
                // SetQuestion is awaited before the scroll, so the scroll uses QuestionIndex as
                // SetQuestion leaves it; the target is that index plus two, e.g. 0 scrolls to row
                // 2.
                await ViewModel.SetQuestion();

                progressRecyclerView.SmoothScrollToPosition(ViewModel.QuestionIndex + 2);
            });
        }

        private async void ProcessResponseEvent_Handler(object sender, IsCorrectEventArgs e)
        {
            ViewModel.RefreshProgress(e.IsCorrect);
            PlaySound(e.IsCorrect ? SoundType.Correct : SoundType.Incorrect);

            if (e.IsCorrect)
            {
                await Task.Delay(300);

                SetNextQuestion();
            }
        }
    }
}
