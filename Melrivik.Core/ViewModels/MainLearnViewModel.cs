/*
 * Gives the main learning screen a single command that opens StartLearnViewModel. The navigation
 * runs inside ProcessIsBusy from the base class.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;

namespace Melrivik.Core.ViewModels
{
    public class MainLearnViewModel : BaseViewModel
    {
        public MainLearnViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
        }

        public IMvxAsyncCommand ShowLearnCommand
        {
            get
            {
                // The command is built on first access and cached in _showLearnCommand, so every
                // binding that reads the property gets the same instance.
                return _showLearnCommand ?? (_showLearnCommand =
                            new MvxAsyncCommand(async () =>
                            {
                                await ProcessIsBusy(async () =>
                                {
                                    await NavigationService.Navigate<StartLearnViewModel>();
                                });
                            }));
            }
        }

        private IMvxAsyncCommand _showLearnCommand;
    }
}
