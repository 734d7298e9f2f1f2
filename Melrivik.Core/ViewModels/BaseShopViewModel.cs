/*
 * Base for shop screens that shows the user's coin count and offers a command opening the coin
 * shop, with the navigation wrapped in ProcessIsBusy.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;

namespace Melrivik.Core.ViewModels
{
    public class BaseShopViewModel : BaseViewModel
    {
        private IMvxAsyncCommand _buyCoinsCommand;

        public BaseShopViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {

        }

        public IMvxAsyncCommand BuyCoinsCommand
        {
            get
            {
                // The command is created on first access and the same instance is reused
                // afterwards.
                return _buyCoinsCommand ?? (_buyCoinsCommand = new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        await NavigationService.Navigate<ShopCoinsViewModel>();
                    });
                }));
            }
        }

        public string Coins => userService.User.Coins.ToString();
    }
}
