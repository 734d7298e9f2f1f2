/*
 * Page view model with no members of its own that forwards its logger factory and navigation
 * service to BaseViewModel.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;

namespace Melrivik.Core.ViewModels
{
    public class VipSecondViewModel : BaseViewModel
    {
        public VipSecondViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
        }
    }
}
