/*
 * Shows the screen that starts a learning session, with a toolbar, and blocks Back while the view
 * model reports its ad info as visible.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.Widget;
using CheeseBind;
using Melrivik.Core.ViewModels;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class StartLearnActivity : BaseActivity<StartLearnViewModel>
    {
        [BindView(Resource.Id.toolbar)]
        private Toolbar toolbar;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.start_learn_view);
            SetToolbar(toolbar);
        }

        public override void OnBackPressed()
        {
            // Back is swallowed entirely here and never reaches the base class.
            if (ViewModel.IsAdInfoVisible)
                return;

            base.OnBackPressed();
        }
    }
}
