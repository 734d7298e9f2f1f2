/*
 * Shows two tabs in a pager, one with the friends list and one with friend requests; each is a
 * fragment paired with its own view model request. The tab strip takes its titles from the pager
 * adapter.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.Widget;
using AndroidX.ViewPager.Widget;
using Melrivik.Core;
using Melrivik.Core.ViewModels;
using Melrivik.Droid.Adapters;
using CheeseBind;
using Google.Android.Material.Tabs;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class FriendsActivity : BaseActivity<FriendsViewModel>
    {
        [BindView(Resource.Id.toolbar)]
        Toolbar toolbar;

        [BindView(Resource.Id.viewPager)]
        ViewPager viewPager;

        [BindView(Resource.Id.tabLayout)]
        TabLayout tabLayout;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_friends);
            SetToolbar(toolbar, true);

            // Tab order follows this list: friends at index 0 and requests at index 1.
            viewPager.Adapter = new MvxFragmentPagerAdapter(this, SupportFragmentManager, new List<FragmentInfo>
            {
                new FragmentInfo("PRZYJACIELE", typeof(FriendsListFragment), typeof(FriendsListViewModel), new MvvmCross.ViewModels.MvxViewModelRequest<FriendsListViewModel>()),
                new FragmentInfo("ZAPROSZENIA", typeof(FriendsRequestsFragment), typeof(FriendsRequestsViewModel), new MvvmCross.ViewModels.MvxViewModelRequest<FriendsRequestsViewModel>()),
            });

            // The true argument makes the tabs refresh when the adapter's data changes.
            tabLayout.SetupWithViewPager(viewPager, true);
        }
    }
}
