/*
 * The friends tab lists friends in a recycler view. A tap selects a user, and a long-press menu
 * offers writing a message, deleting or selecting. The adapter is rebuilt each time the view is
 * created, from the view model's current friends, and RefreshAdapterEvent replaces its items on
 * the activity's UI thread. Subscriptions made in OnCreateView are removed in OnDestroyView, so
 * each view lifetime holds one of each.
 */
using System;
using System.Linq;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Melrivik.Core;
using Melrivik.Core.ViewModels;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using Melrivik.Droid.Adapters;
using Melrivik.Droid.Listeners;
using CheeseBind;

namespace Melrivik.Droid.Views
{
    [Register("melrivik.droid.views.FriendsListFragment")]
    public class FriendsListFragment : BaseFragment<FriendsListViewModel>
    {
        /// <summary>
        /// Position of the last long-pressed row in this fragment, set through the adapter
        /// callback.
        /// </summary>
        private int _contextMenuItemPosition;
        ContextMenuRecyclerViewAdapter<FriendModel> adapter;

        protected override int FragmentId => Resource.Layout.fragment_friends_list;

        [BindView(Resource.Id.recyclerView)]
        RecyclerView recyclerView;

        public EventHandler<PositionEventArgs> ItemClickEvent { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            // recyclerView is bound by the base OnCreateView, so it is usable only after that
            // call.
            OptimizeRecyclerView(recyclerView);

            // Added before the adapter is constructed, since the adapter stores the delegate value
            // it is given and later additions would not reach it.
            ItemClickEvent += ItemClickEvent_Handler;
            ViewModel.RefreshAdapterEvent += RefreshAdapterEvent_Handler;
            recyclerView.SetLayoutManager(new LinearLayoutManager(Activity));
            adapter = new ContextMenuRecyclerViewAdapter<FriendModel>(AndroidAdapterType.Friends, ViewModel.Friends.ToList(), Resource.Layout.row_friend, ItemClickEvent, (pos) =>
            {
                _contextMenuItemPosition = pos;
            }, Resource.Menu.context_menu_friends);

            recyclerView.SetAdapter(adapter);
            RegisterForContextMenu(recyclerView);

            return view;
        }

        public override void OnDestroyView()
        {
            ItemClickEvent -= ItemClickEvent_Handler;
            ViewModel.RefreshAdapterEvent -= RefreshAdapterEvent_Handler;
            base.OnDestroyView();
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            // Every fragment of the pager is asked until one handles the item, so a position
            // outside this fragment's own list finds no friend here.
            var friend = adapter.Items.ElementAtOrDefault(_contextMenuItemPosition);

            if (friend != null)
            {
                switch (item.ItemId)
                {                    
                    case Resource.Id.action_write_message_friend:
                        {
                            ViewModel.SendMessage(friend.User, false);
                            // Returning true stops the menu item from being offered to the pager's
                            // other fragments.
                            return true;
                        }
                    case Resource.Id.action_delete_friend:
                        {
                            ViewModel.Delete(friend.FriendId, friend.Name);
                            return true;
                        }
                    case Resource.Id.action_select_friend:
                        {
                            ViewModel.SelectUser(friend);
                            return true;
                        }
                }
            }

            return base.OnContextItemSelected(item);
        }

        private void ItemClickEvent_Handler(object sender, PositionEventArgs e)
        {
            // Taps come from rows of this adapter, so the position is used as an index directly.
            var friend = adapter.Items[e.Position];

            if (friend != null)
            {
                ViewModel.SelectUser(friend);
            }
        }

        private void RefreshAdapterEvent_Handler(object sender, EventArgs e)
        {
            // Posted through the hosting activity because the adapter's views must be touched on
            // the UI thread.
            Activity.RunOnUiThread(() =>
            {
                adapter.Update(ViewModel.Friends.ToList());
            });
        }
    }
}
