/*
 * Shows and hides a modal progress dialog on the current activity. ShowLoader builds a horizontal
 * layout holding an indeterminate spinner and a text. It then creates and shows an AlertDialog on
 * the UI thread and keeps it in a field, which HideLoader later dismisses. When the user cancels a
 * cancellable dialog, CancelEvent is raised. Colors follow SettingsService.IsNightMode, and errors
 * are logged through the analytics service resolved from the MvvmCross container.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using Melrivik.Core;
using Melrivik.Core.Services.Interfaces;
using Plugin.CurrentActivity;
using AndroidX.Core.Content;
using Android.OS;
using MvvmCross;
using AndroidX.AppCompat.App;
using Android.Graphics;
using Android.Graphics.Drawables;

using AColor = Android.Graphics.Color;
using AlertDialog = Android.App.AlertDialog;

namespace Melrivik.Droid.Services
{
    public class LoaderService : ILoaderService
    { 
        private readonly IFirebaseAnalyticsService _analyticsService;

        /// <summary>
        /// Raised with a null sender when the dialog is cancelled, which the user can only do when
        /// ShowLoader was called with isCancellable set to true.
        /// </summary>
        public EventHandler CancelEvent { get; set; }

        /// <summary>
        /// Holds only the most recently created dialog. A second ShowLoader replaces this
        /// reference, so HideLoader then dismisses only the newest one.
        /// </summary>
        private AlertDialog dialog;

        public Activity Context =>  CrossCurrentActivity.Current.Activity;

        public LoaderService()
        {
            _analyticsService = Mvx.IoCProvider.Resolve<IFirebaseAnalyticsService>();
        }

        public void HideLoader()
        {

            try
            {
                // The dialog is looked up and dismissed on the UI thread because this may be called
                // from a background thread, before ShowLoader's callback there has assigned it.
                Context.RunOnUiThread(
                    () =>
                    {
                        // A null or already dismissed dialog is skipped, so HideLoader can be
                        // called repeatedly or before any ShowLoader.
                        if (dialog is object && dialog.IsShowing)
                        {
                            dialog.Dismiss();
                        }
                    });
            }
            catch(Exception ex)
            {
                _analyticsService.LogError(ex);
            }
        }

        public void ShowLoader(string text, bool isCancellable = false)
        {
            try
            {
                // The padding is in raw pixels, not dp, so it looks smaller on denser screens.
                var padding = 30;
                var layout = new LinearLayout(Context);
                layout.Orientation = Android.Widget.Orientation.Horizontal;
                layout.SetPadding(padding, padding, padding, padding);
                layout.SetGravity(GravityFlags.Left);
                // Night mode uses the dark theme background color and day mode plain white. The
                // text color below is chosen the other way round, so the text contrasts with the
                // background.
                layout.SetBackgroundColor(SettingsService.IsNightMode ? new AColor(ContextCompat.GetColor(Context, Resource.Color.dark_theme_background)) : AColor.White);

                var layoutPar = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.WrapContent,
                    ViewGroup.LayoutParams.WrapContent);
                layoutPar.Gravity = GravityFlags.Center;
                layout.LayoutParameters = layoutPar;

                var pb = new ProgressBar(Context);
                pb.Indeterminate = true;
                pb.SetPadding(padding, padding, padding, padding);
                pb.LayoutParameters = layoutPar;
                // API 29 (Q) and later take a BlendModeColorFilter, while older versions use the
                // PorterDuff overload. Both tint the spinner with the primary color.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                {
                    pb.IndeterminateDrawable.SetColorFilter(new BlendModeColorFilter(new AColor(ContextCompat.GetColor(Context, Resource.Color.primary)), BlendMode.SrcAtop));
                }
                else
                {
                    pb.IndeterminateDrawable.SetColorFilter(new AColor(ContextCompat.GetColor(Context, Resource.Color.primary)), PorterDuff.Mode.SrcAtop);
                }

                // The text gets its own LayoutParams object rather than sharing the one assigned
                // to the layout and the spinner.
                layoutPar = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.WrapContent,
                    ViewGroup.LayoutParams.WrapContent);
                layoutPar.Gravity = GravityFlags.Center;
                var txt = new TextView(Context);


                txt.Text = text;
                txt.SetTextColor(SettingsService.IsNightMode ? AColor.White : new AColor(ContextCompat.GetColor(Context, Resource.Color.dark_theme_text_color_primary)));
                txt.TextSize = 15;
                txt.LayoutParameters = layoutPar;

                layout.AddView(pb);
                layout.AddView(txt);

                // Only the views are built on the calling thread. Creating and showing the dialog
                // and storing it in the field all happen in this UI-thread callback.
                Context.RunOnUiThread(() =>
                {
                    var builder = new AlertDialog.Builder(Context);
                    builder.SetCancelable(isCancellable);
                    builder.SetView(layout);


                    dialog = builder.Create();
                    dialog.Show();

                    dialog.CancelEvent += Dialog_CancelEvent;

                    // After Show, the window size is set to wrap its content, so the dialog
                    // shrinks to fit the spinner and text.
                    if (dialog.Window is object)
                    {
                        var lp = new WindowManagerLayoutParams();
                        lp.CopyFrom(dialog.Window.Attributes);
                        lp.Width = WindowManagerLayoutParams.WrapContent;
                        lp.Height = WindowManagerLayoutParams.WrapContent;
                        dialog.Window.Attributes = lp;
                    }
                });

            }
            catch(Exception ex)
            {
                _analyticsService.LogError(ex);
            }
        }

        /// <summary>
        /// Passes the dialog's cancel on to CancelEvent subscribers. Any exception thrown by a
        /// subscriber is swallowed.
        /// </summary>
        private void Dialog_CancelEvent(object sender, EventArgs e)
        {
            try
            {
                CancelEvent?.Invoke(null, EventArgs.Empty);
            }
            catch
            {
            }
        }
    }
}
