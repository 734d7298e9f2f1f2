/*
 * Ranking screen in portrait, typed to RankingViewModel. After the base setup it inflates the
 * layout, installs the top toolbar and passes the list to OptimizeRecyclerView.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.Widget;
using Melrivik.Core.ViewModels;
using CheeseBind;
using MvvmCross.DroidX.RecyclerView;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class RankingActivity : BaseActivity<RankingViewModel>
    {
        /// <summary>
        /// These fields are read only after SetContentView, once the layout that holds these ids
        /// exists.
        /// </summary>
        [BindView(Resource.Id.ToolbarTop)]
        Toolbar toolbar;

        [BindView(Resource.Id.RecyclerView)]
        MvxRecyclerView recyclerView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_ranking);

            SetToolbar(toolbar, true);

            OptimizeRecyclerView(recyclerView);
        }
    }
}
