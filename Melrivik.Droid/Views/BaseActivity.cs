/*
 * Shared base for the app's MvvmCross activities, typed by their view model. OnCreate applies the
 * theme and initialises Xamarin.Essentials, and the SetContentView override binds CheeseBind
 * fields whenever a view is set. Back handling is layered: the toolbar's up arrow goes through
 * OnBackPressed, which first collapses a search view registered with SetSearchView, then either
 * asks for a second press within two seconds or leaves normally. The remaining helpers cover
 * toolbar setup, menu icon tinting, the soft keyboard, list tuning, the app settings screen and a
 * square PNG thumbnail of a view.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Melrivik.Core;
using Melrivik.Droid.Common;
using CheeseBind;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using EditText = Android.Widget.EditText;
using SearchView = AndroidX.AppCompat.Widget.SearchView;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Melrivik.Droid.Views
{
    public abstract class BaseActivity<T> : MvxActivity<T> where T : class, IMvxViewModel
    {
        /// <summary>
        /// Set by the first back press and cleared by a background task two seconds later, so it is
        /// written from a thread other than the UI thread.
        /// </summary>
        private bool _doubleBackToExitPressedOnce;

        /// <summary>
        /// Opt-in per activity; when false, a back press that finds no open search view just calls
        /// the base handler.
        /// </summary>
        public bool DoubleClickToBack { get; set; }
        /// <summary>
        /// Kept so OnBackPressed can collapse an open search instead of leaving the screen; null
        /// means no search view is registered.
        /// </summary>
        protected SearchView searchView;

        protected override void OnCreate(Bundle bundle)
        {
            // The theme goes on before base.OnCreate so that views created from then on use it.
            AndroidHelper.SetTheme(this);
            base.OnCreate(bundle);

            Platform.Init(this, bundle);
        }

        public override void SetContentView(View view)
        {
            base.SetContentView(view);
            // Binds after the base call, once the view hierarchy exists for the bound fields to be
            // looked up in.
            Cheeseknife.Bind(this);
        }

        protected void SetToolbar(Toolbar toolbar, bool withBackArrow = false)
        {
            if (toolbar == null)
            {
                return;
            }

            SetSupportActionBar(toolbar);

            // The up arrow shown here is routed to OnBackPressed by OnOptionsItemSelected.
            if (withBackArrow)
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }
        }

        protected void UpdateMenuItemColor(IMenuItem menuItem, Android.Graphics.Color color)
        {
            // From API 29 (Q) a BlendMode filter is used, and older versions take the PorterDuff
            // overload; both tint the icon with the colour, and a null item is ignored.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
            {
                if (menuItem != null)
                {
                    menuItem.Icon.SetColorFilter(new BlendModeColorFilter(color, BlendMode.SrcAtop));
                }
            }
            else
            {
                if (menuItem != null)
                {
                    menuItem.Icon.SetColorFilter(color, PorterDuff.Mode.SrcAtop);
                }
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The up arrow follows the same path as the hardware back button, including search
                // collapse and the double-press rule.
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        public override void OnBackPressed()
        {
            // An expanded search view takes the back press: it is collapsed and nothing else
            // happens.
            if (searchView != null && (searchView.Iconified == false))
            {
                searchView.OnActionViewCollapsed();
                return;
            }

            if (DoubleClickToBack)
            {
                DoubleClickToClose();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        protected void HideSoftKeyboard()
        {
            // Without a focused view there is no window token to hide the keyboard from.
            if (CurrentFocus == null)
            {
                return;
            }

            InputMethodManager inputMethodManager = (InputMethodManager)GetSystemService(InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.None);
            CurrentFocus.ClearFocus();
        }

        protected void ShowKeyboard(EditText editText)
        {
            InputMethodManager inputMethodManager = (InputMethodManager)GetSystemService(InputMethodService);
            inputMethodManager.ShowSoftInput(editText, ShowFlags.Implicit);
        }

        protected void OptimizeRecyclerView(AndroidX.RecyclerView.Widget.RecyclerView recyclerView)
        {
            // A fixed size tells the list that its own size does not change with adapter contents;
            // up to 20 off-screen item views are cached before recycling.
            recyclerView.HasFixedSize = true;
            recyclerView.SetItemViewCacheSize(20);
        }

        protected void ShowPermissionsSettings()
        {
            // Opens this app's page in the system settings, where permissions can be granted by
            // hand; it is started with the voice recognizer request code.
            Intent intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
            Android.Net.Uri uri = Android.Net.Uri.FromParts("package", PackageName, null);
            intent.SetData(uri);
            StartActivityForResult(intent, Constants.VOICE_RECOGNIZER_ID);
        }

        protected void SetSearchView(SearchView searchView)
        {
            this.searchView = searchView;
        }

        protected byte[] ViewToBitmap(View view)
        {
            // Renders the view at its current size, so it must already be laid out with a non-zero
            // width and height.
            Bitmap bitmap = Bitmap.CreateBitmap(view.Width, view.Height, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(bitmap);
            view.Draw(canvas);

            // Crops a centred square whose side is the height. For a 1080x600 view, x = 540 - 300
            // = 240, which gives the 600x600 region from x 240 to 840. The start lies inside the
            // bitmap only when the width is at least the height.
            bitmap = Bitmap.CreateBitmap(bitmap,
                                         bitmap.Width / 2 - bitmap.Height / 2,
                                         0,
                                         bitmap.Height,
                                         bitmap.Height);

            // The square is scaled to 120x120 without filtering.
            bitmap = Bitmap.CreateScaledBitmap(bitmap, 120, 120, false);
            
            // This is only a capacity hint for the stream (14400 bytes here); the array is
            // replaced by the encoded PNG bytes below.
            byte[] bitmapData = new byte[bitmap.Width * bitmap.Height];

            using (var memoryStream = new MemoryStream(bitmapData.Length))
            {
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, memoryStream);
                memoryStream.Flush();
                bitmapData = memoryStream.ToArray();

                return bitmapData;
            }
        }

        private void DoubleClickToClose()
        {
            // A second press while the flag is still set closes the activity.
            if (_doubleBackToExitPressedOnce)
            {
                Finish();
                return;
            }
            else
            {
                _doubleBackToExitPressedOnce = true;
                Toast.MakeText(this, "Kliknij ponownie aby wyjść", ToastLength.Short).Show();
                // Clears the flag after 2000 ms on a thread pool thread, so a press later than
                // that counts as a new first press.
                Task.Run(async () =>
                {
                    await Task.Delay(2000);
                    _doubleBackToExitPressedOnce = false;
                    return;
                });
            }
        }
    }
}
