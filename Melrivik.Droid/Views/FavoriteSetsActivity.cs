/*
 * Lists the user's favourite sets with tap selection and a long-press context menu, and both pass
 * the chosen set to the view model. The adapter is built lazily on the first RefreshAdapterEvent
 * and updated on later ones, always on the UI thread, and the context menu is registered only at
 * that point. The adapter reports the long-pressed position through a callback, which
 * OnContextItemSelected reads back.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using Melrivik.Core;
using static Melrivik.Data.Models.Enums;
using Melrivik.Droid.Adapters;
using Melrivik.Core.ViewModels;
using CheeseBind;
using Google.Android.Material.Tabs;
using Melrivik.Data.Models.ViewModels;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class FavoriteSetsActivity : BaseActivity<FavoritesViewModel>
    {
        /// <summary>
        /// The last long-pressed row, written by the adapter callback before a context menu item is
        /// chosen.
        /// </summary>
        private int _contextMenuItemPosition;
        ContextMenuRecyclerViewAdapter<SetModel> adapter;

        [BindView(Resource.Id.toolbar)]
        Toolbar toolbar;

        [BindView(Resource.Id.recyclerView)]
        RecyclerView recyclerView;

        public EventHandler<PositionEventArgs> ItemClickEvent { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_favorite_sets);
            SetToolbar(toolbar, true);
            OptimizeRecyclerView(recyclerView);

            // Subscribed before the adapter is built, because the adapter gets the delegate's
            // value at construction; delegates are immutable, so handlers added later would not
            // reach it.
            ItemClickEvent += ItemClickEvent_Handler;
            ViewModel.RefreshAdapterEvent += RefreshAdapterEvent_Handler;
        }

        protected override void OnDestroy()
        {
            ItemClickEvent -= ItemClickEvent_Handler;
            ViewModel.RefreshAdapterEvent -= RefreshAdapterEvent_Handler;
            base.OnDestroy();
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            // Reached only after RegisterForContextMenu, which runs together with adapter
            // creation, so adapter is set here.
            var set = adapter.Items[_contextMenuItemPosition];

            if (set != null)
            {
                switch (item.ItemId)
                {
                    case Resource.Id.action_select_set:
                        {
                            ViewModel.SelectSet(set);
                            break;
                        }
                    case Resource.Id.action_delete_set:
                        {
                            ViewModel.Delete(set.Id, set.Name);
                            break;
                        }
                }
            }

            return base.OnContextItemSelected(item);
        }

        private void ItemClickEvent_Handler(object sender, PositionEventArgs e)
        {
            var set = adapter.Items[e.Position];

            if (set != null)
            {
                ViewModel.SelectSet(set);
            }
        }

        private void RefreshAdapterEvent_Handler(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                // On the first refresh the list has no layout manager or adapter yet, so both are
                // created from a snapshot of the current sets.
                if (adapter == null)
                {
                    recyclerView.SetLayoutManager(new LinearLayoutManager(this));
                    adapter = new ContextMenuRecyclerViewAdapter<SetModel>(AndroidAdapterType.FavoriteSets, ViewModel.Sets.ToList(), Resource.Layout.row_set, ItemClickEvent, (pos) =>
                    {
                        _contextMenuItemPosition = pos;
                    }, Resource.Menu.context_menu_sets);

                    recyclerView.SetAdapter(adapter);
                    RegisterForContextMenu(recyclerView);
                }
                else
                {
                    // Later refreshes pass a fresh copy of the sets to the existing adapter.
                    adapter.Update(ViewModel.Sets.ToList());
                }
            });
        }
    }
}
