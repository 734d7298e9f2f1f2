/*
 * Runs the startup sequence. Initialize restores the saved user and the device id. Once the view
 * appears, ProcessUpdate checks connectivity, the required app version, the language data version
 * and the account status, then Continue picks the next screen. Steps that show a popup return at
 * once and leave the rest to the popup button. The WillNavigate handler closes this view model as
 * soon as any navigation starts, so the screen closes itself once it hands off.
 */
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using System;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using Microsoft.Extensions.Logging;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Repository;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.Http;
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.Entities;

namespace Melrivik.Core.ViewModels
{
    public class UpdateViewModel : BaseViewModel
    {
        #region PRIVATE_FIELDS
        private readonly IApplicationService _applicationService;
        private readonly ILanguageRepository _languageRepository;
        private string _loadingText;
        #endregion
        #region PROPERTIES
        /// <summary>
        /// Raised by Continue with a null sender just before its one-second pause.
        /// </summary>
        public EventHandler HideImageEvent { get; set; }
        /// <summary>
        /// Holds the ProcessUpdate task started in ViewAppeared, which is not awaited there.
        /// </summary>
        public Task UpdateTask { get; set; }
        #endregion

        public UpdateViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, IApplicationService applicationService, ILanguageRepository languageRepository) : base(logProvider, navigationService)
        {
            _applicationService = applicationService;
            _languageRepository = languageRepository;
        }

