/*
 * Lists shop items passed in as a JSON string and lets the user buy them with coins. Prepare
 * parses the string, then sorts and flags the items. ViewAppeared wraps them in a bindable
 * collection, the first time only. Buying deducts the price, appends the item's value to the
 * comma-separated UnlockedItems string, marks the item and saves the user.
 */
using static Melrivik.Data.Models.Enums;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Collections.Generic;
using Melrivik.Data.Models.ViewModels;
using Newtonsoft.Json.Linq;
using System.Linq;
using MvvmCross.ViewModels;

namespace Melrivik.Core.ViewModels
{
    public class ShopItemsViewModel : BaseShopViewModel, IMvxViewModel<string>
    {
        List<ShopItemModel> shopItems;

        public ShopItemsViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
        }

        /// <summary>
        /// Expects a JSON object with an items array and a title string, as built by ShopViewModel.
        /// Items are ordered by Price, then by Name: prices 450, 200, 200 with names B and A end up
        /// as 200 A, 200 B, 450. IsBought is recomputed by exact match against the comma-split
        /// UnlockedItems, overriding any flag sent in the parameter.
        /// </summary>
        public void Prepare(string parameter)
        {
            var parsedParameter = JsonConvert.DeserializeObject<JObject>(parameter);
            shopItems = parsedParameter["items"].ToObject<List<ShopItemModel>>().OrderBy(x => x.Price).ThenBy(x => x.Name).ToList();
            shopItems.ForEach(x => { x.IsBought = userService.User.UnlockedItems.Split(',').Contains(x.Value); x.ImageFolder = helperService.ImageFolder; });
            HeaderText = parsedParameter["title"].ToObject<string>();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Only the first appearance builds the collection, so returning to this view keeps the
            // same instance and the IsBought flags set by purchases.
            if (ShopItems == null)
                ShopItems = new MvxObservableCollection<ShopItemModel>(shopItems);
        }

        MvxAsyncCommand<ShopItemModel> _selectShopItemCommand;
        public IMvxAsyncCommand<ShopItemModel> SelectShopItemCommand
        {
            get
            {
                return _selectShopItemCommand = _selectShopItemCommand ?? new MvxAsyncCommand<ShopItemModel>(async shopItem =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        if (shopItem.IsBought)
                        {
                            ShowToast("Ten przedmiot został już kupiony.", false, false);
                        }
                        else if (userService.User.Coins >= shopItem.Price)
                        {
                            loaderService.ShowLoader("Przetwarzanie danych...", false);

                            await Task.Delay(500);

                            userService.User.Coins = userService.User.Coins - shopItem.Price;
                            userService.User.UnlockedItems = userService.User.UnlockedItems + "," + shopItem.Value;
                            shopItem.IsBought = true;
                            userService.User.NeedSyncUserData = true;

                            await userService.UpdateUser();
                            await RaisePropertyChanged(nameof(Coins));
                            loaderService.HideLoader();

                            ShowToast("Kupułeś przedmiot: " + shopItem.Name, false, false);
                        }
                        else
                        {
                            ShowToast("Nie posiadasz odpowiedniej ilości monet aby kupić ten przedmiot", false, false);
                        }

                    }, false);
                });
            }
        }

        MvxObservableCollection<ShopItemModel> _shopItems;
        public MvxObservableCollection<ShopItemModel> ShopItems
        {
            get { return _shopItems; }
            set { SetProperty(ref _shopItems, value); }
        }

        string _headerText;
        public string HeaderText
        {
            get { return _headerText; }
            set { SetProperty(ref _headerText, value); }
        }
    }
}
