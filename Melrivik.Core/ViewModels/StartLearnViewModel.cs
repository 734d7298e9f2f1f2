/*
 * Starts the learning modes. StartLearnCommand makes sure word categories exist before it opens
 * CategoriesViewModel. It first reads them from ICategoryService into the static allCategories. If
 * none exist and the device is online, it checks the server language version, stores a newer
 * language through ILanguageRepository and reads the categories again. If categories are still
 * missing, an error popup closes this view. The other commands open the user-set and own-folder
 * screens or show a toast for grammar, and ProcessAd just awaits the task it is given.
 */
using Melrivik.Data.Models.ViewModels;
using Melrivik.Core.Services.Interfaces;
using System.Collections.Generic;
using MvvmCross.Navigation;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using Melrivik.Data.Models;
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.Http;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Repository;
using MvvmCross.Commands;
using Melrivik.Data.Models.Entities;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Linq;

namespace Melrivik.Core.ViewModels
{
    public class StartLearnViewModel : BaseViewModel
    {
        private readonly IApplicationService _applicationService;

        private readonly ILanguageRepository _languageRepository;

        private readonly ICategoryService _categoryService;

        /// <summary>
        /// Being static, categories loaded once are reused by later instances. Null means they were
        /// never loaded, and an empty list means the local store had none, which triggers a
        /// download.
        /// </summary>
        private static List<CategoryModel> allCategories;

        public Func<Task> CurrentTask { get; set; }

        public StartLearnViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService,
                                     ICategoryService categoryService, IApplicationService applicationService, ILanguageRepository languageRepository) : base(logProvider, navigationService)
        {
            _categoryService = categoryService;
            _applicationService = applicationService;
            _languageRepository = languageRepository;
        }

        async Task ProcessAd(Func<Task> task)
        {
            await task();
        }

        public IMvxAsyncCommand StartLearnCommand
        {
            get
            {
                return _startLearnCommand ?? (_startLearnCommand =
                            new MvxAsyncCommand(async () =>
                            {
                                await ProcessIsBusy(async () =>
                                {

                                    // Trace for an empty local store: null leads to
                                    // LoadCategories, which gives an empty list. If the device is
                                    // connected, DownloadCategories returns true and a second load
                                    // fills the list, so navigation proceeds. If the download
                                    // returns false, the list stays empty and the error popup
                                    // appears.
                                    if (allCategories == null)
                                    {
                                        await LoadCategories();
                                    }

                                    if (!allCategories.Any())
                                    {
                                        // With no local categories and no connection, the error
                                        // shows at once without a download attempt.
                                        if (!helperService.IsConnected)
                                        {
                                            ShowConnectionError();
                                            return;
                                        }

                                        if (await DownloadCategories())
                                        {
                                            await LoadCategories();
                                        }
                                    }

                                    if (allCategories.Any())
                                    {
                                        // The loaded list itself is passed as the navigation
                                        // parameter to CategoriesViewModel.
                                        await ProcessAd(async () => await NavigationService.Navigate<CategoriesViewModel, List<CategoryModel>>(allCategories));
                                    }
                                    else
                                    {
                                        ShowConnectionError();
                                    }

                                });
                            }));
            }
        }

        private async Task LoadCategories()
        {
            loaderService.ShowLoader("Wczytywanie kategorii...");
            // Each category entity from the service is wrapped in a CategoryModel for display.
            allCategories = (await _categoryService.GetWordCategories()).Select(x => new CategoryModel(x)).ToList();
            loaderService.HideLoader();
        }

         /// <summary>
         /// Returns true only when all of these hold: the version request succeeds, the server
         /// version is greater than SettingsService.Version, the language fetch succeeds with a
         /// non-null value, and the repository update succeeds. For example, stored 3 and server 5
         /// triggers a download, while stored 5 and server 5 returns false without fetching. Any
         /// exception is logged and yields false. Every return path hides the loader.
         /// </summary>
         private async Task<bool> DownloadCategories()
        {
            loaderService.ShowLoader("Pobieranie danych...");

            try
            {
                ResponseModel<long> response = await _applicationService.GetLanguageVersion();

                if (response.Result == Result.Success)
                {
                    long version = response.Value;

                    if (SettingsService.Version < version)
                    {
                        ResponseModel<LanguageDTO> responseLanguage = await _applicationService.GetLanguage();

                        if(responseLanguage.Result == Result.Success && responseLanguage.Value != null)
                        {
                            if (await _languageRepository.Update(Mapper.MapLanguage(responseLanguage.Value)))
                            {
                                // The stored version is raised only after the repository update
                                // succeeds, so a failed update is attempted again on the next
                                // call.
                                SettingsService.Version = version;
                                loaderService.HideLoader();
                                return true;
                            }
                            else
                            {
                                ShowToast("Błąd aktualizacji");
                            }
                        }
                        else
                        {
                            // A failed language fetch shows the server response message, but a
                            // failed version request falls through to false without a message.
                            ShowDefaultServerResponseMessage(responseLanguage.Result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                analyticsService.LogError(ex);
            }

            loaderService.HideLoader();
            return false;
        }

        private void ShowConnectionError()
        {
            // The popup's action closes this view model through NavigationService.
            ShowPopup("Błąd aktualizacji", $"Nie udało pobrać się słówek do nauki. Sprawdź połączenie z siecią i spróbuj ponownie.", "Rozumiem", async ()=> await NavigationService.Close(this));
        }

        public IMvxAsyncCommand StartSetsCommand
        {
            get
            {
                return _startSetsCommand ?? (_startSetsCommand =
                            new MvxAsyncCommand(async () =>
                            {
                                await ProcessAd(async () => await NavigationService.Navigate<UserSetsViewModel>());
                            }));
            }
        }

        public IMvxAsyncCommand StartGrammarCommand
        {
            get
            {
                return _startGrammarCommand ?? (_startGrammarCommand =
                            new MvxAsyncCommand(async () =>
                            {
                                // Grammar only shows a toast and does not navigate.
                                await ProcessIsBusy(() => ShowToast("Nauka gramatyki w przygotowaniu"));
                            }));
            }
        }

        public IMvxAsyncCommand StartOwnSetsCommand
        {
            get
            {
                return _startOwnSetsCommand ?? (_startOwnSetsCommand =
                            new MvxAsyncCommand(async () =>
                            {
                                await ProcessIsBusy(async () =>
                                {
                                    await ProcessAd(async () => await NavigationService.Navigate<ManageFolderSetsViewModel>());
                                });
                            }));
            }
        }

        private IMvxAsyncCommand _startLearnCommand;

        private IMvxAsyncCommand _startSetsCommand;

        private IMvxAsyncCommand _startGrammarCommand;

        private IMvxAsyncCommand _startOwnSetsCommand;

        public bool IsAdInfoVisible
        {
            get { return _isAdInfoVisible; }
            set
            {
                SetProperty(ref _isAdInfoVisible, value);
            }
        }
        private bool _isAdInfoVisible;
    }
}
