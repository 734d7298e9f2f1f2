/*
 * Acts as the shop hub: it opens the VIP, appearance and frames sub-shops and redeems bonus codes
 * for coins. Frames are loaded from bundled JSON data and handed to ShopItemsViewModel as a
 * serialized string. Coins is raised each time the view is appearing, so the balance reflects
 * purchases made in the sub-shops.
 */
using System.Linq;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.Http;
using Melrivik.Data.Models.ViewModels;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace Melrivik.Core.ViewModels
{
    public class ShopViewModel : BaseShopViewModel
    {
        public ShopViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // The returned task is not awaited here because ViewAppearing is synchronous.
            RaisePropertyChanged(nameof(Coins));
        }

        MvxAsyncCommand _selectVipCommand;
        public IMvxAsyncCommand SelectVipCommand
        {
            get
            {
                return _selectVipCommand ?? (_selectVipCommand = new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        await NavigationService.Navigate<ShopVipViewModel>();
                    }, false);
                }, null, allowConcurrentExecutions: false));
            }
        }

        MvxAsyncCommand _selectFramesCommand;
        public IMvxAsyncCommand SelectFramesCommand
        {
            get
            {
                return _selectFramesCommand ?? (_selectFramesCommand = new MvxAsyncCommand(async () =>
               {
                   await ProcessIsBusy(async () =>
                   {
                       // Reads the bundled frames data and tags every entry as a Frame product
                       // before it is serialized.
                       var data = JsonConvert.DeserializeObject<List<ShopItemModel>>(JsonDataLoader.GetData("shop_frames"));
                       // The IsBought value computed here is replaced in Prepare, which rechecks
                       // each item against the comma-split UnlockedItems.
                       data.ForEach(x => { x.IsBought = userService.User.UnlockedItems.Contains(x.Value); x.ProductType = ProductType.Frame; });
                       // The anonymous object's property names, items and title, are the keys
                       // ShopItemsViewModel.Prepare reads, so renaming one side requires renaming
                       // the other.
                       await NavigationService.Navigate<ShopItemsViewModel, string>(JsonConvert.SerializeObject(new { items = data, title = "Ramki" }));
                   });
               }, null, allowConcurrentExecutions: false));
            }
        }

        MvxAsyncCommand _selectAppearanceCommand;
        public IMvxAsyncCommand SelectAppearanceCommand
        {
            get
            {
                return _selectAppearanceCommand ?? (_selectAppearanceCommand = new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        await NavigationService.Navigate<ShopAppearanceViewModel>();
                    }, false);
                }, null, allowConcurrentExecutions: false));
            }
        }


        MvxAsyncCommand _useBonusCodeCommand;
        public IMvxAsyncCommand UseBonusCodeCommand
        {
            get
            {
                return _useBonusCodeCommand ?? (_useBonusCodeCommand = new MvxAsyncCommand(async () =>
               {
                   // The lambda only opens the input popup and returns. The code check happens in
                   // the async callback passed to it, which reads popupService.InputText.
                   await ProcessIsBusy(() =>
                   {
                       popupService.ShowInputPopup("Kod bonusowy", "Kod", "Dalej", async () =>
                       {
                           // Empty input shows a toast and stops before any request. Non-empty
                           // input is trimmed before it is sent.
                           if (string.IsNullOrEmpty(popupService.InputText))
                           {
                               ShowToast("Nazwa nie może być pusta.", false, false);
                               return;
                           }

                           loaderService.ShowLoader("Weryfikacja kodu...", false);
                           var response = await accountService.GetBonus(popupService.InputText.Trim());
                           loaderService.HideLoader();

                           // Only Success credits coins, with response.Value as the amount: a
                           // balance of 300 and a value of 200 gives 500. The user is then marked
                           // for sync and saved. Expired, NotExist and AlreadyUsed each get their
                           // own toast; every other result falls back to the default server
                           // message.
                           if (response.Result == Result.Success)
                           {
                               userService.User.Coins += response.Value;
                               userService.User.NeedSyncUserData = true;

                               await userService.UpdateUser();
                               await RaisePropertyChanged(nameof(Coins));
                               ShowToast($"Gratulacje! Otrzymałeś {response.Value} monet;", false, false);
                           }
                           else if (response.Result == Result.Expired)
                           {
                               ShowToast("Kod stracił ważność", false, false);
                           }
                           else if (response.Result == Result.NotExist)
                           {
                               ShowToast("Wprowadzony kod nie istnieje", false, false);
                           }
                           else if (response.Result == Result.AlreadyUsed)
                           {
                               ShowToast("Wykorzystałeś już ten kod", false, false);
                           }
                           else
                           {
                               ShowDefaultServerResponseMessage(response.Result);
                           }

                       }, "");
                   }, true);
               }, null, allowConcurrentExecutions: false));
            }
        }
    }
}
