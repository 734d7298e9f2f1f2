/*
 * Lists user sets page by page, with a search that runs on submit. A scroll listener on the list's
 * layout manager raises LoadMoreEvent, which awaits the view model's LoadMoreSets. Gaining focus
 * in the search box sets IsSearchActive, and the view model's CloseSearchViewEvent collapses the
 * box again on the UI thread.
 */
using System;
using AndroidX.RecyclerView.Widget;
using CheeseBind;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using MvvmCross.Plugin.Visibility;
using MvvmCross.DroidX.RecyclerView;
using Melrivik.Core.ViewModels;
using Melrivik.Droid.Adapters;
using Melrivik.Droid.Listeners;
using AndroidX.AppCompat.Widget;
using Android.Views;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class UserSetsActivity : BaseActivity<UserSetsViewModel>, View.IOnFocusChangeListener
    {
        [BindView(Resource.Id.toolbar)]
        private Toolbar toolbar;
        [BindView(Resource.Id.recyclerView)]
        private MvxRecyclerView recyclerView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.user_sets_view);
            SetToolbar(toolbar);
            OptimizeRecyclerView(recyclerView);

            // One LinearLayoutManager instance is given to both the scroll listener and the list,
            // so the listener reads positions from the manager the list actually uses.
            var layoutManager = new LinearLayoutManager(this);
            var scrollListener = new XamarinRecyclerViewOnScrollListener(layoutManager) { };
            recyclerView.SetLayoutManager(layoutManager);
            // The handler is an async lambda, so raising the event does not wait for the load to
            // finish.
            scrollListener.LoadMoreEvent += async (s, e) => await ViewModel.LoadMoreSets();
            recyclerView.AddOnScrollListener(scrollListener);

            ViewModel.CloseSearchViewEvent += CloseSearchViewEvent_Handler;
        }

        protected override void OnDestroy()
        {
            ViewModel.CloseSearchViewEvent -= CloseSearchViewEvent_Handler;

            base.OnDestroy();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.toolbar_menu_with_search, menu);

            var searchItem = menu.FindItem(Resource.Id.action_search);
            SetSearchView(searchItem.ActionView.JavaCast<SearchView>());
            // The search runs only when the query is submitted, not on each keystroke.
            searchView.QueryTextSubmit += SearchView_QueryTextSubmit;
            searchView.SetOnQueryTextFocusChangeListener(this);

            return base.OnCreateOptionsMenu(menu);
        }

        private void SearchView_QueryTextSubmit(object sender, SearchView.QueryTextSubmitEventArgs e)
        {
            ViewModel.SearchItems(e.Query);
        }

        private void CloseSearchViewEvent_Handler(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                // searchView is null until the menu is built, and Iconified false means the box is
                // expanded; it is collapsed only when both checks pass.
                if (searchView != null && !searchView.Iconified)
                {
                    searchView.OnActionViewCollapsed();
                }
            });
        }

        public void OnFocusChange(View v, bool hasFocus)
        {
            // Only gaining focus is reported; losing focus leaves IsSearchActive unchanged.
            if (hasFocus)
            {
                ViewModel.IsSearchActive = true;
            }
        }
    }
}
