/*
 * Fragment for the VIP tab of the main pager, bound to MainVipViewModel; its layout is
 * main_vip_view through FragmentId, and OnCreateView adds nothing to the base behaviour.
 */
using Android.Views;
using Android.OS;
using Android.Runtime;
using Melrivik.Core.ViewModels;

namespace Melrivik.Droid.Views
{
    [Register("melrivik.droid.views.MainVipFragment")]
    public class MainVipFragment : BaseFragment<MainVipViewModel>
    {
        protected override int FragmentId => Resource.Layout.main_vip_view;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return base.OnCreateView(inflater, container, savedInstanceState);
        }
    }
}
