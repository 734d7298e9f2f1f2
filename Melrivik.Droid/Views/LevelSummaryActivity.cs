/*
 * Summary screen that animates a circular bar and a points label counting up to the level result.
 * A 10 ms timer fires on a worker thread, and each tick posts an increase of the bar to the UI
 * thread. It also derives the shown percentage from the bar's current value and adds a hundredth
 * of the total score. Once the tick counter passes loadProgressTime, the timer stops and the exact
 * final percentage and score are written.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Graphics;
using Android.OS;

using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;

using CheeseBind;

using ME.Tankery.Lib.Circularseekbar;

using Melrivik.Core.ViewModels;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class LevelSummaryActivity : BaseActivity<LevelSummaryViewModel>
    {
        /// <summary>
        /// The colour index is progress / 3.125: 0 % gives 0, 50 % gives 16 (the middle entry), and
        /// 100 % gives 32 (the last of 33).
        /// </summary>
        private readonly List<string> progressColors = new List<string>() {
            "#FF0000",
            "#FF1000",
            "#FF2000",
            "#FF3000",
            "#FF4000",
            "#FF5000",
            "#FF6000",
            "#FF7000",
            "#FF8000",
            "#FF9000",
            "#FFA000",
            "#FFB000",
            "#FFC000",
            "#FFD000",
            "#FFE000",
            "#FFF000",
            "#FFFF00",
            "#F0FF00",
            "#E0FF00",
            "#D0FF00",
            "#C0FF00",
            "#B0FF00",
            "#A0FF00",
            "#90FF00",
            "#80FF00",
            "#70FF00",
            "#60FF00",
            "#50FF00",
            "#40FF00",
            "#30FF00",
            "#20FF00",
            "#10FF00",
            "#00FF00"
        };
        /// <summary>
        /// Number of count-up ticks. It is also the divisor that splits the result into per-tick
        /// steps.
        /// </summary>
        private readonly int loadProgressTime = 100;

        private int currentProgresstime;
        private System.Timers.Timer progressTimer;
        private int progressValue;
        private double progress, scores;

        [BindView(Resource.Id.toolbar)]
        private Toolbar toolbar;

        [BindView(Resource.Id.circularSeekBar)]
        private CircularSeekBar circularSeekBar;

        [BindView(Resource.Id.levelSummaryRecyclerView)]
        private RecyclerView recyclerView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_level_summary);
            SetToolbar(toolbar, true);

            OptimizeRecyclerView(recyclerView);

            // With Max at 10000, bar progress divided by 100 reads as a percentage from 0 to 100.
            this.circularSeekBar.Max = 10000;
            this.circularSeekBar.Progress = 0;
            // Integer division drops the remainder. For example, a result of 66.67 gives 6667 /
            // 100 = 66 per tick.
            this.progressValue = (int)(ViewModel.PercentageResult * 100) / this.loadProgressTime;

            this.progressTimer = new System.Timers.Timer()
            {
                Interval = 10
            };

            this.progressTimer.Elapsed += ProgressTimer_Elapsed;
            this.progressTimer.Start();
        }

        protected override void OnDestroy()
        {
            // A screen left before the count-up ends stops its timer with it.
            this.progressTimer.Dispose();

            base.OnDestroy();
        }

        private void ProgressTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The counter is compared before it increments, so the count-up branch runs for
            // counter values 0 through loadProgressTime.
            if (this.currentProgresstime++ > this.loadProgressTime)
            {
                if (this.progressTimer.Enabled)
                {
                    this.progressTimer.Stop();
                }

                ViewModel.ProgressValue = string.Format("{0} %", (int)Math.Round(ViewModel.PercentageResult));
                ViewModel.ScoresText = string.Format($"Zdobyte punkty: {ViewModel.Scores}");

                RunOnUiThread(() => circularSeekBar.CircleProgressColor = Color.ParseColor(progressColors[(int)(progress/3.125)]));
            }
            else
            {
                this.progress = (circularSeekBar.Progress / 100d);
                ViewModel.ProgressValue = string.Format("{0} %", Math.Round(this.progress));

                // Adding Scores / 100 on each tick brings the running total close to Scores after
                // 100 ticks.
                this.scores += (((double)ViewModel.Scores) / 100);
                ViewModel.ScoresText = string.Format($"Zdobyte punkty: {(int)Math.Round(this.scores)}");

                RunOnUiThread(() =>
                {
                    circularSeekBar.Progress += this.progressValue;
                    circularSeekBar.CircleProgressColor = Color.ParseColor(progressColors[(int)(progress/3.125)]);
                });
            }
        }
    }
}
