/*
 * Shows the appearance items screen for SettingsAppearanceItemsViewModel. Once the layout and
 * toolbar are set, the items list is optimized and then laid out as a grid.
 */
using Android.App;
using Android.Content.PM;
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
    public class SettingsAppearanceItemsActivity : BaseActivity<SettingsAppearanceItemsViewModel>
    {
        [BindView(Resource.Id.ToolbarTop)]
        Toolbar toolbar;

        [BindView(Resource.Id.RecyclerView)]
        MvxRecyclerView recyclerView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The toolbar and the items list both come from this layout, so it is inflated before
            // either is used.
            SetContentView(Resource.Layout.activity_settings_appearance_items);

            SetToolbar(toolbar, true);

            // Unlike on the account screen, the optimization runs here before any layout manager
            // is attached.
            OptimizeRecyclerView(recyclerView);

            // Appearance items are shown in a grid four cells wide.
            recyclerView.SetLayoutManager(new GridLayoutManager(this, 4));
        }
    }
}
