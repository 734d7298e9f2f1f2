/*
 * Changes the account email after checks done on the device. ChangeEmailCommand validates the
 * three fields in order, and the first failure shows a toast and stops. Only then is NewEmail sent
 * to accountService.ChangeEmail while a loader is shown. On Success, a popup's button closes the
 * screen. Any other result goes to ShowDefaultServerResponseMessage, and an exception hides the
 * loader, shows a toast and is logged.
 */
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.Http;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;

namespace Melrivik.Core.ViewModels
{
    public class SettingsChangeEmailViewModel : BaseViewModel
    {
        public SettingsChangeEmailViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
        }

        private IMvxAsyncCommand _changeEmailCommand;
        public IMvxAsyncCommand ChangeEmailCommand => _changeEmailCommand ?? (_changeEmailCommand = new MvxAsyncCommand(async () =>
        {
            await ProcessIsBusy(async () =>
            {
                try
                {
                    // All three fields are required before any format check runs.
                    if (string.IsNullOrEmpty(CurrentEmail) || string.IsNullOrEmpty(NewEmail) || string.IsNullOrEmpty(NewEmailConfirm))
                    {
                        ShowToast("Wypełnij wszystkie pola");
                        return;
                    }

                    // Every address must pass IsEmailCorrect. CurrentEmail must match the stored
                    // email, compared case-insensitively through ToLower on both sides.
                    if (!Helpers.IsEmailCorrect(CurrentEmail) || !Helpers.IsEmailCorrect(NewEmail) || !Helpers.IsEmailCorrect(NewEmailConfirm) || CurrentEmail.ToLower() != userService.User.Email.ToLower())
                    {
                        ShowToast("Wprowadzono niepoprawny adres email");
                        return;
                    }

                    if (CurrentEmail == NewEmail)
                    {
                        ShowToast("Nowy adres email musi być inny niż aktualny");
                        return;
                    }

                    // The confirmation must match NewEmail exactly, including case.
                    if (NewEmail != NewEmailConfirm)
                    {
                        ShowToast("Podane adresy email się różnią");
                        return;
                    }

                    loaderService.ShowLoader("Zmiana adresu email...", false);

                    // Only the new address is sent. The current address was checked only against
                    // the stored user.
                    var result = await accountService.ChangeEmail(new EmailModel(NewEmail));

                    loaderService.HideLoader();

                    if (result == Result.Success)
                    {
                        ShowPopup("Zmiana adresu email", "Potwierdź zmianę adresu email klikając w link wysłany na aktualny adres email. Link wygaśnie po godzinie.", "Zamknij", async () =>
                        {
                            await NavigationService.Close(this);
                        });

                        // Returning here keeps a success from falling through to the generic
                        // server message.
                        return;
                    }

                    ShowDefaultServerResponseMessage(result);
                }
                catch (Exception e)
                {
                    // The exception can come from ChangeEmail after the loader was shown, so the
                    // loader is hidden here as well.
                    loaderService.HideLoader();
                    ShowToast("Błąd");

                    analyticsService.LogError(e);
                }
            }, true);
        }));

        private string _currentEmail;
        public string CurrentEmail
        {
            get
            {
                return _currentEmail;
            }

            set
            {
                SetProperty(ref _currentEmail, value);
            }
        }

        private string _newEmail;
        public string NewEmail
        {
            get
            {
                return _newEmail;
            }

            set
            {
                SetProperty(ref _newEmail, value);
            }
        }

        private string _newEmailConfirm;
        public string NewEmailConfirm
        {
            get
            {
                return _newEmailConfirm;
            }

            set
            {
                SetProperty(ref _newEmailConfirm, value);
            }
        }
    }
}
