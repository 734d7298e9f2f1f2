/*
 * Shop entry screen in portrait, typed to ShopViewModel. After the base setup it inflates the shop
 * layout and installs the top toolbar from it.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Melrivik.Core.ViewModels;
using static Melrivik.Data.Models.Enums;
using Melrivik.Droid.Common;
using CheeseBind;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ShopActivity : BaseActivity<ShopViewModel>
    {
        [BindView(Resource.Id.ToolbarTop)]
        Toolbar toolbar;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_shop);

            SetToolbar(toolbar, true);
        }
    }
}
