/*
 * Shows a conversation as a reversed list under a toolbar with a back arrow. Paging, scrolling,
 * keyboard hiding and menu refresh are driven by view model events that are subscribed in OnCreate
 * and removed in OnDestroy. A layout-change listener on the list keeps its content in place when
 * the list's height shrinks. The options menu is chosen by whether the user is blocked, and block
 * and report choices are forwarded to the view model.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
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
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class ConversationActivity : BaseActivity<ConversationViewModel>, View.IOnLayoutChangeListener
    {
        [BindView(Resource.Id.toolbar)]
        Toolbar toolbar;

        [BindView(Resource.Id.recyclerView)]
        MvxRecyclerView recyclerView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_conversation);
            SetToolbar(toolbar, true);
            OptimizeRecyclerView(recyclerView);

            // With ReverseLayout, position 0 is drawn at the bottom, so scrolling to position 0
            // shows the list's first item at the bottom edge.
            LinearLayoutManager linearLayoutManager = new LinearLayoutManager(this)
            {
                ReverseLayout = true
            };

            var scrollListener = new XamarinRecyclerViewOnScrollListener(linearLayoutManager);

            recyclerView.SetLayoutManager(linearLayoutManager);
            // More messages are requested from the view model whenever the scroll listener raises
            // LoadMoreEvent.
            scrollListener.LoadMoreEvent += async (object sender, EventArgs e) =>
            {
                await ViewModel.LoadMoreMessages();
            };

            recyclerView.ScrollToPosition(0);
            recyclerView.AddOnScrollListener(scrollListener);

            ViewModel.ScrollToLastMessageEvent += ScrollToLastMessageEvent_Handler;
            ViewModel.HideKeyboardEvent += HideKeyboardEvent_Handler;
            ViewModel.RefreshMenuEvent += RefreshMenuEvent_Handler;
            recyclerView.AddOnLayoutChangeListener(this);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // RefreshMenuEvent invalidates the menu so that this runs again and picks the menu for
            // the current blocked state.
            MenuInflater.Inflate(ViewModel.IsBlockedUser ? Resource.Menu.conversation_menu_blocked : Resource.Menu.conversation_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_block_user:
                    {
                        ViewModel.BlockUser();
                        break;
                    }
                case Resource.Id.action_report_user:
                    {
                        ViewModel.ReportUser();
                        break;
                    }
            }

            // Block and report fall through to the base, which still handles the up arrow.
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnDestroy()
        {
            // Unsubscribing keeps the view model from calling into a destroyed activity.
            ViewModel.ScrollToLastMessageEvent -= ScrollToLastMessageEvent_Handler;
            ViewModel.HideKeyboardEvent -= HideKeyboardEvent_Handler;
            ViewModel.RefreshMenuEvent -= RefreshMenuEvent_Handler;
            base.OnDestroy();
        }

        private void HideKeyboardEvent_Handler(object sender, EventArgs e)
        {
            HideSoftKeyboard();
        }

        private void RefreshMenuEvent_Handler(object sender, EventArgs e)
        {
            // InvalidateOptionsMenu touches views, so the call is posted to the UI thread.
            RunOnUiThread(() =>
            {
                InvalidateOptionsMenu();
            });
        }

        private void ScrollToLastMessageEvent_Handler(object sender, EventArgs e)
        {
            recyclerView.SmoothScrollToPosition(0);
        }

        public void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
        {
            // Only a shrinking bottom edge is handled, such as when the resized window makes room
            // for the keyboard: with oldBottom 1800 and bottom 1100, the list is scrolled by 700
            // px so the same rows stay in view.
            if (bottom < oldBottom)
            {
                recyclerView.ScrollBy(0, oldBottom - bottom);
            }
        }
    }
}
