/*
 * Feeds a ViewPager from a sequence of FragmentInfo entries, creating each page's fragment the
 * first time it is requested and caching it on its entry for later calls. On creation the fragment
 * is instantiated from its Java class name and given a view model loaded through the MvvmCross IoC
 * loader from the entry's ViewModelType. Page titles come from each entry's Title, and saved pager
 * state is ignored on restore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidX.Fragment.App;
using Java.Lang;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace Melrivik.Droid.Adapters
{
    using MvxFragment = AndroidX.Fragment.App.Fragment;

    /// <summary>
    /// Changes needed:
    /// - Allow viewpager fragment to work
    /// - Manually resolves the fragment view model
    /// - Implements GetPageTitle(int position)
    /// </summary>
    public class MvxFragmentPagerAdapter : FragmentPagerAdapter
    {
        private readonly Context _context;

        public IEnumerable<FragmentInfo> Fragments { get; private set; }

        public override int Count
        {
            // Count enumerates the sequence on every call.
            get { return Fragments.Count(); }
        }

        /// <summary>
        /// Constructor used by the Java bridge when wrapping an existing Java object.
        /// </summary>
        protected MvxFragmentPagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public MvxFragmentPagerAdapter(Context context,
                                       FragmentManager fragmentManager,
                                       IEnumerable<FragmentInfo> fragments)
            : base(fragmentManager, 16)
        {
            _context = context;
            Fragments = fragments;
        }

        public override AndroidX.Fragment.App.Fragment GetItem(int position)
        {
            // ElementAt walks the sequence up to the position on each call.
            var fragmentInfo = Fragments.ElementAt(position);
            if (fragmentInfo.CachedFragment == null)
            {
                fragmentInfo.CachedFragment
                    = MvxFragment.Instantiate(_context, FragmentJavaName(fragmentInfo.FragmentType));

                //Allows DependencyInjection with ViewModel
                var viewModelLoader = Mvx.IoCProvider.Resolve<IMvxViewModelLoader>();
                // The request carries only the view model type, with no parameters or saved state.
                var viewModelRequest = new MvxViewModelRequest(fragmentInfo.ViewModelType, null, null);
                var viewModel = viewModelLoader.LoadViewModel(viewModelRequest, null, null);

                // The fragment type must implement IMvxView, otherwise this cast throws
                // InvalidCastException.
                var mvxFragment = (IMvxView)fragmentInfo.CachedFragment;
                mvxFragment.ViewModel = viewModel;
            }
            return fragmentInfo.CachedFragment;
        }

        protected static string FragmentJavaName(Type fragmentType)
        {
            return Java.Lang.Class.FromType(fragmentType).Name;
        }

        public override ICharSequence GetPageTitleFormatted(int position)
        {
            return new Java.Lang.String(Fragments.ElementAt(position).Title);
        }

        public override void RestoreState(IParcelable state, ClassLoader loader)
        {
            //Do nothing and don't want ViewPagers user state to be saved.
        }
    }
}
