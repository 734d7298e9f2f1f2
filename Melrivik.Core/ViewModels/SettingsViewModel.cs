/*
 * Backs the main settings screen. Each command is built lazily once and cached, and its body runs
 * through ProcessIsBusy with false. Commands either navigate to sub-screens, open popups or
 * external actions through the helper and popup services, or change account state. Notification
 * preferences are copied at construction into a list of four checkbox models keyed 0 to 3. The
 * checkbox popup edits that list: its first callback writes the values back to SettingsService by
 * key, and its second rebuilds the list from stored settings. Logout and successful account
 * deletion both reset the local user and reload the app.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using MvvmCross.Commands;
using MvvmCross.Navigation;

using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;

namespace Melrivik.Core.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Working copy bound to the notification popup. Its EnumValue keys 0–3 are what the save
        /// callback looks up, so each key must appear exactly once.
        /// </summary>
        private List<CheckBoxModel> notifications;


        /// <summary>
        /// Raised by the logout command before the server logout call, so handlers run while the
        /// user is still set.
        /// </summary>
        public EventHandler LogoutEvent { get; set; }

        public SettingsViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
            notifications = GetCurrentNotificationsSettings();
        }

        /// <summary>
        /// Builds a fresh list from the stored settings on every call, keyed 0 messages, 1
        /// information, 2 achievements, 3 invitations.
        /// </summary>
        List<CheckBoxModel> GetCurrentNotificationsSettings()
        {
            return new List<CheckBoxModel>()
            {
                new CheckBoxModel("Nowe wiadomości", 0, SettingsService.IsMessageNotificationsEnabled),
                new CheckBoxModel("Informacje", 1, SettingsService.IsInformationNotificationsEnabled),
                new CheckBoxModel("Osiągnięcia", 2, SettingsService.IsAchievementNotificationsEnabled),
                new CheckBoxModel("Zaproszenia", 3, SettingsService.IsInvitationNotificationsEnabled),
            };
        }


        private IMvxAsyncCommand _accountCommand;
        public IMvxAsyncCommand AccountCommand
        {
            get
            {
                _accountCommand = _accountCommand ?? new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        // Guests go to finish account configuration and every other role goes to
                        // the profile screen, the same split that AccountText and IsGuestUser use.
                        if (userService.User.Role == Role.Guest)
                        {
                            await NavigationService.Navigate<SettingsConfigureAccountViewModel>();
                        }
                        else
                        {
                            await NavigationService.Navigate<SettingsAccountViewModel>();
                        }
                    }, false);
                });

                return _accountCommand;
            }
        }

        private IMvxAsyncCommand _appearanceCommand;
        public IMvxAsyncCommand AppearanceCommand
        {
            get
            {
                _appearanceCommand = _appearanceCommand ?? new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        await NavigationService.Navigate<SettingsAppearanceViewModel>();
                    }, false);
                });

                return _appearanceCommand;
            }
        }

        private IMvxAsyncCommand _changePasswordCommand;
        public IMvxAsyncCommand ChangePasswordCommand
        {
            get
            {
                _changePasswordCommand = _changePasswordCommand ?? new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        await NavigationService.Navigate<SettingsChangePasswordViewModel>();
                    }, false);
                });

                return _changePasswordCommand;
            }
        }

        private IMvxAsyncCommand _changeEmailCommand;
        public IMvxAsyncCommand ChangeEmailCommand
        {
            get
            {
                _changeEmailCommand = _changeEmailCommand ?? new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        await NavigationService.Navigate<SettingsChangeEmailViewModel>();
                    }, false);
                });

                return _changeEmailCommand;
            }
        }

        private IMvxAsyncCommand _logOutCommand;
        public IMvxAsyncCommand LogOutCommand
        {
            get
            {
                _logOutCommand = _logOutCommand ?? new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        // The steps run in a fixed order: loader, event, awaited server logout,
                        // local user reset, a fixed 2000 ms wait, then the loader is hidden and
                        // the app reloaded with an empty argument.
                        loaderService.ShowLoader("Wylogowywanie...");

                        LogoutEvent?.Invoke(this, EventArgs.Empty);
                        await accountService.LogOut();
                        userService.ResetUser();

                        await Task.Delay(2000);

                        loaderService.HideLoader();
                        helperService.ReloadApp("");
                    }, false);
                });

                return _logOutCommand;
            }
        }

        private IMvxCommand _deleteAccountCommand;
        public IMvxCommand DeleteAccountCommand
        {
            get
            {
                _deleteAccountCommand = _deleteAccountCommand ?? new MvxCommand(() =>
                {
                    ProcessIsBusy(() =>
                    {
                        // Deletion runs only in the confirm callback, and the cancel callback does
                        // nothing.
                        ShowPopup("Usunięcie konta", "Czy napewno chcesz usunąć konto?", "Potwierdź", async () =>
                        {
                            try
                            {
                                loaderService.ShowLoader("Usuwanie konta...");

                                var deleteAccountResponse = await accountService.DeleteAccount();

                                loaderService.HideLoader();

                                // Only Result.Success continues. Any other result goes to the
                                // shared server-response message and leaves the user signed in.
                                if (deleteAccountResponse == Result.Success)
                                {
                                    // The server logout is started on a background task and not
                                    // awaited, so the reset and the follow-up popup don't wait for
                                    // it.
                                    Task.Run(() => accountService.LogOut());
                                    userService.ResetUser();
                                    ShowPopup("Usunięcie konta", "Aby usunąć konto kliknij w link wysłany na adres email. Link wygaśnie po godzinie.", "Zamknij", () =>
                                    {
                                        // The app reloads only when the user closes this
                                        // information popup.
                                        helperService.ReloadApp("");
                                    });
                                }
                                else
                                {
                                    ShowDefaultServerResponseMessage(deleteAccountResponse);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception from the request hides the loader, shows a generic
                                // error toast and logs it to analytics, and the user is not reset.
                                loaderService.HideLoader();
                                ShowToast("Błąd", false, false);
                                analyticsService.LogError(ex);
                            }
                        }, "Anuluj", () => { }, true);
                    }, false);
                });

                return _deleteAccountCommand;
            }
        }

        private IMvxCommand _manageNotificationsCommand;
        public IMvxCommand ManageNotificationsCommand
        {
            get
            {
                _manageNotificationsCommand = _manageNotificationsCommand ?? new MvxCommand(() =>
                {
                    ProcessIsBusy(() =>
                    {
                        popupService.ShowCheckBoxPopup("Powiadomienia", notifications, () =>
                        {
                            // Each setting is found by its key with FirstOrDefault, so the list
                            // must hold all four keys: a missing key gives null and .IsChecked
                            // would throw. The list always comes from
                            // GetCurrentNotificationsSettings, which supplies them.
                            SettingsService.IsMessageNotificationsEnabled = notifications.FirstOrDefault(x => x.EnumValue == 0).IsChecked;
                            SettingsService.IsInformationNotificationsEnabled = notifications.FirstOrDefault(x => x.EnumValue == 1).IsChecked;
                            SettingsService.IsAchievementNotificationsEnabled = notifications.FirstOrDefault(x => x.EnumValue == 2).IsChecked;
                            SettingsService.IsInvitationNotificationsEnabled = notifications.FirstOrDefault(x => x.EnumValue == 3).IsChecked;
                        }, () =>
                        {
                            // Replaces the working list with a fresh copy from stored settings.
                            // Unsaved checkbox changes are dropped, and the next opening shows the
                            // stored values.
                            notifications = GetCurrentNotificationsSettings();
                        });
                    }, false);
                });

                return _manageNotificationsCommand;
            }
        }

        private IMvxAsyncCommand _installLectorCommand;
        public IMvxAsyncCommand InstallLectorCommand
        {
            get
            {
                _installLectorCommand = _installLectorCommand ?? new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        await NavigationService.Navigate<SettingsTtsInfoViewModel>();
                    }, false);
                });

                return _installLectorCommand;
            }
        }

        private IMvxCommand _clearCacheCommand;
        public IMvxCommand ClearCacheCommand
        {
            get
            {
                _clearCacheCommand = _clearCacheCommand ?? new MvxCommand(() =>
                {
                    ProcessIsBusy(() =>
                    {
                        // ClearCache returns a bool: true shows the success toast and false shows
                        // the generic error toast.
                        ShowToast(helperService.ClearCache() ? "Cache zostało wyczyszczone" : "Błąd", false, false);
                    }, false);
                });

                return _clearCacheCommand;
            }
        }

        private IMvxCommand _aboutCommand;
        public IMvxCommand AboutCommand
        {
            get
            {
                _aboutCommand = _aboutCommand ?? new MvxCommand(() =>
                {
                    ProcessIsBusy(() =>
                    {
                        // The verbatim string starts with a line break, so the version line
                        // appears below an empty first line.
                        popupService.ShowPopup("Melrivik", $@"
Wersja aplikacji: {helperService.VersionName}", "Zamknij", () => { },

                        null, null, true);
                    }, false);
                });

                return _aboutCommand;
            }
        }

        private IMvxCommand _rateAppCommand;
        public IMvxCommand RateAppCommand
        {
            get
            {
                _rateAppCommand = _rateAppCommand ?? new MvxCommand(() =>
                {
                    ProcessIsBusy(() =>
                    {
                        helperService.ShowMarket();
                    }, false);
                });

                return _rateAppCommand;
            }
        }

        private IMvxAsyncCommand _privacyPolicyCommand;
        public IMvxAsyncCommand PrivacyPolicyCommand
        {
            get
            {
                _privacyPolicyCommand = _privacyPolicyCommand ?? new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        // The fixed privacy-policy address is passed as the browser view model's
                        // string parameter.
                        await NavigationService.Navigate<BrowserViewModel, string>("http://www.app-site.example/privacy-policy");
                    }, false);
                });

                return _privacyPolicyCommand;
            }
        }

        private IMvxCommand _contactCommand;
        public IMvxCommand ContactCommand
        {
            get
            {
                _contactCommand = _contactCommand ?? new MvxCommand(() =>
                {
                    ProcessIsBusy(() =>
                    {
                        // Opens a mail draft addressed to Constants.EMAIL with a fixed subject.
                        helperService.SendMail(Constants.EMAIL, "Wiadomość z aplikacji Melrivik");
                    }, false);
                });

                return _contactCommand;
            }
        }

        public bool IsNightMode
        {
            // Reads straight from SettingsService with no backing field, so the view sees changes
            // only when it reads this property again.
            get => SettingsService.IsNightMode;
            set
            {
                // The value is stored before the reload so the reloaded app, opened with the
                // "settingsView" argument, picks up the new mode. Every set triggers a reload,
                // even one with an unchanged value.
                SettingsService.IsNightMode = value;
                helperService.ReloadApp("settingsView");
            }
        }

        public bool IsSoundsEnabled
        {
            get => SettingsService.IsSoundsEnabled;
            // Unlike night mode, this only stores the value and does not reload the app.
            set { SettingsService.IsSoundsEnabled = value; }
        }

        /// <summary>
        /// Computed from the current user on each read, with no change notification raised here, so
        /// it reflects the user at the moment the view reads it.
        /// </summary>
        public bool IsGuestUser => userService.User.Role == Role.Guest;

        /// <summary>
        /// Users with HasPassword false see the create-password label, and the same command opens
        /// the password screen either way.
        /// </summary>
        public string ChangePasswordText => userService.User.HasPassword ? "Zmień hasło" : "Utwórz hasło";

        public string AccountText => userService.User.Role == Role.Guest ? "Dokończ konfigurację konta" : "Profil użytkownika";
    }
}
