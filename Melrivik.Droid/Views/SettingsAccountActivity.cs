/*
 * Hosts the account settings screen for SettingsAccountViewModel. After the base setup it inflates
 * the layout and wires the toolbar. It then gives the frames list a horizontal layout manager
 * before handing that list to OptimizeRecyclerView.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using Melrivik.Core.ViewModels;
using static Melrivik.Data.Models.Enums;
using Melrivik.Droid.Common;
using CheeseBind;
using MvvmCross.DroidX.RecyclerView;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class SettingsAccountActivity : BaseActivity<SettingsAccountViewModel>
    {
        [BindView(Resource.Id.ToolbarTop)]
        Toolbar toolbar;

        [BindView(Resource.Id.FramesRecyclerView)]
        MvxRecyclerView framesRecyclerView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Both the toolbar and the frames list live in this layout, so it is inflated before
            // either of them is touched.
            SetContentView(Resource.Layout.activity_settings_account);

            SetToolbar(toolbar, true);

            // Frames scroll sideways in a single row.
            framesRecyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Horizontal, false));
            // Here the layout manager is set before the optimization call; the other screens make
            // that call first.
            OptimizeRecyclerView(framesRecyclerView);
        }
    }
}
