/*
 * Account settings screen typed to SettingsConfigureAccountViewModel. It listens for LogoutEvent
 * from OnCreate until OnDestroy. On logout it stops SynchronizationService.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Melrivik.Core.ViewModels;
using Melrivik.Droid.Services;
using CheeseBind;
using System;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class SettingsConfigureAccountActivity : BaseActivity<SettingsConfigureAccountViewModel>
    {
        [BindView(Resource.Id.ToolbarTop)]
        Toolbar toolbar;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_settings_configure_account);

            SetToolbar(toolbar, true);

            ViewModel.LogoutEvent += LogoutEvent_Handler;
        }

        protected override void OnDestroy()
        {
            // Unsubscribing here means the view model no longer holds a reference to this activity
            // after it is destroyed.
            ViewModel.LogoutEvent -= LogoutEvent_Handler;

            base.OnDestroy();
        }

        private void LogoutEvent_Handler(object sender, EventArgs e)
        {
            // The event can come from any thread, so the stop call is posted to the UI thread.
            RunOnUiThread(() =>
            {
                // If the service is not running, StopService just returns false.
                StopService(new Intent(this, typeof(SynchronizationService)));
            });
        }
    }
}
