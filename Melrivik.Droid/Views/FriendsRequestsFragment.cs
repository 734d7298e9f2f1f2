/*
 * The friend requests tab: the base class inflates and binds fragment_friends_requests, and this
 * fragment only tunes the recycler view inside it.
 */
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Melrivik.Core.ViewModels;
using Melrivik.Droid.Adapters;
using CheeseBind;

namespace Melrivik.Droid.Views
{
    [Register("melrivik.droid.views.FriendsRequestsFragment")]
    public class FriendsRequestsFragment : BaseFragment<FriendsRequestsViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_friends_requests;

        [BindView(Resource.Id.recyclerView)]
        RecyclerView recyclerView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            // Runs after the base call, which is what fills recyclerView.
            OptimizeRecyclerView(recyclerView);

            return view;
        }
    }
}
