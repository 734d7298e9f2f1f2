/*
 * Screen model built on BaseShopViewModel whose only behaviour is a continue command that moves
 * the user on to the VIP shop screen.
 */
using Melrivik.Data.Models.ViewModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;

namespace Melrivik.Core.ViewModels
{
    public class VipViewModel : BaseShopViewModel
    {
        public VipViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
        }

        private IMvxAsyncCommand _continueCommand;
        /// <summary>
        /// Created lazily on first access and cached in the field, so bindings reuse one instance.
        /// It navigates to ShopVipViewModel inside ProcessIsBusy.
        /// </summary>
        public IMvxAsyncCommand ContinueCommand => _continueCommand ?? (_continueCommand = new MvxAsyncCommand(async () =>
        {
            await ProcessIsBusy(async () =>
            {
                await NavigationService.Navigate<ShopVipViewModel>();
            });
        }));
    }
}
