/*
 * Portrait screen that shows a LearnTypeProgressViewModel through a toolbar with a back arrow and
 * one optimised recycler view, after loading its layout.
 */
using Android.App;

using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;

using CheeseBind;

using Melrivik.Core.ViewModels;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class LearnTypeProgressActivity : BaseActivity<LearnTypeProgressViewModel>
    {
        [BindView(Resource.Id.toolbar)]
        private Toolbar toolbar;

        [BindView(Resource.Id.learnTypeProgressRecyclerView)]
        private MvvmCross.DroidX.RecyclerView.MvxRecyclerView recyclerView;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_learn_type_progress);
            SetToolbar(toolbar, true);

            OptimizeRecyclerView(recyclerView);
        }
    }
}
