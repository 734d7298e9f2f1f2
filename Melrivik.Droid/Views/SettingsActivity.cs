/*
 * Shows the settings screen and stops the synchronization service when the view model raises
 * LogoutEvent. The handler is attached in OnCreate, after the layout and toolbar are set up. It is
 * detached in OnDestroy before the base teardown, so the view model stops calling into this
 * activity once it is gone.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.Widget;
using Melrivik.Core.Services;
using Melrivik.Core.ViewModels;
using Melrivik.Droid.Services;
using CheeseBind;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class SettingsActivity : BaseActivity<SettingsViewModel>
    {
        [BindView(Resource.Id.ToolbarTop)]
        Toolbar toolbar;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_settings);

            SetToolbar(toolbar, true);

            ViewModel.LogoutEvent += LogoutEvent_Handler;
        }

        protected override void OnDestroy()
        {
            ViewModel.LogoutEvent -= LogoutEvent_Handler;

            base.OnDestroy();
        }

        private void LogoutEvent_Handler(object sender, System.EventArgs e)
        {
            // The stop is posted to the UI thread, because LogoutEvent is not assumed to arrive
            // there.
            RunOnUiThread(() =>
            {
                // On logout the synchronization service is stopped, as on the account
                // configuration screen.
                StopService(new Intent(this, typeof(SynchronizationService)));
            });
        }
    }
}
