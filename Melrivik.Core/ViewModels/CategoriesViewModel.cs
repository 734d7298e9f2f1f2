/*
 * Holds the category list handed in through Prepare and exposes a filtered copy, Categories, for
 * the view to bind to. SearchItems rebuilds that copy from the full list on each query. Selecting
 * a category runs inside ProcessIsBusy and navigates to SetsViewModel with a small JSON payload.
 * Prepare must run before SearchItems, since the filter reads the stored full list.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Melrivik.Core.ViewModels;
using Melrivik.Data.Models.ViewModels;
using System;
using Newtonsoft.Json;

namespace Melrivik.Core.ViewModels
{
    public class CategoriesViewModel : BaseViewModel, IMvxViewModel<List<CategoryModel>>
    {
        /// <summary>
        /// Unfiltered set from Prepare; SearchItems always filters this, never the shown
        /// Categories, so widening a search brings back items that an earlier query hid.
        /// </summary>
        private IEnumerable<CategoryModel> allCategories;

        public CategoriesViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
        }

        public void Prepare(List<CategoryModel> parameter)
        {
            allCategories = parameter;

            Categories = new MvxObservableCollection<CategoryModel>(allCategories);
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            loaderService.CancelEvent?.Invoke(null, EventArgs.Empty);

            base.ViewDestroy(viewFinishing);
        }

        public void SearchItems(string value)
        {
            // Null or empty input restores every category; otherwise both name and query pass
            // through RemovePolishChars before a substring test, and a fresh collection is
            // assigned so the setter raises a change notification.
            if (string.IsNullOrEmpty(value))
                Categories = new MvxObservableCollection<CategoryModel>(allCategories);
            else
                Categories = new MvxObservableCollection<CategoryModel>(allCategories.Where(x => x.Name.RemovePolishChars().Contains(value.RemovePolishChars())));
        }

        private IMvxAsyncCommand<CategoryModel> _selectCategoryCommand;
        public IMvxAsyncCommand<CategoryModel> SelectCategoryCommand =>
            _selectCategoryCommand ?? (_selectCategoryCommand = new MvxAsyncCommand<CategoryModel>(async (category) =>
            {
                await ProcessIsBusy(async () =>
                {
                    // The target gets a JSON string carrying only the category's Id and Name
                    // properties, not the whole model.
                    await NavigationService.Navigate<SetsViewModel, string>(JsonConvert.SerializeObject(new { category.Id, category.Name }));
                });
            }));

        private MvxObservableCollection<CategoryModel> _categories;
        public MvxObservableCollection<CategoryModel> Categories
        {
            get => _categories;
            set => SetProperty(ref _categories, value);
        }
    }
}