        #region BASE_OVERRIDE
        public override async Task Initialize()
        {
            // Guid.Empty means no user id was saved, so userService is not initialized.
            if (SettingsService.CurrentUserId != Guid.Empty)
            {
                await userService.Initialize(SettingsService.CurrentUserId);
            }

            // The device id is read and stored only while none is saved; a failure is logged, and
            // startup goes on without a device id.
            if (string.IsNullOrEmpty(SettingsService.DeviceId))
            {
                try
                {
                    SettingsService.DeviceId = helperService.DeviceId;
                }
                catch (Exception ex)
                {
                    analyticsService.LogError(ex);
                }
            }
            await base.Initialize();
        }
        public override void ViewCreated()
        {
            base.ViewCreated();

            // Any navigation that starts closes this view model, which is how the screen goes away
            // after Continue navigates.
            NavigationService.WillNavigate += NavigationService_WillNavigate;
        }
        private void NavigationService_WillNavigate(object sender, MvvmCross.Navigation.EventArguments.IMvxNavigateEventArgs e)
        {
            // The returned task is not awaited, because the event handler returns void.
            NavigationService.Close(this);
        }
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Started without awaiting because ViewAppeared is synchronous; the task is kept in
            // UpdateTask.
            UpdateTask = ProcessUpdate();
        }
        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Pairs with the subscription in ViewCreated; a handler left attached would keep this
            // instance reachable from the navigation service.
            NavigationService.WillNavigate -= NavigationService_WillNavigate;
            base.ViewDestroy(viewFinishing);
        }
        #endregion

        private async Task ProcessUpdate()
        {
            LoadingText = "Nawiązywanie połączenia z serwerem...";

            // When offline, all server checks are skipped, and the popup button goes straight to
            // Continue.
            if (!helperService.IsConnected)
            {
                ShowPopup("Błąd połączenia z siecią", "Niektóre funkcje aplikacji mogą nie działać poprawnie.", "Rozumiem", async () =>
                {
                    await Continue();
                });
                return;
            }

            LoadingText = "Sprawdzanie wersji aplikacji...";

            Result checkApp = await CheckAppVersion();
            // An outdated app does not reach Continue: both popup buttons close this view model,
            // one of them after calling ShowMarket.
            if (checkApp == Result.NotSupported)
            {
                ShowPopup("Informacja", "Dostępna jest nowsza wersja aplikacji. Do prawidłowego działania aplikacji należy zaktualizować aplikacje.", "Aktualizuj", async () =>
                {
                    helperService.ShowMarket();
                    await NavigationService.Close(this);
                }, "Zamknij", async () =>
                {
                    await NavigationService.Close(this);
                });
                return;
            }
            else if (checkApp == Result.Failure)
            {
                // When the server can't be reached for the version check, the language update and
                // user sync are skipped, and the popup button continues.
                ShowPopup("Błąd połączenia z serwerem", "Niektóre funkcje aplikacji mogą nie działać przez jakiś czas.", "Rozumiem", async () =>
                {
                    await Continue();
                });
                return;
            }

            //Update dla językowych
            LoadingText = "Sprawdzanie aktualizacji...";
            // A failed version request is reported, and the user sync below still runs.
            ResponseModel<long> response = await _applicationService.GetLanguageVersion();
            if (response.Result == Result.Success)
            {
                long languageVersion = response.Value;
                // Downloads only when the server version is newer: a stored 3 against a server 5
                // downloads, while equal values skip.
                if (SettingsService.Version < languageVersion)
                {
                    LoadingText = "Pobieranie danych...";
                    ResponseModel<LanguageDTO> responseLanguage = await _applicationService.GetLanguage();
                    if (responseLanguage.Result == Result.Success && responseLanguage.Value != null)
                    {
                        LoadingText = "Aktualizacja...";

                        // The stored version advances only after Update succeeds, so a failed
                        // update is tried again on the next start.
                        if (await _languageRepository.Update(Mapper.MapLanguage(responseLanguage.Value)))
                            SettingsService.Version = languageVersion;
                        else
                        {
                            ShowToast("Błąd aktualizacji", false, false);
                        }
                    }
                    else
                        ShowDefaultServerResponseMessage(responseLanguage.Result);
                }
            }
            else
                ShowDefaultServerResponseMessage(response.Result);

            // Account sync runs only when a user is loaded.
            if (userService.User != null)
            {
                LoadingText = "Pobieranie danych użytkownika...";
                ResponseModel<UserDTO> userResponse = await accountService.GetUser();
                switch (userResponse.Result)
                {
                    case Result.Success:
                        await accountService.SynchronizeLocalData(userResponse.Value, userService.User);
                        break;
                    // When the account is missing on the server, local user data is cleared and
                    // the flow goes on to Continue.
                    case Result.NotFoundUser://nie znaleziono użytkownika
                        ResetUserData();
                        break;
                    case Result.IsBanned://użytkownik zablokowany
                        // For a banned account, this logs out and clears the user, then returns,
                        // so Continue runs once from the popup button and not again at the end.
                        accountService.LogOut();
                        ResetUserData();
                        ShowPopup("Konto zablokowane", "Twoje konto zostało zablokowane.", "Zamknij", async () =>
                        {
                            await Continue();
                        }, null, null, true);
                        return;
                    default:
                        // Other results are reported, and startup still proceeds to Continue.
                        ShowDefaultServerResponseMessage(userResponse.Result, false);
                        break;
                }
            }

            await Continue();
        }
        /// <summary>
        /// Returns NotSupported only when the local version code is known (non-zero) and below the
        /// server minimum, e.g. 41 against 42; a zero code or any non-Failure error counts as Success.
        /// </summary>
        private async Task<Result> CheckAppVersion()
        {
            ResponseModel<int> response = await _applicationService.GetRequiredAppVersion();
            if (response.Result == Result.Failure)
                return Result.Failure;
            else
            {
                long versionCode = helperService.VersionCode;
                if (versionCode != 0 && response.Result == Result.Success && versionCode < response.Value)
                {
                    return Result.NotSupported;
                }
                else
                {
                    return Result.Success;
                }
            }
        }
        private async Task Continue()
        {
            HideImageEvent?.Invoke(null, EventArgs.Empty);

            await Task.Delay(1000);
            // A loaded user has their last activity updated and goes to MainViewModel; without a
            // user, the destination depends on the platform.
            if (userService.User != null)
            {
                accountService.UpdateUserLastActivity();
                await NavigationService.Navigate<MainViewModel>();
            }
            else
            {
                // Only Android and UWP have a destination here; on any other OS without a user, no
                // navigation starts and this view model stays open.
                if (helperService.CurrentOS == OS.Android)
                    await NavigationService.Navigate<StartViewModel>();
                else if (helperService.CurrentOS == OS.UWP)
                    await NavigationService.Navigate<LoginViewModel>();
            }
        }
        private void ResetUserData()
        {
            userService.ResetUser();
        }

        #region PROPERTIES
        /// <summary>
        /// Status line that is set before each startup step and bound through SetProperty.
        /// </summary>
        public string LoadingText
        {
            get { return _loadingText; }
            set { SetProperty(ref _loadingText, value); }
        }
        #endregion
    }
}
