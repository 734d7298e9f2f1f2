/*
 * Sells coin packs through the billing service and credits the bought amount to the local user.
 * Each command buys one product constant and passes the matching coin count to ProcessPurchase.
 * ProcessPurchase updates the user, marks it for sync, saves it and refreshes the Coins binding.
 * Commands are created lazily, cached, and reject concurrent runs, so one tap cannot start two
 * purchases of the same pack.
 */
using static Melrivik.Data.Models.Enums;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Melrivik.Data.Models.ViewModels;
using Melrivik.Core.Services.Interfaces;

namespace Melrivik.Core.ViewModels
{
    public class ShopCoinsViewModel : BaseShopViewModel
    {
        readonly IBillingService _billingService;

        public ShopCoinsViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, IBillingService billingService) : base(logProvider, navigationService)
        {
            _billingService = billingService;
        }

        /// <summary>
        /// Credits coins only when the billing call reported success; for example, a balance of
        /// 1000 and a 900 pack gives 1900. NeedSyncUserData is set so the change counts as local
        /// data still to be sent. UpdateUser is awaited before Coins is raised, so saving finishes
        /// before the binding refreshes.
        /// </summary>
        private async Task ProcessPurchase(bool result, long coins)
        {
            if (result)
            {
                userService.User.Coins += coins;
                userService.User.NeedSyncUserData = true;

                await userService.UpdateUser();
                await RaisePropertyChanged(nameof(Coins));
            }
            else
            {
                // Any false result from PurchaseItem leaves the balance unchanged and only shows a
                // toast.
                ShowToast("Nie udało się zrealizowac transakcji.", false, false);
            }
        }

        MvxAsyncCommand _select12500Command;

        public IMvxAsyncCommand Select12500Command
        {
            get
            {
                return _select12500Command ?? (_select12500Command = new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        // The coin count passed on must match the product bought. The two are
                        // paired only by this call, so changing a pack means changing both values.
                        var result = await _billingService.PurchaseItem(Constants.COINS_12500);
                        await ProcessPurchase(result, 12500);
                    });
                }, null, allowConcurrentExecutions: false));
            }
        }

        MvxAsyncCommand _select5000Command;

        public IMvxAsyncCommand Select5000Command
        {
            get
            {
                return _select5000Command ?? (_select5000Command = new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        var result = await _billingService.PurchaseItem(Constants.COINS_5000);
                        await ProcessPurchase(result, 5000);
                    });
                }, null, allowConcurrentExecutions: false));
            }
        }

        MvxAsyncCommand _select2000Command;

        public IMvxAsyncCommand Select2000Command
        {
            get
            {
                return _select2000Command ?? (_select2000Command = new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        var result = await _billingService.PurchaseItem(Constants.COINS_2000);
                        await ProcessPurchase(result, 2000);
                    });
                }, null, allowConcurrentExecutions: false));
            }
        }

        MvxAsyncCommand _select900Command;

        public IMvxAsyncCommand Select900Command
        {
            get
            {
                return _select900Command ?? (_select900Command = new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        var result = await _billingService.PurchaseItem(Constants.COINS_900);
                        await ProcessPurchase(result, 900);
                    });
                }, null, allowConcurrentExecutions: false));
            }
        }

        MvxAsyncCommand _select450Command;

        public IMvxAsyncCommand Select450Command
        {
            get
            {
                return _select450Command ?? (_select450Command = new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        var result = await _billingService.PurchaseItem(Constants.COINS_450);
                        await ProcessPurchase(result, 450);
                    });
                }, null, allowConcurrentExecutions: false));
            }
        }
    }
}
