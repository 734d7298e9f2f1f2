/*
 * Lists notifications with swipe-to-dismiss rows and a toolbar action that deletes all of them.
 * The list is set up like the other list screens, and then an ItemTouchHelper with
 * SwipeToDismissTouchHelperCallback is attached for swipe gestures. The view model's
 * RestoreItemEvent makes the whole list redraw on the UI thread.
 */
using System;
using AndroidX.RecyclerView.Widget;
using CheeseBind;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using AndroidX.AppCompat.Widget;
using MvvmCross.Plugin.Visibility;
using MvvmCross.DroidX.RecyclerView;
using Melrivik.Core.ViewModels;
using Melrivik.Droid.Common;
using Android.Views;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class NotificationsActivity : BaseActivity<NotificationsViewModel>
    {
        [BindView(Resource.Id.toolbar)]
        private Toolbar toolbar;
        [BindView(Resource.Id.recyclerView)]
        private MvxRecyclerView recyclerView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.notifications_view);
            SetToolbar(toolbar);
            OptimizeRecyclerView(recyclerView);

            // The helper works on the list it is attached to, and its callback decides what a
            // swipe does to a row.
            var touchHelper = new ItemTouchHelper(new SwipeToDismissTouchHelperCallback());
            touchHelper.AttachToRecyclerView(recyclerView);

            ViewModel.RestoreItemEvent += RestoreItemEvent_Handler;
        }

        protected override void OnDestroy()
        {
            ViewModel.RestoreItemEvent -= RestoreItemEvent_Handler;

            base.OnDestroy();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.toolbar_menu_with_delete, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_delete:
                    
                    // This action removes every notification at once, not a single one.
                    ViewModel.DeleteAll();

                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void RestoreItemEvent_Handler(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                // Redraws every row from the current data, so a row moved by a swipe is drawn
                // again in its place.
                recyclerView.GetAdapter().NotifyDataSetChanged();
            });
        }
    }
}
