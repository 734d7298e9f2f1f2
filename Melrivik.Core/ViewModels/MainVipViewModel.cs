/*
 * Backs a menu variant whose only action opens the VIP screen through a command created on first
 * use and run through ProcessIsBusy.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;

namespace Melrivik.Core.ViewModels
{
    public class MainVipViewModel : BaseViewModel
    {
        public MainVipViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
        }

        private IMvxAsyncCommand _showVipCommand;
        public IMvxAsyncCommand ShowVipCommand
        {
            get => _showVipCommand ?? (_showVipCommand = new MvxAsyncCommand(async () =>
            {
                await ProcessIsBusy(async () =>
                {
                    await NavigationService.Navigate<VipViewModel>();
                }, false);
            }));
        }

    }
}
