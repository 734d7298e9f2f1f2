/*
 * Turns the current account into a registered one with a username, email and password, then
 * restarts the app. ContinueCommand checks that the fields are filled in, the username length, the
 * password match and length, and the email format. The first failure shows a toast. It then sends
 * the data to ConfigureAccount with the password hashed. On Success it raises LogoutEvent, logs
 * out, resets the user, sets IsUserRegistered and shows a popup whose button reloads the app.
 */
using Melrivik.Core.Services.Interfaces;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.Http;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;

namespace Melrivik.Core.ViewModels
{
    public class SettingsConfigureAccountViewModel : BaseViewModel
    {
        private readonly IEncrypterService _encrypterService;

        private IMvxAsyncCommand _continueCommand;
        private string _username;
        private string _email;
        private string _password;
        private string _confirmPassword;

        public EventHandler LogoutEvent { get; set; }

        public SettingsConfigureAccountViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, IEncrypterService encrypterService) : base(logProvider, navigationService)
		{
            _encrypterService = encrypterService;
        }

		public IMvxAsyncCommand ContinueCommand => _continueCommand ?? (_continueCommand = new MvxAsyncCommand(async () =>
        {
            await ProcessIsBusy(async () =>
            {
                try
                {
                    if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password) || string.IsNullOrEmpty(ConfirmPassword))
                    {
                        ShowToast("Wypełnij wszystkie pola");
                        return;
                    }

                    // Both ends are inclusive. For example, 4 or 16 characters are rejected, while
                    // 5 and 15 pass.
                    if (Username.Length < 5 || Username.Length > 15)
                    {
                        ShowToast("Nazwa użytkownika powinna mieć długość od 5 do 15 znaków");
                        return;
                    }

                    // The match is checked before the length, so two different short passwords get
                    // the mismatch toast first.
                    if (Password != ConfirmPassword)
                    {
                        ShowToast("Podane hasła się różnią");
                        return;
                    }

                    if (Password.Length < 6)
                    {
                        ShowToast("Hasło nie powinno być krótsze niż 6 znaków");
                        return;
                    }

                    if (!Helpers.IsEmailCorrect(Email))
                    {
                        ShowToast("Wprowadzono niepoprawny adres email");
                        return;
                    }

                    loaderService.ShowLoader("Konfiguracja konta...", false);

                    // Only the password is hashed; the username and email are sent as typed.
                    var result = await accountService.ConfigureAccount(new ConfigureAccountModel(Username, Email, _encrypterService.GetHash(Password)));

                    loaderService.HideLoader();

                    if (result == Result.Success)
                    {
                        // Subscribers are notified before the account service logs out and the
                        // user is reset.
                        LogoutEvent?.Invoke(this, EventArgs.Empty);

                        await accountService.LogOut();
                        userService.ResetUser();

                        // The flag is set after the user is reset, so it survives the reload
                        // triggered from the popup.
                        SettingsService.IsUserRegistered = true;

                        ShowPopup("Konfiguracja konta", "Konfiguracja konta przebiegła pomyślnie. Potwierdź swój adres email klikając w link aktywacyjny wysłany na podany adres.", "Kontynuuj", () =>
                        {
                            // The reload happens only when the popup button is pressed, not when
                            // the command finishes.
                            helperService.ReloadApp();
                        }, null, null, false);

                        // The chained assignment runs right to left, so all four fields end up as
                        // the empty string.
                        Username = Email = Password = ConfirmPassword = string.Empty;
                        
                        return;
                    }

                    ShowDefaultServerResponseMessage(result);
                }
                catch (Exception e)
                {
                    // ConfigureAccount can throw while the loader is showing, so the catch hides
                    // it before the toast.
                    loaderService.HideLoader();
                    ShowToast("Błąd");

                    analyticsService.LogError(e);
                }
            }, true);
        }));

        public string Username
        {
            get
            {
                return _username;
            }

            set
            {
                SetProperty(ref _username, value);
            }
        }

        public string Email
        {
            get
            {
                return _email;
            }

            set
            {
                SetProperty(ref _email, value);
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                SetProperty(ref _password, value);
            }
        }

        public string ConfirmPassword
        {
            get
            {
                return _confirmPassword;
            }

            set
            {
                SetProperty(ref _confirmPassword, value);
            }
        }
    }
}
