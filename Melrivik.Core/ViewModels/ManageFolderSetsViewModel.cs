/*
 * Backs a screen that lists the user's folders and user sets together, with search, sort, open,
 * rename, delete and create actions. UpdateSets loads both from ICategoryService into allData.
 * SearchItems filters allData into Data, and SortSets orders Data and raises RefreshAdapterEvent
 * so the view redraws. Each successful change made through the service sets a sync flag on the
 * user, calls UpdateUser and reloads through the same path, so the shown list is rebuilt rather
 * than patched. The search text and the selected sort option are kept in fields and applied again
 * on each reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melrivik.Core.Services.Interfaces;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Newtonsoft.Json;

namespace Melrivik.Core.ViewModels
{
    public class ManageFolderSetsViewModel : BaseViewModel
    {
        /// <summary>
        /// The list the view shows: a filtered, sorted copy built from allData, replaced as a whole
        /// on each search or sort rather than changed in place.
        /// </summary>
        public List<ManageSetItemModel> Data { get; set; }

        private readonly ICategoryService _categoryService;

        /// <summary>
        /// Every loaded folder and user set. It stays null until the first load completes, which
        /// SearchItems checks for.
        /// </summary>
        private List<ManageSetItemModel> allData;

        private string searchText;

        /// <summary>
        /// The four sort choices. Each Value is a SortType cast to int, which SortSets reads back.
        /// The folders-first option (TypeDesc) starts selected.
        /// </summary>
        private readonly List<RadioModel> defaultSort = new List<RadioModel>()
        {
            new RadioModel("Nazwa [A-Z]", (int) SortType.NameAsc, false),
            new RadioModel("Nazwa [Z-A]", (int) SortType.NameDesc, false),
            new RadioModel("Zestawy", (int) SortType.TypeAsc, false),
            new RadioModel("Foldery", (int) SortType.TypeDesc, true),
        };

        /// <summary>
        /// The options shown in the sort popup. Whichever one is selected decides the order on
        /// every search and reload.
        /// </summary>
        private List<RadioModel> currentSort;

        public ManageFolderSetsViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, ICategoryService categoryService)
            :base(logProvider, navigationService)
        {
            _categoryService = categoryService;
            currentSort = defaultSort;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // The load runs on a pool thread and is not awaited, so ViewAppeared returns at once
            // and the list fills when UpdateSets ends. It runs again on every appearance.
            Task.Run(async () => await UpdateSets());
        }

        public void SearchItems(string value)
        {
            // Matching compares names with Polish characters removed, so a query typed without
            // diacritics still finds accented names. The comparison is case-sensitive. The query is
            // kept, so a search typed before the load, or standing at a reload, is applied by it.
            searchText = value;
            if (allData == null)
                return;

            // Filtering always starts from allData, not from Data, so narrowing a query and then
            // widening it brings hidden items back.
            Data = (string.IsNullOrEmpty(value) ? allData : allData.Where(x => x.Name.RemovePolishChars().Contains(value.RemovePolishChars()))).ToList();
            // Filtering yields allData's order, so the selected sort has to be applied again
            // afterwards.
            SortSets((SortType)currentSort.FirstOrDefault(x => x.IsSelected).Value);
        }

        public void ShowSortPopup()
        {
            // The popup works on currentSort's items directly, so the confirm callback only has to
            // read which option is selected now. The second callback sets currentSort back to
            // defaultSort.
            popupService.ShowRadioGroupPopup("Sortuj zestawy", currentSort, () =>
            {
                SortSets((SortType)currentSort.FirstOrDefault(x => x.IsSelected).Value);
            }, () => currentSort = defaultSort);
        }

        private void SortSets(SortType sortType)
        {
            // Each case builds a new list from Data. Example with set B, folder A and set A:
            // TypeAsc puts IsFolder false before true, giving set A, set B, folder A. TypeDesc
            // sorts on !IsFolder, giving folder A, set A, set B.
            switch (sortType)
            {
                case SortType.NameAsc:
                    Data = Data.OrderBy(x => x.Name).ToList();
                    break;
                case SortType.NameDesc:
                    Data = Data.OrderByDescending(x => x.Name).ToList();
                    break;
                case SortType.TypeAsc:
                    Data = Data.OrderBy(x => x.IsFolder).ThenBy(x => x.Name).ToList();
                    break;
                case SortType.TypeDesc:
                    Data = Data.OrderBy(x => !x.IsFolder).ThenBy(x => x.Name).ToList();
                    break;
            }

            // Data is a plain auto-property, so this event is what tells the view to redraw. It
            // fires even when no case matched.
            RefreshAdapterEvent?.Invoke(null, EventArgs.Empty);
        }
        #region Commands

        public async Task ItemClick(ManageSetItemModel manageItem)
        {
            await ProcessIsBusy(async () =>
            {
                // Folders open ManageSetsViewModel and sets open LearnTypeViewModel. Both receive
                // their arguments as a JSON string of an anonymous object, so these property names
                // must match what those view models read.
                if (manageItem.IsFolder)
                {
                    await NavigationService.Navigate<ManageSetsViewModel, string>(
                        JsonConvert.SerializeObject(new
                        {
                            FolderId = manageItem.Id,
                            HeaderText = manageItem.Name
                        }));
                }
                else
                {
                    // User sets belong to no category, so CategoryId is Guid.Empty.
                    await NavigationService.Navigate<LearnTypeViewModel, string>(
                        JsonConvert.SerializeObject(new
                        {
                            SetId = manageItem.Id,
                            SetName = manageItem.Name,
                            CategoryId = Guid.Empty
                        }));
                }
            }, false);
        }

        public async Task Edit(ManageSetItemModel manageItem)
        {
            await ProcessIsBusy(async () =>
            {
                if (manageItem.IsFolder)
                {
                    // Folders are renamed through an input popup that is given the current name,
                    // while sets go to ManageSetViewModel with their entity instead. The checks
                    // below run only when the popup's action fires.
                    popupService.ShowInputPopup("Zmień nazwę", "Nazwa", "Zapisz", async () =>
                    {
                        // Only an empty or null name is rejected, so a name made only of spaces
                        // passes.
                        if (string.IsNullOrEmpty(popupService.InputText))
                        {
                            ShowToast("Nazwa nie może być pusta.");
                            return;
                        }

                        // Folder names must be unique ignoring case, among all folders, whatever the
                        // current search shows. The folder being renamed is not compared with itself.
                        if (allData.Any(x => x.IsFolder && x.Id != manageItem.Id && x.Name.ToLower() == popupService.InputText.ToLower()))
                        {
                            ShowToast("Folder o takiej nazwie już istnieje.");
                            return;
                        }

                        // The new name is written to the entity before the save. If UpdateFolder
                        // fails, the entity gets its shown name back.
                        manageItem.Folder.Name = popupService.InputText;
                        if (await _categoryService.UpdateFolder(manageItem.Folder))
                        {
                            // On success the folder sync flag is raised and UpdateUser is called
                            // before the reload, so the list shows the stored name.
                            userService.User.NeedSyncFolders = true;
                            userService.UpdateUser();
                            await UpdateSets();
                        }
                        else
                        {
                            manageItem.Folder.Name = manageItem.Name;
                            ShowToast("Błąd");
                        }
                    }, manageItem.Name);
                }
                else
                    await NavigationService.Navigate<ManageSetViewModel, Data.Models.Entities.SetEntity>(manageItem.SetEntity);
            }, false);
        }

        public async Task Delete(ManageSetItemModel manageItem)
        {
            await ProcessIsBusy(async () =>
            {
                if (manageItem.IsFolder)
                {
                    // A folder holding sets is deleted only after the user confirms, and then both
                    // sync flags are raised because its contents go with it. An empty folder is
                    // deleted at once and raises only the folder flag.
                    if (manageItem.FolderSets.Any())
                    {
                        ShowPopup("Usuń", "Jestes pewien że chcesz usunać folder z całą zawartością?", "Usuń folder", async () =>
                        {
                            if (await _categoryService.DeleteFolder(manageItem.Id))
                            {
                                userService.User.NeedSyncFolders = userService.User.NeedSyncSets = true;
                                userService.UpdateUser();
                                await UpdateSets();
                            }
                            else
                                ShowToast("Błąd");
                        }, null, null, true);
                    }
                    else
                    {
                        if (await _categoryService.DeleteFolder(manageItem.Id))
                        {
                            userService.User.NeedSyncFolders = true;
                            userService.UpdateUser();
                            await UpdateSets();
                        }
                        else
                            ShowToast("Błąd");
                    }
                }
                else
                {
                    // Sets are deleted without any confirmation, and only the sets sync flag is
                    // raised.
                    if (await _categoryService.DeleteSet(manageItem.Id))
                    {
                        userService.User.NeedSyncSets = true;
                        userService.UpdateUser();
                        await UpdateSets();
                    }
                    else
                        ShowToast("Błąd");
                }
            }, false);
        }

        #endregion

        /// <summary>
        /// Rebuilds the lists from the service, folders first and then user sets. It then
        /// re-applies the current search and sort and updates the empty-state flag, which reflects
        /// the whole unfiltered list.
        /// </summary>
        private async Task UpdateSets()
        {
            var folders = await _categoryService.GetFolders(true);
            allData = folders.Select(x => new ManageSetItemModel(x)).ToList();

            allData.AddRange((await _categoryService.GetUserSets(true)).Select(x => new ManageSetItemModel(x)));

            // Data is a copy, filtered by the standing search and sorted, so sorting and
            // filtering never reorder allData.
            SearchItems(searchText);

            // Example: with two folders loaded and a search that matches neither, Data is empty
            // but this flag stays false.
            IsNoAddedItemsVisible = !allData.Any();
        }

        private IMvxAsyncCommand _showSetManagerCommand;
        /// <summary>
        /// Created on first access and cached in the backing field, so bindings always get the same
        /// command. It opens ManageSetViewModel without a parameter.
        /// </summary>
        public IMvxAsyncCommand ShowSetManagerCommand =>
            _showSetManagerCommand ?? (_showSetManagerCommand = new MvxAsyncCommand(async () =>
            {
                await ProcessIsBusy(async () => { await NavigationService.Navigate<ManageSetViewModel>(); },
                    false);
            }));

        private IMvxAsyncCommand _createFolderCommand;
        public IMvxAsyncCommand CreateFolderCommand =>
            _createFolderCommand ?? (_createFolderCommand = new MvxAsyncCommand(async () =>
            {
                await ProcessIsBusy(() =>
                {
                    popupService.ShowInputPopup("Nowy folder", "Nazwa", "Utwórz", async () =>
                        {
                            if (string.IsNullOrEmpty(popupService.InputText))
                            {
                                ShowToast("Nazwa nie może być pusta.");
                                return;
                            }

                            // Unlike the rename check, no Id is excluded, because the new folder
                            // is not in allData yet. A name that differs only in case, such as
                            // Work against work, is rejected.
                            if (allData.Any(x => x.IsFolder && x.Name.ToLower() == popupService.InputText.ToLower()))
                            {
                                ShowToast("Folder o takiej nazwie już istnieje.");
                                return;
                            }

                            // The entity gets a new Guid, a UTC creation time, an empty set list
                            // and the current user's id before it is passed to AddFolder.
                            var folder = new Data.Models.Entities.FolderEntity()
                            {
                                Id = Guid.NewGuid(),
                                CreatedDate = DateTime.UtcNow,
                                Name = popupService.InputText,
                                Sets = new List<Data.Models.Entities.SetEntity>(),
                                UserId = userService.UserId
                            };

                            if (await _categoryService.AddFolder(folder))
                            {
                                userService.User.NeedSyncFolders = true;
                                userService.UpdateUser();
                                await UpdateSets();
                            }
                            else
                                ShowToast("Błąd");
                        }, "");
                }, false);
            }));
    }
}
