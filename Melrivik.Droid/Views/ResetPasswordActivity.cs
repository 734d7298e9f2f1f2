/*
 * Reset-password screen in portrait, typed to ResetPasswordViewModel. AdjustPan pans the window so
 * the focused field stays above the soft keyboard, and the toolbar is installed once the layout is
 * inflated.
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
    public class ResetPasswordActivity : BaseActivity<ResetPasswordViewModel>
    {
        [BindView(Resource.Id.ToolbarTop)]
        Toolbar toolbar;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_reset_password);

            SetToolbar(toolbar, true);
        }
    }
}
