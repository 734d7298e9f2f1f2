/*
 * Backs the text-to-speech help screen. One command opens the device's speech settings through the
 * helper service. A second command shows or hides a panel of manual setup steps and swaps the
 * arrow icon name to match. Icon and panel visibility stay in step only through that toggle
 * command, and both start in the hidden, down-arrow state.
 */
using Microsoft.Extensions.Logging;

using MvvmCross.Commands;
using MvvmCross.Navigation;


namespace Melrivik.Core.ViewModels
{
    public class SettingsTtsInfoViewModel : BaseViewModel
    {
        public SettingsTtsInfoViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
        }


        /// <summary>
        /// Created on first read and cached, so every binding gets the same command instance.
        /// </summary>
        private IMvxCommand _showSettingsCommand;
        public IMvxCommand ShowSettingsCommand
        {
            get
            {
                _showSettingsCommand = _showSettingsCommand ?? new MvxCommand(() =>
                {
                    ProcessIsBusy(() =>
                    {
                        helperService.ShowTextToSpeechSettings();
                    }, false);
                });

                return _showSettingsCommand;
            }
        }

        private IMvxCommand _showManualInstallationCommand;
        public IMvxCommand ShowManualInstallationCommand
        {
            get
            {
                _showManualInstallationCommand = _showManualInstallationCommand ?? new MvxCommand(() =>
                {
                    ProcessIsBusy(() =>
                    {
                        // The flag is flipped first so the icon below follows the new state:
                        // opening gives "ic_arrow_up" and closing gives "ic_arrow_down".
                        IsManualInstallationVisible = !IsManualInstallationVisible;
                        Icon = IsManualInstallationVisible ? "ic_arrow_up" : "ic_arrow_down";
                    }, false);
                });

                return _showManualInstallationCommand;
            }
        }

        /// <summary>
        /// Returns the same fixed five-step instruction text on every read, and nothing raises a
        /// change notification for it.
        /// </summary>
        public string Description
        {
            get
            {
                return @"1. Przejdź do ustawień swojego urządzenia

2. Język i wprowadzanie

3. Syntezator mowy lub zamiana tekstu na mowę

4. Mechanizm syntezatora mowy lub zamiana tekstu na mowę (koło zębate)

5. Pobierz i zainstaluj wybrany język";
            }
        }

        private bool _isManualInstallationVisible;
        public bool IsManualInstallationVisible
        {
            get => _isManualInstallationVisible;
            // Goes through SetProperty so bound views are notified when the panel is toggled.
            set { SetProperty(ref _isManualInstallationVisible, value); }
        }

        private string _icon;
        public string Icon
        {
            get
            {
                // A null or empty value falls back to the down arrow, which matches the initial
                // false visibility. Assigning null or "" therefore also reads back as the down
                // arrow, and this fallback write raises no notification.
                if (string.IsNullOrEmpty(_icon))
                {
                    _icon = "ic_arrow_down";
                }
                return _icon;
            }
            set { SetProperty(ref _icon, value); }
        }
    }
}
