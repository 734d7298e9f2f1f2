/*
 * Runs the password-reset screen. SendNewPasswordCommand validates the bound Email and asks the
 * application service to reset the password for that address. On success a popup appears, and its
 * button closes this view model. A server error result goes to ShowDefaultServerResponseMessage,
 * and an exception produces a toast plus an analytics log.
 */
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.Http;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;

namespace Melrivik.Core.ViewModels
{
    public class ResetPasswordViewModel : BaseViewModel
    {
        #region PRIVATE_FIELDS
        /// <summary>
        /// Used for the ResetPassword call instead of the base class's accountService.
        /// </summary>
        private readonly IApplicationService _applicationService;
        private IMvxAsyncCommand _sendNewPasswordCommand;
        private string _email;
        #endregion

        public ResetPasswordViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, IApplicationService applicationService) : base(logProvider, navigationService)
        {
            _applicationService = applicationService;
        }

        #region COMMANDS
        public IMvxAsyncCommand SendNewPasswordCommand
        {
            get
            {
                // Created on first read and cached, so every read returns the same command.
                return _sendNewPasswordCommand ?? (_sendNewPasswordCommand = new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        try
                        {
                            // Emptiness is checked before format, so an empty field gets its own
                            // message instead of the invalid-address one.
                            if (string.IsNullOrEmpty(Email))
                            {
                                ShowToast("Pole nie może być puste", false, false);
                                return;
                            }
                            if (!Helpers.IsEmailCorrect(Email))
                            {
                                ShowToast("Wprowadzono niepoprawny adres email", false, false);
                                return;
                            }

                            loaderService.ShowLoader("Resetowanie hasła...", false);
                            // The loader shown above is hidden right after the await, and the
                            // catch block also hides it if this call throws.
                            Result result = await _applicationService.ResetPassword(new EmailModel(Email));
                            loaderService.HideLoader();
                            if (result == Result.Success)
                            {
                                // The view model closes only when the popup button runs its
                                // callback; on a failure result the screen stays open for another
                                // attempt.
                                ShowPopup("Reset hasła", "Nowe hasło zostało wysłane na adres email przypisany do konta.", "Zamknij", async () => { await NavigationService.Close(this); }, null, null, true);
                            }
                            else
                                ShowDefaultServerResponseMessage(result);
                        }
                        catch (Exception ex)
                        {
                            loaderService.HideLoader();
                            ShowToast("Błąd", false, false);
                            analyticsService.LogError(ex);
                        }
                    });
                }));
            }
        }
        #endregion
        #region PROPERTIES
        /// <summary>
        /// Bound address field; SetProperty raises a change notification when the value changes.
        /// </summary>
        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }
        #endregion
    }
}
