/*
 * One shop product with name, image, value, price and product type, filled through property
 * setters. Only IsBought raises a change notification, so marking an item bought updates a bound
 * view.
 */
using static Melrivik.Data.Models.Enums;
using MvvmCross.ViewModels;

namespace Melrivik.Data.Models.ViewModels
{
    public class ShopItemModel : MvxViewModel
    {
        private bool _isBought;

        public string Name { get; set; }
        public string Image { get; set; }
        public string Value { get; set; }
        public int Price { get; set; }
        public ProductType ProductType { get; set; }
        public string ImageFolder { get; set; }

        public bool IsBought
        {
            get => _isBought;
            set => SetProperty(ref _isBought, value);
        }

        public ShopItemModel() { }
    }
}
