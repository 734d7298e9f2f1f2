/*
 * Change-password screen in portrait, typed to SettingsChangePasswordViewModel. AdjustPan keeps
 * the focused field above the keyboard, and the toolbar is installed after the layout is inflated.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Melrivik.Core.Services;
using Melrivik.Core.ViewModels;
using CheeseBind;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class SettingsChangePasswordActivity : BaseActivity<SettingsChangePasswordViewModel>
    {
        [BindView(Resource.Id.ToolbarTop)]
        Toolbar toolbar;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // This has to come before SetToolbar, because the toolbar is part of this layout.
            SetContentView(Resource.Layout.activity_settings_change_password);

            SetToolbar(toolbar, true);
        }
    }
}
