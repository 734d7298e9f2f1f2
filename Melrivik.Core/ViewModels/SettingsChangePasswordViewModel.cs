/*
 * Changes the password, or sets one for an account that has none. IsCurrentPasswordVisible
 * reflects User.HasPassword and decides whether the current password is required.
 * ChangePasswordCommand validates the fields in order and hashes both passwords with
 * IEncrypterService. It then sends them as a ChangePasswordModel while a loader is shown and
 * handles the result. On Success it sets HasPassword, calls UpdateUser and closes the screen.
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
    public class SettingsChangePasswordViewModel : BaseViewModel
    {
        private readonly IEncrypterService _encrypterService;

        private IMvxAsyncCommand _changePasswordCommand;
        private string _currentPassword;
        private string _newPassword;
        private string _newPasswordConfirm;

        public SettingsChangePasswordViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, IEncrypterService encrypterService) : base(logProvider, navigationService)
		{
            _encrypterService = encrypterService;
        }
        
        public IMvxAsyncCommand ChangePasswordCommand => _changePasswordCommand ?? (_changePasswordCommand = new MvxAsyncCommand(async () =>
        {
            await ProcessIsBusy(async () =>
            {
                try
                {
                    // The && binds tighter than ||, so CurrentPassword is required only when the
                    // field is visible. NewPassword and its confirmation are always required.
                    if (IsCurrentPasswordVisible && string.IsNullOrEmpty(CurrentPassword) || string.IsNullOrEmpty(NewPassword) || string.IsNullOrEmpty(NewPasswordConfirm))
                    {
                        ShowToast("Wypełnij wszystkie pola");
                        return;
                    }

                    // For an account without a password, CurrentPassword is empty here and so
                    // never equals the non-empty NewPassword.
                    if (CurrentPassword == NewPassword)
                    {
                        ShowToast("Nowe hasło musi być inne niż stare");
                        return;
                    }

                    if (NewPassword != NewPasswordConfirm)
                    {
                        ShowToast("Podane hasła się różnią");
                        return;
                    }

                    // The length check runs after the match checks. For example, "12345" typed
                    // twice passes both matches and is rejected here.
                    if (NewPassword.Length < 6)
                    {
                        ShowToast("Hasło nie powinno być krótsze niż 6 znaków");
                        return;
                    }

                    // An empty current password is sent as an empty string, not as a hash, which
                    // is what an account without a password sends.
                    var currentPasswordHashed = string.IsNullOrEmpty(CurrentPassword) ? string.Empty : _encrypterService.GetHash(CurrentPassword);
                    var newPasswordHashed = _encrypterService.GetHash(NewPassword);

                    loaderService.ShowLoader("Zmiana hasła...", false);

                    var result = await accountService.ChangePassword(new ChangePasswordModel(currentPasswordHashed, newPasswordHashed));

                    loaderService.HideLoader();

                    switch (result)
                    {
                        // IncorrectData gets its own toast, and the screen stays open so the user
                        // can retry.
                        case Result.IncorrectData:
                            {
                                ShowToast("Wprowadzono niepoprawne dane");
                                break;
                            }

                        case Result.Success:
                            {
                                // HasPassword is set before UpdateUser is awaited, so the
                                // current-password field becomes required from the next visit
                                // onward.
                                userService.User.HasPassword = true;

                                await userService.UpdateUser();
                                
                                ShowToast("Hasło zostało zmienione");
                                await NavigationService.Close(this);
                                
                                break;
                            }

                        default:
                            {
                                ShowDefaultServerResponseMessage(result);
                                break;
                            }
                    }
                }
                catch (Exception e)
                {
                    // The loader may already be showing when ChangePassword throws, so it is
                    // hidden here.
                    loaderService.HideLoader();
                    ShowToast("Błąd");

                    analyticsService.LogError(e);
                }
            });
        }));

        public string CurrentPassword
        {
            get
            {
                return _currentPassword;
            }

            set
            {
                SetProperty(ref _currentPassword, value);
            }
        }

        public string NewPassword
        {
            get
            {
                return _newPassword;
            }

            set
            {
                SetProperty(ref _newPassword, value);
            }
        }

        public string NewPasswordConfirm
        {
            get
            {
                return _newPasswordConfirm;
            }

            set
            {
                SetProperty(ref _newPasswordConfirm, value);
            }
        }

        /// <summary>
        /// The value is read from the user on each access and raises no change notification of its
        /// own.
        /// </summary>
        public bool IsCurrentPasswordVisible => userService.User.HasPassword;
    }
}
