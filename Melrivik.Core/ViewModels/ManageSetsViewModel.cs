/*
 * Lists the user's sets in one folder, whose id and header text arrive as a JSON string in
 * Prepare. Every ViewAppeared reloads them from the category service into two lists: allSets, an
 * unfiltered copy, and Sets, the filtered and sorted list shown. SearchItems and SortSets rebuild
 * Sets and raise RefreshAdapterEvent. Editing and creating hand off to ManageSetViewModel with
 * either the set's entity or this folder's id, and the reload on return picks up their changes.
 */
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models.Entities;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melrivik.Core.ViewModels
{
    public class ManageSetsViewModel : BaseViewModel, IMvxViewModel<string>
    {
        private readonly ICategoryService _categoryService;

        private Guid folderId;

        /// <summary>
        /// Two options, with the ascending one preselected; each Value is a SortType stored as an
        /// int and cast back before sorting.
        /// </summary>
        private readonly List<RadioModel> defaultSort = new List<RadioModel>() { new RadioModel("Nazwa [A-Z]", (int)SortType.NameAsc, true), new RadioModel("Nazwa [Z-A]", (int)SortType.NameDesc) };
        private List<UserSetModel> allSets;
        public List<UserSetModel> Sets { get; set; }
        /// <summary>
        /// Starts out as the very same list instance as defaultSort, and the popup's cancel
        /// callback assigns defaultSort back.
        /// </summary>
        private List<RadioModel> currentSort;

        public ManageSetsViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, ICategoryService categoryService) : base(logProvider, navigationService)
        {
            this._categoryService = categoryService;
            currentSort = defaultSort;
        }

        public void Prepare(string parameter)
        {
            // The parameter must be a JSON object with a FolderId holding a Guid and a HeaderText
            // string.
            var deserializeParams = JsonConvert.DeserializeObject<JObject>(parameter);
            this.folderId = deserializeParams["FolderId"].ToObject<Guid>();
            HeaderText = deserializeParams["HeaderText"].ToObject<string>();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Reloading on every appearance means that returning from ManageSetViewModel after a
            // save or delete shows the current sets.
            UpdateSets();
        }

        public void SearchItems(string value)
        {
            // An empty query restores every set. Otherwise names are matched with Contains after
            // RemovePolishChars is applied to both the name and the query, and then the current
            // sort is applied again.
            Sets = string.IsNullOrEmpty(value) ? allSets.ToList() : allSets.Where(x => x.Name.RemovePolishChars().Contains(value.RemovePolishChars())).ToList();
            SortSets((SortType)currentSort.FirstOrDefault(x => x.IsSelected).Value);
        }

        public void ShowSortPopup()
        {
            popupService.ShowRadioGroupPopup("Sortuj zestawy", currentSort, () =>
            {
                SortSets((SortType)currentSort.FirstOrDefault(x => x.IsSelected).Value);
            }, () => currentSort = defaultSort);
        }

        /// <summary>
        /// Sortuje listę ustawionych zestawów
        /// </summary>
        /// <param name="sortType"></param>
        private void SortSets(SortType sortType)
        {
            // Any SortType other than the two name orders leaves Sets in its current order, though
            // the refresh is still raised.
            switch (sortType)
            {
                case SortType.NameAsc:
                    Sets = Sets.OrderBy(x => x.Name).ToList();
                    break;
                case SortType.NameDesc:
                    Sets = Sets.OrderByDescending(x => x.Name).ToList();
                    break;
            }
            RefreshAdapterEvent?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Przejdź do wyświetlenia wyrazów danego zestawu
        /// </summary>
        /// <param name="set"></param>
        public async Task StartLearn(UserSetModel set)
        {
            await ProcessIsBusy(async () =>
            {
                // User sets belong to no category, so CategoryId is Guid.Empty.
                await NavigationService.Navigate<LearnTypeViewModel, string>(JsonConvert.SerializeObject(new { SetId = set.Id, SetName = set.Name, CategoryId = Guid.Empty }));
            });
        }

        /// <summary>
        /// Aktualizuj zestawy
        /// </summary>
        /// <returns></returns>
        private async Task UpdateSets()
        {
            var sets = await _categoryService.GetUserSetsByFolderId(folderId);
            allSets = sets.Select(x => new UserSetModel(x)).ToList();
            // Sets is a separate copy, so filtering and sorting never alter allSets, and a search
            // typed before the reload is not reapplied.
            Sets = allSets.ToList();
            SortSets((SortType)currentSort.FirstOrDefault(x => x.IsSelected).Value);
            IsNoAddedItemsVisible = !Sets.Any();
        }

        public async Task Edit(UserSetModel set)
        {
            await ProcessIsBusy(async () =>
            {
                // Passing the entity selects ManageSetViewModel's Prepare(SetEntity), so it opens
                // in edit mode.
                await NavigationService.Navigate<ManageSetViewModel, SetEntity>(set.SetEntity);
            });
        }

        public async Task Delete(UserSetModel set)
        {
            await ProcessIsBusy(
                () =>
                {
                    // Deletion happens only in the confirm callback. After a successful delete the
                    // user is flagged for set sync and the list is reloaded before the toast.
                    ShowPopup("Usuń", "Jestes pewien że chcesz usunać ten zestaw?", "Usuń zestaw", async () =>
                    {
                        if (await _categoryService.DeleteSet(set.Id))
                        {
                            userService.User.NeedSyncSets = true;
                            userService.UpdateUser();

                            await UpdateSets();
                            ShowToast("Zestaw został usunięty");
                        }
                        else
                            ShowToast("Błąd");
                    }, "Anuluj", () =>
                    {

                    });
                });
        }

        private string _headerText;
        public string HeaderText
        {
            get => _headerText;
            set => SetProperty(ref _headerText, value);
        }

        private IMvxAsyncCommand _showSetManagerCommand;
        public IMvxAsyncCommand ShowSetManagerCommand => _showSetManagerCommand = _showSetManagerCommand ?? new MvxAsyncCommand(async () =>
        {
            await ProcessIsBusy(async () =>
            {
                // Passing the folder id selects ManageSetViewModel's Prepare(Guid), so a new set
                // is created with this folder preselected.
                await NavigationService.Navigate<ManageSetViewModel, Guid>(this.folderId);
            });
        });
    }
}
