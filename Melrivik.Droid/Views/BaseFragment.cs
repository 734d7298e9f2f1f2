/*
 * Base fragments that inflate their layout with MvvmCross binding from the FragmentId a subclass
 * supplies, bind CheeseBind fields to that view, and reset those bindings when the view is
 * destroyed; the generic form exposes the view model with its concrete type.
 */
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using CheeseBind;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;

namespace Melrivik.Droid.Views
{
    public abstract class BaseFragment : MvxFragment
    {
        protected abstract int FragmentId { get; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = this.BindingInflate(FragmentId, null);
            Cheeseknife.Bind(this, view);

            return view;
        }

        public override void OnDestroyView()
        {
            // The reset pairs with the Bind in OnCreateView, because a fragment can be given a new
            // view later.
            Cheeseknife.Reset(this);
            base.OnDestroyView();
        }

        protected void OptimizeRecyclerView(AndroidX.RecyclerView.Widget.RecyclerView recyclerView)
        {
            recyclerView.HasFixedSize = true;
            recyclerView.SetItemViewCacheSize(20);
        }
    }

    public abstract class BaseFragment<TViewModel> : BaseFragment
        where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}
