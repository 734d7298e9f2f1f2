/*
 * Shows the view model's folders and sets in a RecyclerView. The adapter is built on the first
 * RefreshAdapterEvent and refreshed on later ones. Search text and the sort item go straight to
 * the view model, while taps and context-menu choices are mapped back to items by adapter
 * position. The activity subscribes in OnCreate and unsubscribes in OnDestroy, so the view model
 * stops calling it once it is destroyed.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using CheeseBind;
using Melrivik.Core.ViewModels;
using Melrivik.Data.Models.ViewModels;
using Melrivik.Droid.Adapters;
using static Melrivik.Data.Models.Enums;
using SearchView = AndroidX.AppCompat.Widget.SearchView;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Melrivik.Droid.Views
{
    /// <summary>
    /// Lists the user's folders and sets: a tap opens a folder or starts a set, the context menu
    /// edits or deletes.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ManageFolderSetsActivity : BaseActivity<ManageFolderSetsViewModel>
    {
        /// <summary>
        /// Position of the row whose context menu was opened; it is set by the adapter callback and
        /// read when a menu item is chosen.
        /// </summary>
        private int _contextMenuItemPosition;
        private ContextMenuRecyclerViewAdapter<ManageSetItemModel> adapter;

        [BindView(Resource.Id.toolbar)]
        private Toolbar toolbar;
        [BindView(Resource.Id.recyclerView)]
        private RecyclerView recyclerView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_manage_folder_sets);
            SetToolbar(toolbar, true);
            OptimizeRecyclerView(recyclerView);

            ViewModel.RefreshAdapterEvent += RefreshAdapterEvent_Handler;
        }

        protected override void OnDestroy()
        {
            ViewModel.RefreshAdapterEvent -= RefreshAdapterEvent_Handler;
            base.OnDestroy();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.toolbar_menu_with_search, menu);
            SetSearchView(menu.FindItem(Resource.Id.action_search).ActionView.JavaCast<SearchView>());
            // Every change of the query, including clearing it, sends the full text to
            // SearchItems.
            searchView.QueryTextChange += (s, e) => ViewModel.SearchItems(e.NewText);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_sort)
            {
                ViewModel.ShowSortPopup();
            }

            // Other items fall through to the base class.
            return base.OnOptionsItemSelected(item);
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            // The item comes from the adapter's current list at the stored position.
            var manageItem = adapter.Items[_contextMenuItemPosition];

            switch (item.ItemId)
            {
                case Resource.Id.action_edit:
                    ViewModel.Edit(manageItem);
                    break;
                case Resource.Id.action_delete:
                    ViewModel.Delete(manageItem);
                    break;
            }

            return base.OnContextItemSelected(item);
        }

        private void RefreshAdapterEvent_Handler(object sender, EventArgs e)
        {
            // Adapter work is run on the UI thread, whatever thread raised the event.
            RunOnUiThread(() =>
            {
                if (adapter == null)
                {
                    recyclerView.SetLayoutManager(new LinearLayoutManager(this));
                    // The adapter gets a copy of Data, so later changes reach it only through
                    // Update. The click lambda reads adapter.Items at click time, so it sees the
                    // list from the latest Update.
                    adapter = new ContextMenuRecyclerViewAdapter<ManageSetItemModel>(AndroidAdapterType.ManageFolderSets, ViewModel.Data.ToList(), Resource.Layout.row_folder_set,
                        (s, p) => ViewModel.ItemClick(adapter.Items[p.Position]), (pos) => { _contextMenuItemPosition = pos; }, Resource.Menu.manage_set_list_context_menu);
                    recyclerView.SetAdapter(adapter);
                    // The context menu is registered once, together with the adapter.
                    RegisterForContextMenu(recyclerView);
                }
                else
                {
                    adapter.Update(ViewModel.Data.ToList());
                }
            });
        }
    }
}
