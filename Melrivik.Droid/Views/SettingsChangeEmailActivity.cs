/*
 * Change-email screen in portrait, typed to SettingsChangeEmailViewModel. AdjustPan keeps the
 * focused input above the keyboard. The layout is inflated before the toolbar from it is passed to
 * SetToolbar.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Melrivik.Core.ViewModels;
using CheeseBind;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class SettingsChangeEmailActivity : BaseActivity<SettingsChangeEmailViewModel>
    {
        [BindView(Resource.Id.ToolbarTop)]
        Toolbar toolbar;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_settings_change_email);

            SetToolbar(toolbar, true);
        }
    }
}
