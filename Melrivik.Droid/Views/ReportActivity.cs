/*
 * The report screen sets the report layout and a toolbar whose up arrow acts as back; no further
 * code runs here.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.ViewPager.Widget;
using Melrivik.Core;
using Melrivik.Core.ViewModels;
using Melrivik.Droid.Adapters;
using Melrivik.Droid.Listeners;
using CheeseBind;
using Google.Android.Material.Tabs;
using MvvmCross.DroidX.RecyclerView;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ReportActivity : BaseActivity<ReportViewModel>
    {
        [BindView(Resource.Id.toolbar)]
        Toolbar toolbar;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_report);
            // The toolbar is bound during SetContentView, so that call has to run first.
            SetToolbar(toolbar, true);
        }
    }
}
