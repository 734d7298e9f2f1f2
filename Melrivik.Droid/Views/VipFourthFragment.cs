/*
 * Fourth VIP page fragment, typed to VipFourthViewModel. FragmentId names its layout for the base
 * class, and view creation is left unchanged to the base.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Melrivik.Core.ViewModels;

namespace Melrivik.Droid.Views
{
    [Register("melrivik.droid.views.VipFourthFragment")]
    public class VipFourthFragment : BaseFragment<VipFourthViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_vip_fourth;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return base.OnCreateView(inflater, container, savedInstanceState);
        }
    }
}
