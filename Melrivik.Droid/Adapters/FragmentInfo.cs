/*
 * Describes one pager page: title, fragment type and request go to the MvvmCross base with an
 * empty second string, and the view model type is kept for the pager adapter to load.
 */
using System;
using MvvmCross.Platforms.Android.Views.ViewPager;
using MvvmCross.ViewModels;

namespace Melrivik.Droid.Adapters
{
    public class FragmentInfo : MvxViewPagerFragmentInfo
    {
        public FragmentInfo(string title, Type fragmentType, Type viewModelType, MvxViewModelRequest request)
            : base(title, string.Empty, fragmentType, request)
        {
            ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; private set; }
    }
}
