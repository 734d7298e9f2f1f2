/*
 * Shows the word sets of one category and lets the user search, sort and open them. Prepare must
 * run before ViewAppeared, because it reads the category id and header from a JSON string, and
 * ViewAppeared uses that id. ViewAppeared loads the sets through ICategoryService on the main
 * thread into allSets and applies the selected sort. SearchItems and the sort popup then rebuild
 * Sets from that list. Choosing an unlocked set sends its id, name and the category id as JSON to
 * LearnTypeViewModel.
 */
using System.Linq;
using System;
using Melrivik.Data.Models.Entities;
using Melrivik.Data.Models.ViewModels;
using static Melrivik.Data.Models.Enums;
using Melrivik.Core.Services.Interfaces;
using System.Collections.Generic;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Melrivik.Core.ViewModels
{
    public class SetsViewModel : BaseViewModel, IMvxViewModel<string>
    {
        private readonly ICategoryService _categoryService;

        /// <summary>
        /// Holds the unfiltered list that searches start from, while Sets is the filtered and
        /// sorted view. Being static, it is shared by every SetsViewModel instance and is replaced
        /// each time ViewAppeared loads.
        /// </summary>
        private static List<SetModel> allSets;

        private Guid categoryId;

        /// <summary>
        /// Holds the sort options shown in the popup. SortSets uses the Value of the first option
        /// whose IsSelected is true.
        /// </summary>
        private List<RadioModel> currentSort;

        /// <summary>
        /// Each option stores its SortType as an int, which the callers cast back to SortType. Name
        /// ascending is preselected through the third argument, so a fresh view sorts A to Z.
        /// </summary>
        private readonly List<RadioModel> defaultSort = new List<RadioModel>()
        {
            new RadioModel("Nazwa [A-Z]", (int)SortType.NameAsc, true),
            new RadioModel("Nazwa [Z-A]", (int)SortType.NameDesc),
            new RadioModel("Najnowsze", (int)SortType.DateDesc),
            new RadioModel("Najstarsze", (int)SortType.DateAsc),
        };

        public SetsViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, ICategoryService categoryService) : base(logProvider, navigationService)
        {
            _categoryService = categoryService;
            // This assigns a reference, not a copy, so currentSort and defaultSort start as the
            // same list object.
            currentSort = defaultSort;
        }

        public void Prepare(string parameter)
        {
            // The parameter must be a JSON object with "Id" (a Guid) and "Name". For example, a
            // Name of "Animals" gives the header "Animals | Zestawy słówek".
            JObject parsedParameter = JsonConvert.DeserializeObject<JObject>(parameter);
            categoryId = parsedParameter["Id"].ToObject<Guid>();
            HeaderText = $"{parsedParameter["Name"].ToObject<string>()} | Zestawy słówek";
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            dispatcher.ExecuteOnMainThreadAsync(async () =>
            {
                // A set is locked only when it requires a subscription and the user's VIP expiry
                // date is already in the past. A set without RequiredSubscription is never locked,
                // whatever the date.
                allSets = (await _categoryService.GetCategorySets(categoryId)).Select(x => new SetModel(x, x.RequiredSubscription && userService.User.VipExpiredDate < DateTime.UtcNow)).ToList();
                Sets = new MvxObservableCollection<SetModel>(allSets);
                // Sets arrives in service order, so the selected sort is applied again after each
                // reload.
                SortSets((SortType)currentSort.FirstOrDefault(x => x.IsSelected).Value);
            });
        }

        public void SearchItems(string value)
        {
            // A null or empty query restores the full list. Otherwise both the name and the query
            // pass through RemovePolishChars before the Contains check. Filtering always starts
            // from allSets, so a second search does not narrow the first one's result.
            Sets = string.IsNullOrEmpty(value) ? new MvxObservableCollection<SetModel>(allSets)
                                                : new MvxObservableCollection<SetModel>(allSets.Where(x => x.Name.RemovePolishChars().Contains(value.RemovePolishChars())));

            SortSets((SortType)currentSort.FirstOrDefault(x => x.IsSelected).Value);
        }

        public void ShowSortPopup()
        {
            // The first callback sorts again with whichever option has IsSelected when it runs.
            // The second callback points currentSort back at the defaultSort list.
            popupService.ShowRadioGroupPopup("Sortuj zestawy", currentSort, () =>
            {
                SortSets((SortType)currentSort.FirstOrDefault(x => x.IsSelected).Value);
            }, () =>
            {
                currentSort = defaultSort;
            });
        }

        /// <summary>
        /// Each case builds a new collection instead of sorting in place, so SetProperty raises a
        /// change for the bound list. A SortType with no case leaves Sets as it is.
        /// </summary>
        private void SortSets(SortType sortType)
        {
            switch (sortType)
            {
                case SortType.NameAsc:
                    Sets = new MvxObservableCollection<SetModel>(Sets.OrderBy(x => x.Name));
                    break;
                case SortType.NameDesc:
                    Sets = new MvxObservableCollection<SetModel>(Sets.OrderByDescending(x => x.Name));
                    break;
                case SortType.DateAsc:
                    Sets = new MvxObservableCollection<SetModel>(Sets.OrderBy(x => x.CreatedDate));
                    break;
                case SortType.DateDesc:
                    Sets = new MvxObservableCollection<SetModel>(Sets.OrderByDescending(x => x.CreatedDate));
                    break;
            }
        }

        public IMvxAsyncCommand<SetModel> SelectSetCommand
        {
            get
            {
                return _selectSetCommand ?? (_selectSetCommand =
                            new MvxAsyncCommand<SetModel>(async (set) =>
                            {
                                await ProcessIsBusy(async () =>
                                {
                                    // A locked set only shows a toast and does not navigate.
                                    if(set.IsLocked)
                                    {
                                        ShowToast("Ten zestaw wymaga pakietu VIP.");
                                        return;
                                    }

                                    // The anonymous object becomes JSON such as
                                    // {"SetId":…,"SetName":…,"CategoryId":…}, which
                                    // LearnTypeViewModel receives as its string parameter.
                                    var message = new { SetId = set.Id, SetName = set.Name, CategoryId = categoryId };
                                    await NavigationService.Navigate<LearnTypeViewModel, string>(JsonConvert.SerializeObject(message));
                                });
                            }));
            }
        }

        private IMvxAsyncCommand<SetModel> _selectSetCommand;

        public MvxObservableCollection<SetModel> Sets
        {
            get { return _sets; }
            set
            {
                SetProperty(ref _sets, value);
            }
        }
        private MvxObservableCollection<SetModel> _sets;

        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                SetProperty(ref _headerText, value);
            }
        }
        private string _headerText;
    }
}
