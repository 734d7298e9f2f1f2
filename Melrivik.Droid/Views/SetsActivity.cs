/*
 * Lists sets with a toolbar search box and a sort action. Filtering runs on every change of the
 * search text, with each new string going to the view model's SearchItems, while the sort item
 * opens the view model's sort popup.
 */
using AndroidX.RecyclerView.Widget;
using CheeseBind;
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.Widget;
using MvvmCross.DroidX.RecyclerView;
using Melrivik.Core.ViewModels;
using Android.Views;
using Android.Views.InputMethods;
using Android.Runtime;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class SetsActivity : BaseActivity<SetsViewModel>
    {
        [BindView(Resource.Id.toolbar)]
        private Toolbar toolbar;
        [BindView(Resource.Id.recyclerView)]
        private MvxRecyclerView recyclerView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.sets_view);
            SetToolbar(toolbar);
            OptimizeRecyclerView(recyclerView);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.toolbar_menu_with_search, menu);

            var searchItem = menu.FindItem(Resource.Id.action_search);
            SetSearchView(searchItem.ActionView.JavaCast<SearchView>());
            // Subscribing to QueryTextChange ties the filter to each change of the text rather
            // than to submitting it.
            searchView.QueryTextChange += SearchView_QueryTextChange;

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_sort:
                    ViewModel.ShowSortPopup();
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void SearchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            // e.NewText is the whole current query, and it is empty once the box is cleared, so
            // clearing also triggers a search.
            ViewModel.SearchItems(e.NewText);
        }
    }
}
