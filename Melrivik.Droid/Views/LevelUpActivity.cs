/*
 * Shows a level-up screen in portrait and, once its layout is set, runs a confetti stream that
 * enters from just above the screen. Any exception while building the emitter is logged through
 * the view model's analytics service.
 */
using System;

using Android.App;
using Android.Graphics;
using Android.Util;

using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;

using NL.Dionsegijn.Konfetti;
using NL.Dionsegijn.Konfetti.Models;

using Melrivik.Core.ViewModels;

namespace Melrivik.Droid.Views
{
    /// <summary>
    /// Celebrates a level-up with a confetti stream.
    /// </summary>
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class LevelUpActivity : BaseActivity<LevelUpViewModel>
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_level_up);

            // Must follow SetContentView, because the confetti view is looked up in the inflated
            // layout.
            ShowKonfetti();
        }

        private void ShowKonfetti()
        {
            try
            {
                KonfettiView konfettiView = FindViewById<KonfettiView>(Resource.Id.konfettiView);

                // Screen size is read to place the emitter across the full width.
                DisplayMetrics displayMetrics = new DisplayMetrics();
                this.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);

                // The emitter band runs from 50 px left of the screen to 50 px past its right
                // edge, so 1080 px wide gives x from -50 to 1130 at y -50.
                int width = displayMetrics.WidthPixels;
                int height = displayMetrics.HeightPixels;

                // Emits 300 particles per second for 3000 ms in directions 0–359° at speed 1–5;
                // each lives 2000 ms and fades out.
                konfettiView.Build()
                        .AddColors(new int[] { Color.BlueViolet, Color.Violet, Color.DarkViolet })
                        .SetDirection(0.0, 359.0)
                        .SetSpeed(1f, 5f)
                        .SetFadeOutEnabled(true)
                        .SetTimeToLive(2000L)
                        .AddShapes(Shape.Rect, Shape.Circle)
                        .AddSizes(new NL.Dionsegijn.Konfetti.Models.Size(12, 5f))
                        .SetPosition((float)(width / 2), (float)(height / 3))
                        .SetPosition(-50f, new Java.Lang.Float(width + 50f), -50f, new Java.Lang.Float(-50f))
                        .StreamFor(300, 3000L);
            }
            catch (Exception e)
            {
                // Failures are only logged, so the screen still opens, just without confetti.
                ViewModel.analyticsService.LogError(e);
            }
        }
    }
}
