/*
 * Sells VIP time through the billing service and extends the local user's VIP expiry on success.
 * Each command buys one product constant and pairs it with a fixed duration of 30, 180 or 360
 * days. ProcessPurchase applies the extension, marks the user for sync and saves it.
 */
using static Melrivik.Data.Models.Enums;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Melrivik.Core.Services.Interfaces;

namespace Melrivik.Core.ViewModels
{
    public class ShopVipViewModel : BaseShopViewModel
    {
        readonly IBillingService _billingService;

        public ShopVipViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, IBillingService billingService) : base(logProvider, navigationService)
        {
            _billingService = billingService;
        }

        /// <summary>
        /// An expiry already in the past is first moved to the current UTC time, so bought days
        /// start from now and are not lost. An active expiry is extended from its own date. For
        /// example, an expiry five days in the past plus 30 days gives now plus 30; an expiry 10
        /// days ahead plus 30 gives now plus 40.
        /// </summary>
        private async Task ProcessPurchase(bool result, TimeSpan vipTime)
        {
            if (result)
            {
                if (userService.User.VipExpiredDate < DateTime.UtcNow)
                {
                    userService.User.VipExpiredDate = DateTime.UtcNow;
                }

                userService.User.VipExpiredDate = userService.User.VipExpiredDate.AddDays(vipTime.TotalDays);
                userService.User.NeedSyncUserData = true;
                await userService.UpdateUser();

                // TotalDays is a double, but these whole-day durations print without a fraction,
                // for example 30.
                ShowToast($"Pakiet VIP został przedłużony o {vipTime.TotalDays} dni.", false, false);
            }
            else
            {
                ShowToast("Nie udało się zrealizowac transakcji.", false, false);
            }
        }

        MvxAsyncCommand _selectVip1Command;

        public IMvxAsyncCommand SelectVip1Command
        {
            get
            {
                return _selectVip1Command ?? (_selectVip1Command = new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        var result = await _billingService.PurchaseItem(Constants.VIP_1);
                        // Duration and product constant are paired only here, so both must change
                        // together.
                        await ProcessPurchase(result, TimeSpan.FromDays(30));
                    });
                }, null, allowConcurrentExecutions: false));
            }
        }

        MvxAsyncCommand _selectVip6Command;

        public IMvxAsyncCommand SelectVip6Command
        {
            get
            {
                return _selectVip6Command ?? (_selectVip6Command = new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        var result = await _billingService.PurchaseItem(Constants.VIP_6);
                        await ProcessPurchase(result, TimeSpan.FromDays(180));
                    });
                }, null, allowConcurrentExecutions: false));
            }
        }

        MvxAsyncCommand _selectVip12Command;

        public IMvxAsyncCommand SelectVip12Command
        {
            get
            {
                return _selectVip12Command ?? (_selectVip12Command = new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        var result = await _billingService.PurchaseItem(Constants.VIP_12);
                        await ProcessPurchase(result, TimeSpan.FromDays(360));
                    });
                }, null, allowConcurrentExecutions: false));
            }
        }
    }
}
