/*
 * Runs the account sign-up screen. RegisterCommand checks the bound Username, Email, Password and
 * ConfirmPassword fields locally, hashes the password and sends the registration through
 * accountService. ResendConfirmationCommand asks the server to send the activation link again.
 * Both commands share registeredEmail and lastResendDate, which a successful registration fills
 * in, so a resend goes to the address just registered and waits at least a minute after the
 * previous send. Both commands run inside ProcessIsBusy and report problems through toasts, popups
 * or ShowDefaultServerResponseMessage.
 */
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models;
using Melrivik.Data.Models.DTO;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.Http;
using Melrivik.Data.Repository;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;

namespace Melrivik.Core.ViewModels
{
    public class RegisterViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplies the hash that is sent in place of the typed password.
        /// </summary>
        private readonly IEncrypterService _encrypterService;
        #region PRIVATE_FIELDS
        /// <summary>
        /// Copied from Email at the moment registration succeeds, because the Email field is
        /// cleared right after; ResendConfirmationCommand sends to this address.
        /// </summary>
        private string registeredEmail;
        /// <summary>
        /// UTC time of the last registration or resend, checked by the one-minute throttle; it
        /// starts at default(DateTime), far in the past, which the throttle does not block.
        /// </summary>
        private DateTime lastResendDate;

        private IMvxAsyncCommand _registerCommand;
        private IMvxAsyncCommand _resendConfirmationCommand;
        private string _username;
        private string _email;
        private string _password;
        private string _confirmPassword;
        private bool _isResendButtonVisible;
        #endregion

        public RegisterViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, IEncrypterService encrypterService) : base(logProvider, navigationService)
        {
            _encrypterService = encrypterService;
        }

        #region COMMANDS
        public IMvxAsyncCommand RegisterCommand
        {
            get
            {
                // Created on first read and cached, so repeated reads by bindings share one
                // command instance.
                return _registerCommand ?? (_registerCommand = new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        try
                        {
                            // Checks run in a fixed order and stop at the first failure, showing a
                            // single toast: empty fields, username length, password match,
                            // password length, then email format.
                            if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password) || string.IsNullOrEmpty(ConfirmPassword))
                            {
                                ShowToast("Wypełnij wszystkie pola", false, false);
                                return;
                            }
                            // Bounds are inclusive: 5 and 15 characters pass, while 4 or 16 are
                            // rejected.
                            if (Username.Length < 5 || Username.Length > 15)
                            {
                                ShowToast("Nazwa użytkownika powinna mieć długość od 5 do 15 znaków", false, false);
                                return;
                            }
                            // This is compared before the length check, so mismatched short
                            // passwords report the mismatch first.
                            if (Password != ConfirmPassword)
                            {
                                ShowToast("Podane hasła się różnią", false, false);
                                return;
                            }
                            // ConfirmPassword already equals Password here, so one length check
                            // covers both; 6 characters is the shortest accepted.
                            if (Password.Length < 6)
                            {
                                ShowToast("Hasło nie powinno być krótsze niż 6 znaków", false, false);
                                return;
                            }
                            if (!Helpers.IsEmailCorrect(Email))
                            {
                                ShowToast("Wprowadzono niepoprawny adres email", false, false);
                                return;
                            }

                            loaderService.ShowLoader("Rejestracja konta...", false);
                            // The request carries the value from GetHash rather than the typed
                            // password, and the loader stays on screen until the awaited call
                            // returns.
                            Result result = await accountService.Register(new RegisterModel(Username, Email, _encrypterService.GetHash(Password)));
                            loaderService.HideLoader();
                            if (result == Result.Success)
                            {
                                ShowPopup("Rejestracja konta", "Rejestracja konta przebiegła pomyślnie. Aby się zalogować kliknij w link aktywacyjny wysłany na adres email.", "Zamknij", () => { }, null, null, true);

                                // Saved before the field reset below, which would otherwise leave
                                // no address for a later resend.
                                registeredEmail = Email;
                                // This class turns the resend control on here and nowhere else.
                                IsResendButtonVisible = true;
                                // The chained assignment empties all four fields through their
                                // setters, so each raises a change notification and the bound form
                                // clears.
                                Username = Email = Password = ConfirmPassword = string.Empty;
                                // Starts the one-minute resend wait at registration, since the
                                // server has just sent a link.
                                lastResendDate = DateTime.UtcNow;
                            }
                            else
                                ShowDefaultServerResponseMessage(result);
                        }
                        catch (Exception ex)
                        {
                            // Covers an exception thrown after ShowLoader, which would otherwise
                            // skip the HideLoader call above.
                            loaderService.HideLoader();
                            ShowToast("Błąd", false, false);
                            analyticsService.LogError(ex);
                        }
                    });
                }));
            }
        }
        public IMvxAsyncCommand ResendConfirmationCommand
        {
            get
            {
                return _resendConfirmationCommand ?? (_resendConfirmationCommand = new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        try
                        {
                            // This is the throttle. With the last send at t=0, a press at t=30s
                            // finds t=60s later than now and is refused, while a press at t=61s
                            // proceeds. UtcNow keeps the comparison unaffected by local time zone
                            // shifts.
                            if (lastResendDate.AddMinutes(1) > DateTime.UtcNow)
                            {
                                ShowToast("Link aktywacyjny został już wysłany, odczekaj minutę aby wysłac kolejny.", false, false);
                                return;
                            }

                            // Stamped before the request, so a failed or throwing call still
                            // starts a new one-minute wait.
                            lastResendDate = DateTime.UtcNow;
                            loaderService.ShowLoader("Wysyłanie potwierdzenia...", false);
                            Result result = await accountService.ResendConfirmation(new EmailModel(registeredEmail));
                            loaderService.HideLoader();

                            if (result == Result.Success)
                                ShowToast("Link aktywacyjny został ponownie wysłany.", false, false);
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
        /// Bound form field; SetProperty stores the value and raises a change notification only
        /// when the value differs.
        /// </summary>
        public string Username
        {
            get { return _username; }
            set { SetProperty(ref _username, value); }
        }
        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }
        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set { SetProperty(ref _confirmPassword, value); }
        }
        /// <summary>
        /// Bound visibility of the resend control, set to true after a successful registration.
        /// </summary>
        public bool IsResendButtonVisible
        {
            get { return _isResendButtonVisible; }
            set { SetProperty(ref _isResendButtonVisible, value); }
        }
        #endregion
    }
}
