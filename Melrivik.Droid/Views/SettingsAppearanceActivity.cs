/*
 * Lets the user edit a character's look and save it. Toolbar items ask the view model for a random
 * look or a sex choice. When the view model raises SaveChangesEvent, the handler draws the image
 * layout into a bitmap, stores it on the current user together with the JSON form of the
 * appearance, flags the user for sync and calls UpdateUser. While HasChanges is true, back asks
 * for confirmation first. The subscription made in OnCreate is removed in OnDestroy.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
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
using FFImageLoading.Cross;
using MvvmCross.DroidX.RecyclerView;
using Newtonsoft.Json;
using System;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class SettingsAppearanceActivity : BaseActivity<SettingsAppearanceViewModel>
    {
        [BindView(Resource.Id.ToolbarTop)]
        Toolbar toolbar;

        [BindView(Resource.Id.ImageLayout)]
        Android.Widget.FrameLayout imageLayout;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_settings_appearance);

            SetToolbar(toolbar, true);

            // Paired with the removal in OnDestroy, so the view model stops calling into this
            // activity after it is destroyed.
            ViewModel.SaveChangesEvent += SaveChangesEvent_Handler;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_reload_sex, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            base.OnPrepareOptionsMenu(menu);

            // Both items come from menu_reload_sex, which OnCreateOptionsMenu inflates.
            var randomizationMenuItem = menu.FindItem(Resource.Id.random);
            var sexMenuItem = menu.FindItem(Resource.Id.sex);

            // The icons are tinted white each time the menu is prepared.
            UpdateMenuItemColor(randomizationMenuItem, Android.Graphics.Color.White);
            UpdateMenuItemColor(sexMenuItem, Android.Graphics.Color.White);

            // Returning true keeps the menu shown.
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.random: ViewModel.SetRandomAppearance(); break;
                case Resource.Id.sex: ViewModel.SelectSex(); break;
            }

            // The base still receives every item, including ones not handled in the switch.
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            if (ViewModel.HasChanges)
            {
                // Leaving needs confirmation. Cancel runs an empty action, so the activity stays
                // open.
                ViewModel.ShowPopup("Informacja", "Czy chcesz wyjść bez zapisywania zmian?", "Potwierdź", () =>
                {
                    base.OnBackPressed();
                },
                "Anuluj", () => { }, true);
            }
            else
            {
                base.OnBackPressed();
            }
        }

        protected override void OnDestroy()
        {
            ViewModel.SaveChangesEvent -= SaveChangesEvent_Handler;

            base.OnDestroy();
        }

        private void SaveChangesEvent_Handler(object sender, EventArgs e)
        {
            // Captures the image layout as it is drawn now, so the stored picture matches the
            // appearance that is saved with it.
            ViewModel.userService.User.Image = ViewToBitmap(imageLayout);
            ViewModel.userService.User.Appearance = JsonConvert.SerializeObject(ViewModel.CharacterAppearanceModel);
            // Set before UpdateUser, so the stored record carries the flag.
            ViewModel.userService.User.NeedSyncUserData = true;

            ViewModel.userService.UpdateUser();

            ViewModel.ShowToast("Zmiany zostały zapisane");
        }
    }
}
