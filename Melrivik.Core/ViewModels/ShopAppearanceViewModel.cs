/*
 * Serves as the shop's category screen for avatar items. Each of the eight category commands
 * deserializes that category's bundled JSON item list and marks every item the current user
 * already owns. It then overwrites each item's product type with the category and hands
 * ShopItemsViewModel one serialized payload of items plus a display title. Every command reads
 * userService.User, so a logged-in user must be loaded before any command runs. ViewAppearing
 * refreshes the coin balance shown here whenever the screen comes back into view.
 */
using System.Collections.Generic;

using Microsoft.Extensions.Logging;

using MvvmCross.Commands;
using MvvmCross.Navigation;

using Newtonsoft.Json;

using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;

namespace Melrivik.Core.ViewModels
{
    /// <summary>
    /// Shop entry screen listing avatar item categories; each command loads that category's item
    /// list, marks owned items and opens ShopItemsViewModel with the result.
    /// </summary>
    public class ShopAppearanceViewModel : BaseShopViewModel
    {

        /// <summary>
        /// All dependencies go to BaseShopViewModel; this screen keeps no state of its own besides
        /// its cached commands.
        /// </summary>
        public ShopAppearanceViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
        }


        /// <summary>
        /// Coins is re-raised on every appearance so the balance is current after buying in the
        /// item list and coming back.
        /// </summary>
        public override void ViewAppearing()
        {
            // The base appearing logic runs first, and Coins is re-raised only after it.
            base.ViewAppearing();
            // Coins is not stored here; raising the change only makes bindings read its getter
            // again.
            RaisePropertyChanged(() => Coins);
        }


        /// <summary>
        /// Stays null until the command is first read; the getter below fills it once.
        /// </summary>
        private IMvxAsyncCommand _selectHeadCommand;
        public IMvxAsyncCommand SelectHeadCommand
        {
            get
            {
                // The ?? means the command is created on the first get and the same instance is
                // returned after that, so every binding shares one command.
                _selectHeadCommand = _selectHeadCommand ?? new MvxAsyncCommand(async () =>
                {
                    // Unlike the settings screens, which pass false, this uses the one-argument
                    // form of ProcessIsBusy, so whatever that form does by default applies to
                    // every category command here.
                    await ProcessIsBusy(async () =>
                    {
                        // Items come from the bundled "shop_head" data; each is marked owned when
                        // its Value appears in the user's unlocked items, and the category type is
                        // stamped here rather than taken from the data.
                        var items = JsonConvert.DeserializeObject<List<ShopItemModel>>(JsonDataLoader.GetData("shop_head"));
                        // ForEach changes the deserialized objects in place before they are
                        // serialized again, so IsBought and ProductType travel in the payload.
                        items.ForEach(x =>
                        {
                            // This is a plain membership test. An item whose Value is absent from
                            // UnlockedItems stays unbought, and so does every item when that
                            // collection is empty.
                            x.IsBought = userService.User.UnlockedItems.Contains(x.Value);
                            // Any product type carried in the JSON data is replaced, so the
                            // category comes only from which command ran.
                            x.ProductType = ProductType.Head;
                        });
                        // The item list screen receives one JSON string with fields items and
                        // title; these names form the contract with ShopItemsViewModel and must
                        // match what it deserializes.
                        var data = new
                        {
                            items = items,
                            title = "Włosy"
                        };
                        // The navigation is awaited inside ProcessIsBusy. The item list therefore
                        // opens with ownership as it was when the command ran, not as it changes
                        // later.
                        await NavigationService.Navigate<ShopItemsViewModel, string>(JsonConvert.SerializeObject(data));
                    });
                });

                // Returns the cached instance; later reads never rebuild the command.
                return _selectHeadCommand;
            }
        }

