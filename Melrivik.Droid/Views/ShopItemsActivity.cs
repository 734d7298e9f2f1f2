/*
 * Shop item list in portrait, typed to ShopItemsViewModel. After the toolbar is set up, the row
 * layout is chosen from the view model's header text, and then the list is optimized.
 */
using Android.App;
using Android.Content.PM;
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
using Newtonsoft.Json;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ShopItemsActivity : BaseActivity<ShopItemsViewModel>
    {
        [BindView(Resource.Id.ToolbarTop)]
        Toolbar toolbar;

        [BindView(Resource.Id.RecyclerView)]
        MvxRecyclerView recyclerView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_shop_items);

            SetToolbar(toolbar, true);

            // The view model is already available here. When HeaderText equals "Ramki", the frame
            // row layout is used; any other header, null included, gets the plain item row.
            recyclerView.ItemTemplateId = ViewModel.HeaderText == "Ramki" ? Resource.Layout.item_shop_item_frame : Resource.Layout.item_shop_item;

            OptimizeRecyclerView(recyclerView);
        }
    }
}
