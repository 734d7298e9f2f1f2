/*
 * Coin shop screen in portrait, typed to ShopCoinsViewModel. It inflates its layout and then
 * installs the top toolbar.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.Widget;
using Melrivik.Core.ViewModels;
using CheeseBind;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ShopCoinsActivity : BaseActivity<ShopCoinsViewModel>
    {
        [BindView(Resource.Id.ToolbarTop)]
        Toolbar toolbar;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_shop_coins);

            SetToolbar(toolbar, true);
        }
    }
}
