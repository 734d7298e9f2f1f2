/*
 * Extends the pager adapter so every page reports PositionNone, which makes the ViewPager treat
 * its current pages as gone and fetch them again through GetItem whenever NotifyDataSetChanged is
 * called.
 */
using System.Collections.Generic;
using Android.Content;
using AndroidX.Fragment.App;
using Java.Lang;
using Object = Java.Lang.Object;

namespace Melrivik.Droid.Adapters
{
    using MvxFragment = AndroidX.Fragment.App.Fragment;
    public class MvxFragmentStatePagerAdapter : MvxFragmentPagerAdapter
    {
        public MvxFragmentStatePagerAdapter(Context context, FragmentManager fragmentManager, IEnumerable<FragmentInfo> fragments) : base(context, fragmentManager, fragments)
        {
        }

        public override int GetItemPosition(Object @object)
        {
            return PositionNone;
        }
    }
}
