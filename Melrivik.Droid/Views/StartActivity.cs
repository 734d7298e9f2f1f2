/*
 * Hosts the start screen: a portrait activity with a toolbar and two swipeable tabs, login first
 * and registration second. Each tab pairs a fragment type with its view model type and a view
 * model request.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.Widget;
using AndroidX.ViewPager.Widget;
using Melrivik.Core.ViewModels;
using Melrivik.Droid.Adapters;
using CheeseBind;
using Google.Android.Material.Tabs;
using MvvmCross.ViewModels;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class StartActivity : BaseActivity<StartViewModel>
    {
        [BindView(Resource.Id.toolbar)]
        private Toolbar toolbar;

        [BindView(Resource.Id.viewPager)]
        private ViewPager viewPager;

        [BindView(Resource.Id.tabLayout)]
        private TabLayout tabLayout;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_start);

            SetToolbar(toolbar);
            DoubleClickToBack = true;

            // The order of this list sets the tab order: page 0 is LoginFragment and page 1 is
            // RegisterFragment.
            viewPager.Adapter = new MvxFragmentPagerAdapter(this, SupportFragmentManager,
                new List<FragmentInfo>
                {
                    new FragmentInfo("LOGOWANIE", typeof(LoginFragment), typeof(LoginViewModel), 
                        new MvxViewModelRequest<LoginViewModel>()),
                    new FragmentInfo("REJESTRACJA", typeof(RegisterFragment), typeof(RegisterViewModel),
                        new MvxViewModelRequest<RegisterViewModel>())
                });

            // Must follow the adapter assignment, since TabLayout creates one tab per adapter page
            // and takes the tab labels from the adapter's page titles.
            tabLayout.SetupWithViewPager(viewPager);
        }
    }
}
