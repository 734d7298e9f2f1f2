/*
 * Update screen with a Lottie loading animation. NoHistory keeps it off the back stack. It reads a
 * "show" extra and, when that is settingsView, sets MainViewModel.showSettings. Back works only
 * when there is no update task or the task has faulted. When the view model raises HideImageEvent,
 * the animation fades out over one second and is then hidden together with its text.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Melrivik.Core.ViewModels;
using Melrivik.Droid.Common;
using CheeseBind;
using Com.Airbnb.Lottie;
using System;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
    public class UpdateActivity : BaseActivity<UpdateViewModel>
    {
        [BindView(Resource.Id.DescriptionTextView)]
        TextView loadingTextView;

        [BindView(Resource.Id.LoadingImage)]
        LottieAnimationView loadingImage;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_update);

            ViewModel.HideImageEvent += HideImageEvent_Handler;

            // A missing extra gives null, which the check below skips.
            var show = Intent.GetStringExtra("show");
            if (!string.IsNullOrEmpty(show))
            {
                if (show == "settingsView")
                {
                    MainViewModel.showSettings = true;
                }
            }
        }

        public override void OnBackPressed()
        {
            // A task that is still running, or that finished without fault, keeps the user on this
            // screen.
            if (ViewModel.UpdateTask == null || (ViewModel.UpdateTask.IsCompleted && ViewModel.UpdateTask.IsFaulted))
            {
                base.OnBackPressed();
            }
        }

        protected override void OnDestroy()
        {
            ViewModel.HideImageEvent -= HideImageEvent_Handler;

            base.OnDestroy();
        }

        private void HideImageEvent_Handler(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                // Goes from full to zero opacity; AccelerateInterpolator makes the fade start
                // slowly and speed up.
                var fadeOut = new AlphaAnimation(1, 0);
                fadeOut.Interpolator = new AccelerateInterpolator();
                fadeOut.Duration = 1000;
                fadeOut.AnimationEnd += FadeOut_AnimationEnd;
                loadingImage.StartAnimation(fadeOut);
            });
        }

        private void FadeOut_AnimationEnd(object sender, Android.Views.Animations.Animation.AnimationEndEventArgs e)
        {
            // Without FillAfter, the view returns to full alpha when the fade ends, so both views
            // are set to Gone here. CancelAnimation stops the Lottie playback.
            loadingImage.CancelAnimation();
            loadingImage.Visibility = ViewStates.Gone;
            loadingTextView.Visibility = ViewStates.Gone;
        }
    }
}
