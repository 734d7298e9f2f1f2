/*
 * Shows the VIP intro screen: a toolbar, an optional night-mode background, and a ViewPager of
 * four fragment pages, each paired with its own view model through FragmentInfo. A TabLayout
 * serves as the page indicator. Everything is built once in OnCreate after the layout is inflated.
 * SettingsService.IsNightMode is read only at that point, so a later mode change does not repaint
 * a screen that is already open.
 */
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.ViewPager.Widget;
using Melrivik.Core;
using Melrivik.Core.Services;
using Melrivik.Core.ViewModels;
using static Melrivik.Data.Models.Enums;
using Melrivik.Droid.Adapters;
using CheeseBind;
using Google.Android.Material.Tabs;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class VipActivity : BaseActivity<VipViewModel>
    {
        [BindView(Resource.Id.ToolbarTop)]
        Toolbar toolbar;

        [BindView(Resource.Id.TabLayout)]
        public TabLayout tabLayout;

        /// <summary>
        /// Holds the four VIP pages; OnCreate sets its adapter and ties the tab layout to it.
        /// </summary>
        [BindView(Resource.Id.ViewPager)]
        ViewPager viewPager;

        [BindView(Resource.Id.RelativeLayout)]
        RelativeLayout layout;

        /// <summary>
        /// Each FragmentInfo names the fragment type, its view model type and a request that builds
        /// that view model, so the adapter can create each page when needed.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Inflated before the night-mode check, because the background change targets the
            // RelativeLayout bound from this content.
            SetContentView(Resource.Layout.activity_vip);

            SetToolbar(toolbar, true);

            // In night mode the dark background replaces the one from the layout.
            if (SettingsService.IsNightMode)
            {
                layout.SetBackgroundResource(Resource.Drawable.dark_image_background);
            }

            // Four intro pages with empty titles, in fixed order; the tab dots show one per page
            // in this order.
            viewPager.Adapter = new MvxFragmentStatePagerAdapter(this, SupportFragmentManager, new List<FragmentInfo>()
            {
                new FragmentInfo(string.Empty, typeof(VipFirstFragment), typeof(VipFirstViewModel), new MvxViewModelRequest<VipFirstViewModel>()),
                new FragmentInfo(string.Empty, typeof(VipSecondFragment), typeof(VipSecondViewModel), new MvxViewModelRequest<VipSecondViewModel>()),
                new FragmentInfo(string.Empty, typeof(VipThirdFragment), typeof(VipThirdViewModel), new MvxViewModelRequest<VipThirdViewModel>()),
                new FragmentInfo(string.Empty, typeof(VipFourthFragment), typeof(VipFourthViewModel), new MvxViewModelRequest<VipFourthViewModel>())
            });
            // The second argument is true so the tabs follow later changes to the adapter.
            tabLayout.SetupWithViewPager(viewPager, true);
        }
    }
}