        private IMvxAsyncCommand _selectEyeCommand;
        public IMvxAsyncCommand SelectEyeCommand
        {
            get
            {
                // This is built the same way as the hair command. A change to the payload shape
                // must be repeated in every category command, because ShopItemsViewModel reads one
                // shared format.
                _selectEyeCommand = _selectEyeCommand ?? new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        // Same flow as the hair category, using the "shop_eyes" data and the Eye
                        // type.
                        var items = JsonConvert.DeserializeObject<List<ShopItemModel>>(JsonDataLoader.GetData("shop_eyes"));
                        items.ForEach(x =>
                        {
                            // Ownership for every category is checked against the one
                            // UnlockedItems collection. An item Value that also appears in another
                            // category would therefore mark both items as bought.
                            x.IsBought = userService.User.UnlockedItems.Contains(x.Value);
                            x.ProductType = ProductType.Eye;
                        });
                        var data = new
                        {
                            items = items,
                            title = "Oczy"
                        };
                        // Only the item list and the title differ between categories; the
                        // navigation call and payload field names stay the same.
                        await NavigationService.Navigate<ShopItemsViewModel, string>(JsonConvert.SerializeObject(data));
                    });
                });

                return _selectEyeCommand;
            }
        }


        private IMvxAsyncCommand _selectEyebrowCommand;
        public IMvxAsyncCommand SelectEyebrowCommand
        {
            get
            {
                // This follows the same lazy-creation pattern; the data key and the product type
                // are what tie this command to the eyebrow category.
                _selectEyebrowCommand = _selectEyebrowCommand ?? new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        // Same flow using the "shop_eyebrows" data and the Eyebrow type.
                        var items = JsonConvert.DeserializeObject<List<ShopItemModel>>(JsonDataLoader.GetData("shop_eyebrows"));
                        items.ForEach(x =>
                        {
                            x.IsBought = userService.User.UnlockedItems.Contains(x.Value);
                            x.ProductType = ProductType.Eyebrow;
                        });
                        var data = new
                        {
                            items = items,
                            title = "Brwi"
                        };
                        // The title string is sent as it stands inside the payload, so changing it
                        // changes only the displayed heading, not the item lookup.
                        await NavigationService.Navigate<ShopItemsViewModel, string>(JsonConvert.SerializeObject(data));
                    });
                });

                return _selectEyebrowCommand;
            }
        }


        private IMvxAsyncCommand _selectMouthCommand;
        public IMvxAsyncCommand SelectMouthCommand
        {
            get
            {
                // This is another copy of the category flow. The data key passed to JsonDataLoader
                // must name existing bundled data, or deserialization has nothing to read.
                _selectMouthCommand = _selectMouthCommand ?? new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        // Same flow using the "shop_mouths" data and the Mouth type.
                        var items = JsonConvert.DeserializeObject<List<ShopItemModel>>(JsonDataLoader.GetData("shop_mouths"));
                        items.ForEach(x =>
                        {
                            x.IsBought = userService.User.UnlockedItems.Contains(x.Value);
                            x.ProductType = ProductType.Mouth;
                        });
                        var data = new
                        {
                            items = items,
                            title = "Usta"
                        };
                        await NavigationService.Navigate<ShopItemsViewModel, string>(JsonConvert.SerializeObject(data));
                    });
                });

                return _selectMouthCommand;
            }
        }


        private IMvxAsyncCommand _selectClothesCommand;
        public IMvxAsyncCommand SelectClothesCommand
        {
            get
            {
                // This is the clothes category, built with the same pattern and no
                // category-specific logic beyond the key, type and title.
                _selectClothesCommand = _selectClothesCommand ?? new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        // Same flow using the "shop_clothes" data and the Clothes type.
                        var items = JsonConvert.DeserializeObject<List<ShopItemModel>>(JsonDataLoader.GetData("shop_clothes"));
                        items.ForEach(x =>
                        {
                            // User.UnlockedItems is read once per item inside the loop, so a user
                            // with no unlocked-items collection makes the first item throw.
                            x.IsBought = userService.User.UnlockedItems.Contains(x.Value);
                            x.ProductType = ProductType.Clothes;
                        });
                        var data = new
                        {
                            items = items,
                            title = "Strój"
                        };
                        await NavigationService.Navigate<ShopItemsViewModel, string>(JsonConvert.SerializeObject(data));
                    });
                });

                return _selectClothesCommand;
            }
        }


        private IMvxAsyncCommand _selectBeardCommand;
        public IMvxAsyncCommand SelectBeardCommand
        {
            get
            {
                // This is the beard category, using the same pattern; its product type is stamped
                // below.
                _selectBeardCommand = _selectBeardCommand ?? new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        // Same flow using the "shop_beards" data and the Beard type.
                        var items = JsonConvert.DeserializeObject<List<ShopItemModel>>(JsonDataLoader.GetData("shop_beards"));
                        items.ForEach(x =>
                        {
                            x.IsBought = userService.User.UnlockedItems.Contains(x.Value);
                            x.ProductType = ProductType.Beard;
                        });
                        var data = new
                        {
                            items = items,
                            title = "Broda"
                        };
                        await NavigationService.Navigate<ShopItemsViewModel, string>(JsonConvert.SerializeObject(data));
                    });
                });

                return _selectBeardCommand;
            }
        }


        private IMvxAsyncCommand _selectGlassesCommand;
        public IMvxAsyncCommand SelectGlassesCommand
        {
            get
            {
                // This is the glasses category, with the same lazy creation and the same payload
                // contract as the others.
                _selectGlassesCommand = _selectGlassesCommand ?? new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        // Same flow using the "shop_glasses" data and the Glasses type.
                        var items = JsonConvert.DeserializeObject<List<ShopItemModel>>(JsonDataLoader.GetData("shop_glasses"));
                        items.ForEach(x =>
                        {
                            x.IsBought = userService.User.UnlockedItems.Contains(x.Value);
                            x.ProductType = ProductType.Glasses;
                        });
                        var data = new
                        {
                            items = items,
                            title = "Okulary"
                        };
                        await NavigationService.Navigate<ShopItemsViewModel, string>(JsonConvert.SerializeObject(data));
                    });
                });

                return _selectGlassesCommand;
            }
        }

        private IMvxAsyncCommand _selectBackgroundCommand;
        public IMvxAsyncCommand SelectBackgroundCommand
        {
            get
            {
                // This is the background category, the last of the eight, created the same lazy
                // way as the rest.
                _selectBackgroundCommand = _selectBackgroundCommand ?? new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        // Same flow using the "shop_backgrounds" data and the Background type; if
                        // the data deserializes to null, the ForEach call throws.
                        var items = JsonConvert.DeserializeObject<List<ShopItemModel>>(JsonDataLoader.GetData("shop_backgrounds"));
                        items.ForEach(x =>
                        {
                            x.IsBought = userService.User.UnlockedItems.Contains(x.Value);
                            x.ProductType = ProductType.Background;
                        });
                        var data = new
                        {
                            items = items,
                            title = "Tła"
                        };
                        // The serialized anonymous object uses lower-case field names, items and
                        // title, exactly as declared above; the navigation target must read those
                        // names.
                        await NavigationService.Navigate<ShopItemsViewModel, string>(JsonConvert.SerializeObject(data));
                    });
                });

                return _selectBackgroundCommand;
            }
        }
    }
}
