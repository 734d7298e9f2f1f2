/*
 * Shows the conversations screen: after the base setup it inflates conversations_view, installs
 * the toolbar and tunes the list, then adds an info action to the toolbar menu, tints it white and
 * forwards its taps to the view model's ShowInfo.
 */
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
using Melrivik.Droid.Listeners;
using Android.Views;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ConversationsActivity : BaseActivity<ConversationsViewModel>
    {
        [BindView(Resource.Id.toolbar)]
        private Toolbar toolbar;
        [BindView(Resource.Id.recyclerView)]
        private MvxRecyclerView recyclerView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The layout is set before the toolbar and list are passed on, since both views come
            // from it.
            SetContentView(Resource.Layout.conversations_view);
            SetToolbar(toolbar);
            OptimizeRecyclerView(recyclerView);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.toolbar_menu_with_info, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            base.OnPrepareOptionsMenu(menu);

            // Android calls this each time the menu is prepared, so the info icon is tinted white
            // again after every rebuild.
            UpdateMenuItemColor(menu.FindItem(Resource.Id.action_info), Color.White);

            // Returning true lets Android show the menu whatever the base call returned.
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_info:
                    ViewModel.ShowInfo();
                    break;
            }

            // Every item, handled here or not, is still passed to the base class.
            return base.OnOptionsItemSelected(item);
        }
    }
}
