/*
 * Shows the categories screen: a list in an MvxRecyclerView bound to CategoriesViewModel, with a
 * search box in the toolbar whose text is passed to the view model on each change so it can filter
 * the items.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Melrivik.Core.ViewModels;
using CheeseBind;
using MvvmCross.DroidX.RecyclerView;
using static AndroidX.AppCompat.Widget.SearchView;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class CategoriesActivity : BaseActivity<CategoriesViewModel>
    {
        [BindView(Resource.Id.toolbar)]
        private Toolbar toolbar;

        [BindView(Resource.Id.recyclerView)]
        private MvxRecyclerView recyclerView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_categories);

            SetToolbar(toolbar);
            OptimizeRecyclerView(recyclerView);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.search_menu, menu);

            var searchItem = menu.FindItem(Resource.Id.action_search);
            // The menu's action view is cast to the AndroidX SearchView and handed to the base
            // class; the text-change handler is then attached to the inherited searchView field,
            // so SetSearchView must run first.
            SetSearchView(searchItem.ActionView.JavaCast<SearchView>());
            searchView.QueryTextChange += SearchView_QueryTextChange;

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Fires on every text change, including when the box is cleared, so the view model
        /// receives partial queries and an empty string as well as full words.
        /// </summary>
        private void SearchView_QueryTextChange(object sender, QueryTextChangeEventArgs e)
        {
            ViewModel.SearchItems(e.NewText);
        }
    }
}
