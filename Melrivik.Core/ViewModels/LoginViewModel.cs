/*
 * Signs the user in by email and hashed password, as a guest tied to the device id, or through a
 * social account model built by the caller, and routes every outcome through ShowLoginResult. On
 * success that method fetches the user, initializes local user state, syncs local data and
 * navigates to MainViewModel. The navigation handlers then close this view and ask for the Start
 * view to close. Event subscriptions last from ViewCreated to ViewDestroy. Loader show and hide
 * calls are paired on both the success and exception paths.
 */
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models.Http;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Navigation.EventArguments;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.DTO;
using System.Collections.Generic;
using Melrivik.Data.Models;

namespace Melrivik.Core.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only to hash Password before it is sent in the login request.
        /// </summary>
        public readonly IEncrypterService encrypterService;

        public LoginViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, IEncrypterService encrypterService) : base(logProvider, navigationService)
        {
            this.encrypterService = encrypterService;
        }

        public override void ViewCreated()
        {
            base.ViewCreated();
            NavigationService.DidNavigate += NavigationService_DidNavigate;
            NavigationService.WillNavigate += NavigationService_WillNavigate;
        }

        /// <summary>
        /// Runs before navigation, so this view is closed while MainViewModel is about to be shown;
        /// the DidNavigate handler acts only after it is shown.
        /// </summary>
        private void NavigationService_WillNavigate(object sender, IMvxNavigateEventArgs e)
        {
            if (e.ViewModel is MainViewModel)
            {
                NavigationService.Close(this);
            }
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            NavigationService.DidNavigate -= NavigationService_DidNavigate;
            NavigationService.WillNavigate -= NavigationService_WillNavigate;
            base.ViewDestroy(viewFinishing);
        }

        private void NavigationService_DidNavigate(object sender, IMvxNavigateEventArgs e)
        {
            if (e.ViewModel is MainViewModel)
            {
                // Close the Start viewmodel as user is already logged in
                messenger.Publish(new CloseViewMessage(this, typeof(StartViewModel)));
            }
        }

        /// <summary>
        /// Entry point for a social login whose LoginModel is built by the caller. Returns true
        /// only when Login itself succeeds. A later failure inside ShowLoginResult, such as GetUser
        /// not succeeding, still yields true, because the return value comes from the first result.
        /// Any exception hides the loader, shows an error toast, logs it and returns false.
        /// </summary>
        public async Task<bool> LoginBySocialAccount(LoginModel model)
        {
            try
            {
                loaderService.ShowLoader("Logowanie...", false);
                var result = await accountService.Login(model);
                loaderService.HideLoader();

                await ShowLoginResult(result);
                return result == Result.Success;
            }
            catch (Exception ex)
            {
                loaderService.HideLoader();
                ShowToast("Błąd", false, false);
                analyticsService.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Shows a syncing loader, acts on the login outcome, then hides the loader once the switch
        /// ends. The popup callbacks below run later and manage their own loader.
        /// </summary>
        private async Task ShowLoginResult(Result result)
        {
            loaderService.ShowLoader("Synchronizacja danych...", false);

            switch (result)
            {
                case Result.Success:
                    {
                        var response = await accountService.GetUser();

                        if (response.Result == Data.Models.Enums.Result.Success)
                        {
                            await userService.Initialize(response.Value.Id);
                            var levelResults = new List<LevelResultDTO>();

                            // Server data is applied only when there is no local user or the local
                            // user has no unsynced changes. If NeedSyncUserData is set, local
                            // changes are kept and levelResults stays empty. Guest accounts store
                            // their id in settings; other roles mark the device as registered.
                            if (userService.User == null || (userService.User != null && !userService.User.NeedSyncUserData))
                            {
                                await userService.UpdateUser(response.Value);

                                if (userService.User.Role == Role.Guest)
                                {
                                    SettingsService.GuestUserId = userService.User.Id;
                                }
                                else
                                {
                                    SettingsService.IsUserRegistered = true;
                                }

                                // Level results are downloaded only when none are stored locally
                                // for this user, so existing local results are not replaced here.
                                // A failed download leaves the list empty.
                                var userLevelResults = await levelResultRepository.GetAll(userService.UserId);

                                if (!userLevelResults.Any())
                                {
                                    var levelResponse = await accountService.GetLevelResults();

                                    if (levelResponse.Result == Data.Models.Enums.Result.Success)
                                    {
                                        levelResults.AddRange(levelResponse.Value);
                                    }
                                }
                            }

                            // Runs in both branches above, receiving the server user, the local
                            // user and whatever level results were fetched, possibly none.
                            await accountService.SynchronizeLocalData(response.Value, userService.User, levelResults);

                            await NavigationService.Navigate<MainViewModel>();
                        }
                        else
                        {
                            ShowDefaultServerResponseMessage(response.Result);
                        }
                    }
                    break;
                case Result.NotConfirmed:
                    {
                        ShowPopup("Konto niektywne", "Aby zalogowac się na konto kliknij w link aktywacyjny wysłany na adres email.", "Zamknij", () => { }, "Wyślij ponownie", async () =>
                        {
                            loaderService.ShowLoader("Wysyłanie potwierdzenia...", false);
                            // Reassigns the captured result variable. The resend uses the Email
                            // value current at the moment the button is pressed.
                            result = await accountService.ResendConfirmation(new EmailModel(Email));
                            loaderService.HideLoader();

                            if (result == Result.Success)
                            {
                                ShowToast("Link aktywacyjny został ponownie wysłany.", false, false);
                            }
                            else
                            {
                                ShowDefaultServerResponseMessage(result);
                            }
                        });
                    }
                    break;
                case Result.IsBanned:
                    {
                        // Local user state is reset before the user is told the account is
                        // blocked.
                        userService.ResetUser();
                        ShowPopup("Informacja", "Twoje konto zostało zablokowane. Skontaktuj się z nami w celu wyjaśnienia sprawy.", "Zamknij", () => { }, null, null, true);
                    }
                    break;
                default:
                    ShowDefaultServerResponseMessage(result);
                    break;
            }

            loaderService.HideLoader();
        }

        MvxAsyncCommand _remindPasswordCommand;

        public IMvxAsyncCommand RemindPasswordCommand
        {
            get
            {
                return _remindPasswordCommand ?? (_remindPasswordCommand = new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        await NavigationService.Navigate<ResetPasswordViewModel>();
                    }, false);
                }, null, allowConcurrentExecutions: false));
            }
        }

        MvxAsyncCommand _loginCommand;

        public IMvxAsyncCommand LoginCommand
        {
            get
            {
                // Created once and reused. allowConcurrentExecutions false keeps a second login
                // from starting while one is still running.
                return _loginCommand ?? (_loginCommand = new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        try
                        {
                            // Validation runs in order: empty fields first, then email format.
                            // Each failure shows a toast and returns before any loader or network
                            // call.
                            if (string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password))
                            {
                                ShowToast("Wypełnij wszystkie pola", false, false);
                                return;
                            }

                            if (!Helpers.IsEmailCorrect(Email))
                            {
                                ShowToast("Wprowadzono niepoprawny adres email", false, false);
                                return;
                            }

                            loaderService.ShowLoader("Logowanie...", false);
                            // Only the hash from encrypterService is sent, together with the
                            // device id and the Default authorization type.
                            var result = await accountService.Login(new LoginModel(Email, encrypterService.GetHash(Password), SettingsService.DeviceId, AuthorizationType.Default));
                            loaderService.HideLoader();

                            await ShowLoginResult(result);
                        }
                        catch (Exception ex)
                        {
                            loaderService.HideLoader();
                            ShowToast("Błąd", false, false);
                            analyticsService.LogError(ex);
                        }
                    }, true);
                }, null, allowConcurrentExecutions: false));
            }
        }

        MvxAsyncCommand _continueCommand;
        public IMvxAsyncCommand ContinueCommand
        {
            get
            {
                return _continueCommand ?? (_continueCommand = new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        try
                        {
                            // Guest login sends an empty email and password, so only DeviceId and
                            // the Guest authorization type distinguish the request.
                            var model = new LoginModel(string.Empty, string.Empty, SettingsService.DeviceId, AuthorizationType.Guest);
                            loaderService.ShowLoader("Logowanie...", false);
                            var result = await accountService.Login(model);
                            loaderService.HideLoader();

                            await ShowLoginResult(result);
                        }
                        catch (Exception ex)
                        {
                            loaderService.HideLoader();
                            ShowToast("Błąd", false, false);
                            analyticsService.LogError(ex);
                        }
                    }, true);
                }, null, allowConcurrentExecutions: false));
            }
        }

        string _email;
        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }

        string _password;
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        /// <summary>
        /// Read straight from settings on every get, so it reflects the flag set in
        /// ShowLoginResult. No change notification is raised for it here.
        /// </summary>
        public bool IsUserRegistered
        {
            get { return SettingsService.IsUserRegistered; }
        }
    }
}
