/*
 * Runs the app's home screen: a navigation drawer, a tab pager of fragments, a started
 * synchronization service and an animated gift icon. A drawer selection is only remembered in
 * navItemId while the drawer closes. The navigation itself runs in the DrawerClosed handler, after
 * the drawer has finished sliding, which then clears navItemId. OnCreate also reads a "show" extra
 * from the launching intent to open a conversation or the notifications list, and honours the
 * static MainViewModel.showSettings flag. The view model's gift events start and stop a rotation
 * on rewardImageView, and OnDestroy removes the handlers OnCreate added.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android;
using Android.OS;
using Android.Views;
using Android.Content.PM;
using AndroidX.Core.View;
using CheeseBind;
using MvvmCross.ViewModels;
using Melrivik.Core;
using Melrivik.Core.ViewModels;
using static Melrivik.Data.Models.Enums;
using Melrivik.Droid.Adapters;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.ViewPager.Widget;
using AndroidX.DrawerLayout.Widget;
using Google.Android.Material.Tabs;
using Google.Android.Material.Navigation;
using Android.Widget;
using Melrivik.Droid.Services;
using Android.Content;
using Android.Content.Res;
using Android.Views.Animations;
using Orientation = Android.Widget.Orientation;
using Color = Android.Graphics.Color;
using PorterDuff = Android.Graphics.PorterDuff;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Melrivik.Droid.Views
{
    [Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : BaseActivity<MainViewModel>, NavigationView.IOnNavigationItemSelectedListener
    {
        [BindView(Resource.Id.toolbar)]
        private Toolbar toolbar;
        [BindView(Resource.Id.drawer_layout)]
        private DrawerLayout drawer;
        [BindView(Resource.Id.nav_view)]
        private NavigationView navigationView;
        [BindView(Resource.Id.tabLayout)]
        private TabLayout tabLayout;
        [BindView(Resource.Id.mainViewPager)]
        private ViewPager viewPager;
        [BindView(Resource.Id.rewardImageView)]
        public ImageView rewardImageView;

        /// <summary>
        /// Static reference, set in OnCreate to the most recently created instance.
        /// </summary>
        public static MainActivity mainActivity;

        /// <summary>
        /// Id of the drawer item chosen but not yet acted on; 0 means nothing is pending.
        /// </summary>
        private int navItemId;

        public override void OnBackPressed()
        {
            // With the drawer open, Back only closes it and does not leave the screen.
            if (drawer.IsDrawerOpen(GravityCompat.Start))
            {
                drawer.CloseDrawer(GravityCompat.Start);
                return;
            }

            base.OnBackPressed();
        }

        public bool OnNavigationItemSelected(IMenuItem item)
        {
            var closeDrawer = true;

            // The id is stored rather than acted on, so Drawer_DrawerClosed can navigate once the
            // drawer is shut.
            navItemId = item.ItemId;

            if (navItemId == Resource.Id.nav_learn || navItemId == Resource.Id.nav_ranking || navItemId == Resource.Id.nav_settings ||
                navItemId == Resource.Id.nav_friends || navItemId == Resource.Id.nav_shop || navItemId == Resource.Id.nav_vip)
            {
                closeDrawer = true;
            }

            // closeDrawer is true on every path, so each selection closes the drawer and is
            // reported as handled.
            if (closeDrawer)
            {
                drawer.CloseDrawer(GravityCompat.Start);
            }

            return closeDrawer;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.toolbar_menu_with_bug, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_bug:
                    ViewModel.ReportBug();
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void Drawer_DrawerClosed(object sender, DrawerLayout.DrawerClosedEventArgs e)
        {
            // A close with no pending selection, such as a swipe or Back, finds navItemId at 0 and
            // navigates nowhere.
            if (navItemId != 0)
            {
                switch (navItemId)
                {
                    case Resource.Id.nav_learn:
                        ViewModel.ShowLearn();
                        break;
                    // Favorites and statistics are dispatched here too, although the id list in
                    // OnNavigationItemSelected does not name them; their drawer closes anyway.
                    case Resource.Id.nav_favorites:
                        ViewModel.ShowFavorites();
                        break;
                    case Resource.Id.nav_statistics:
                        ViewModel.ShowStatistics();
                        break;
                    case Resource.Id.nav_ranking:
                        ViewModel.ShowRanking();
                        break;
                    case Resource.Id.nav_settings:
                        ViewModel.ShowSettings();
                        break;
                    case Resource.Id.nav_friends:
                        ViewModel.ShowFriends();
                        break;
                    case Resource.Id.nav_shop:
                        ViewModel.ShowShop();
                        break;
                    case Resource.Id.nav_vip:
                        ViewModel.ShowVip();
                        break;
                }
            }

            // Reset after every close so a later close without a selection does not repeat the
            // last navigation.
            navItemId = 0;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            DoubleClickToBack = true; // always MainActivity
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.main_view);
            SetToolbar(toolbar, withBackArrow: false);

            InitAuditApp();

            // The toggle ties the toolbar's drawer icon to the drawer, and SyncState sets the icon
            // to match the drawer's current open or closed state.
            var toggle = new ActionBarDrawerToggle(this, drawer, toolbar, Resource.String.navigation_drawer_open, Resource.String.navigation_drawer_close);
            drawer.AddDrawerListener(toggle);
            toggle.SyncState();

            navigationView.SetNavigationItemSelectedListener(this);

            drawer.DrawerClosed += Drawer_DrawerClosed;

            // The learn tab is always present.
            var fragments = new List<FragmentInfo>
            {
                new FragmentInfo(nameof(MainLearnFragment), typeof(MainLearnFragment), typeof(MainLearnViewModel), new MvxViewModelRequest<MainLearnViewModel>())
            };

            // An expired VIP date puts the VIP tab first: a date that passed yesterday gives tabs
            // [VIP, Learn], while a date still in the future gives only [Learn].
            if (ViewModel.userService.User.VipExpiredDate < DateTime.UtcNow)
            {
                fragments.Insert(0, new FragmentInfo(nameof(MainVipFragment), typeof(MainVipFragment), 
                                                    typeof(MainVipViewModel), new MvxViewModelRequest<MainVipViewModel>()));
            }

            viewPager.Adapter = new MvxFragmentStatePagerAdapter(this, SupportFragmentManager, fragments);
            // With autoRefresh set to true the tabs follow the adapter's pages; the ripple on the
            // tabs is then removed.
            tabLayout.SetupWithViewPager(viewPager, true);
            tabLayout.TabRippleColor = null;

            // SynchronizationService is started on every creation of this activity.
            StartService(new Intent(this, typeof(SynchronizationService)));

            // notification
            var show = this.Intent.GetStringExtra("show");

            if (!string.IsNullOrEmpty(show))
            {
                if (show.StartsWith("conversationsView="))
                {
                    // Everything after the prefix must parse as a Guid or Guid.Parse throws;
                    // Replace removes every occurrence of the prefix, not only the leading one.
                    ViewModel.ShowConversation(Guid.Parse(show.Replace("conversationsView=", string.Empty)));
                }
                else if (show == "notificationsView")
                {
                    // Only the exact value "notificationsView" opens notifications; any other
                    // value is ignored.
                    ViewModel.ShowNotificationsCommand.Execute();
                }
            }

            // redirection from other views
            if (MainViewModel.showSettings)
            {
                // The static flag is cleared before navigating so that only one creation acts on
                // it.
                MainViewModel.showSettings = false;
                ViewModel.ShowSettings();
            }

            // activity instance
            mainActivity = this;

            // gift
            ViewModel.StartGiftAnimationEvent += StartGiftAnimationEvent_Handler;
            // Both handlers are attached before InitGift, so any event raised while it runs
            // reaches them.
            ViewModel.StopGiftAnimationEvent += StopGiftAnimationEvent_Handler;
            ViewModel.InitGift();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The FCM token is refreshed on every resume, not only at creation.
            ViewModel.UpdateFcmToken();
        }

        protected override void OnDestroy()
        {
            // Detaches the handlers attached in OnCreate.
            drawer.DrawerClosed -= Drawer_DrawerClosed;

            ViewModel.StartGiftAnimationEvent -= StartGiftAnimationEvent_Handler;
            ViewModel.StopGiftAnimationEvent -= StopGiftAnimationEvent_Handler;

            base.OnDestroy();
        }

        private void InitAuditApp()
        {
        }

        private void StartGiftAnimationEvent_Handler(object sender, EventArgs e)
        {
            // RunOnUiThread lets the view model raise the event from any thread while the view is
            // touched only on the UI thread.
            RunOnUiThread(() =>
            {
                var animation = AnimationUtils.LoadAnimation(this, Resource.Drawable.rotate);
                rewardImageView.StartAnimation(animation);
            });
        }

        private void StopGiftAnimationEvent_Handler(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                // Stopping is skipped unless an animation is attached and has started;
                // ClearAnimation ends the view animation and Animate().Cancel() stops any property
                // animation on the same view.
                if (rewardImageView.Animation != null && rewardImageView.Animation.HasStarted)
                {
                    rewardImageView.ClearAnimation();
                    rewardImageView.Animate().Cancel();
                }
            });
        }
    }
}
