/*
 * Shows a user's profile with an achievements grid of three columns. The options menu offers block
 * and report only on another user's profile, and its first title follows IsBlockedUser.
 * RefreshMenuEvent rebuilds the menu; UpdateRecyclerViewEvent sets the list height so it fits
 * every achievement row. Both events are subscribed in OnCreate and removed in OnDestroy.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using Melrivik.Core.ViewModels;
using static Melrivik.Data.Models.Enums;
using Melrivik.Droid.Common;
using CheeseBind;
using MvvmCross.DroidX.RecyclerView;
using System;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class UserProfileActivity : BaseActivity<UserProfileViewModel>
    {
        [BindView(Resource.Id.ToolbarTop)]
        Toolbar toolbar;

        [BindView(Resource.Id.RecyclerView)]
        MvxRecyclerView recyclerView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_user_profile);

            SetToolbar(toolbar, true);

            OptimizeRecyclerView(recyclerView);

            // Three columns, vertical orientation, not reversed.
            var gridLayoutManager = new GridLayoutManager(this, 3, LinearLayoutManager.Vertical, false);
            gridLayoutManager.AutoMeasureEnabled = true;
            recyclerView.SetLayoutManager(gridLayoutManager);

            ViewModel.RefreshMenuEvent += RefreshMenuEvent_Handler;
            // The events may come from any thread, so each handler posts its work to the UI
            // thread.
            ViewModel.UpdateRecyclerViewEvent += UpdateRecyclerViewEvent_Handler;
        }

        protected override void OnDestroy()
        {
            ViewModel.RefreshMenuEvent -= RefreshMenuEvent_Handler;
            ViewModel.UpdateRecyclerViewEvent -= UpdateRecyclerViewEvent_Handler;

            base.OnDestroy();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // On the signed-in user's own profile the ids match, so no menu is inflated there.
            if (ViewModel.userProfile.User.Id != ViewModel.userService.UserId)
            {
                MenuInflater.Inflate(Resource.Menu.menu_more, menu);
                // Item 0 of menu_more gets the toggle title: unblock when the user is already
                // blocked, block otherwise.
                menu.GetItem(0).SetTitle(ViewModel.IsBlockedUser ? "Odblokuj użytkownika" : "Zablokuj użytkownika");
            }

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.block: ViewModel.BlockUser(); break;
                case Resource.Id.report: ViewModel.ReportUser(); break;
            }

            // The base still receives every item, including ones not handled in the switch.
            return base.OnOptionsItemSelected(item);
        }

        private void RefreshMenuEvent_Handler(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                // Makes Android call OnCreateOptionsMenu again, so the block title follows the new
                // state.
                InvalidateOptionsMenu();
            });
        }

        private void UpdateRecyclerViewEvent_Handler(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                // The height is set in pixels, converted from dp for this screen's density.
                var layoutParams = recyclerView.LayoutParameters;
                // Three achievements a row, a partial last row included: 7 achievements give 3 rows,
                // so 3*100+15 = 315 dp.
                layoutParams.Height = AndroidHelper.ConvertDpToPx(this, ((ViewModel.Achievements.Count + 2) / 3) * 100 + 15);
                // Assigning LayoutParameters again requests a new layout, so the new height takes
                // effect.
                recyclerView.LayoutParameters = layoutParams;
            });
        }
    }
}
