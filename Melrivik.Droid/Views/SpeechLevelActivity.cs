/*
 * Runs one speaking level. The speech button starts the platform speech recogniser for free-form
 * US English, and the first recognised phrase goes to the view model's CheckAnswer. The view
 * model's ProcessResponseEvent then drives the progress, the sound and the move to the next
 * question. Only a correct answer advances on its own, after a 300 ms pause.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Speech;

using AndroidX.AppCompat.Widget;

using CheeseBind;

using Melrivik.Core;
using Melrivik.Core.ViewModels;
using Melrivik.Droid.Common;
using static Melrivik.Data.Models.Enums;

using MvvmCross.DroidX.RecyclerView;
using Task = System.Threading.Tasks.Task;

namespace Melrivik.Droid.Views
{
    /// <summary>
    /// Speaking level: the speech button asks the recogniser for the English translation, whose
    /// first result is checked by the view model; a wrong answer waits for the continue button.
    /// </summary>
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class SpeechLevelActivity : BaseLevelActivity<SpeechLevelViewModel>, IVoiceRecognizer
    {
        [BindView(Resource.Id.toolbar)]
        private Toolbar toolbar;

        [BindView(Resource.Id.previewListenAnswersRecyclerView)]
        private MvxRecyclerView progressRecyclerView;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_speech_level);
            SetToolbar(toolbar, true);
            SetProgressRecyclerView(progressRecyclerView);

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
                await ViewModel.SetQuestion();

                // Runs after SetQuestion has finished and scrolls the progress list to two rows
                // past the current index, e.g. QuestionIndex 4 scrolls to row 6.
                progressRecyclerView.SmoothScrollToPosition(ViewModel.QuestionIndex + 2);
            });
        }

        [OnClick(Resource.Id.speechButton)]
        private void SpeechButton_Click(object sender, System.EventArgs e)
        {
            var intent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
            intent.PutExtra(RecognizerIntent.ExtraLanguageModel, RecognizerIntent.LanguageModelFreeForm);
            intent.PutExtra(RecognizerIntent.ExtraLanguage, "en-US");
            // VOICE_RECOGNIZER_ID ties the result that arrives in OnActivityResult to this
            // request.
            StartActivityForResult(intent, Constants.VOICE_RECOGNIZER_ID);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // A cancelled recognition, or a result for another request code, is ignored and leaves
            // the question unanswered.
            if (requestCode == Constants.VOICE_RECOGNIZER_ID && resultCode == Android.App.Result.Ok)
            {
                // The recogniser orders its results by confidence, so only the best guess is
                // checked.
                SpokenText(data.GetStringArrayListExtra(RecognizerIntent.ExtraResults)[0]);
            }
        }

        public void SpokenText(string spokenText)
        {
            ViewModel.CheckAnswer(spokenText);
        }

        /// <summary>
        /// A correct answer holds the question for 300 ms before SetNextQuestion; a wrong one
        /// leaves the question in place.
        /// </summary>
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
