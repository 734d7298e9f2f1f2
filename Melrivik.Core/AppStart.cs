/*
 * Makes UpdateViewModel the first screen shown when the app launches.
 */
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Melrivik.Core.ViewModels;
using System;

namespace Melrivik.Core
{
    public class AppStart : MvxAppStart
    {
        public AppStart(IMvxApplication application, IMvxNavigationService navigationService)
            : base(application, navigationService)
        {
        }

        /// <summary>
        /// The hint argument is ignored, so every launch takes this route.
        /// </summary>
        protected override async Task NavigateToFirstViewModel(object hint = null)
        {
            await NavigationService.Navigate<UpdateViewModel>();
        }
    }
}
