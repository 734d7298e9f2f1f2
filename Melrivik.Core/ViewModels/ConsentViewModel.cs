/*
 * Presents the consent screen, lets the user open the privacy policy in BrowserViewModel, and
 * closes itself as soon as navigation to MainViewModel begins. The WillNavigate subscription is
 * tied to the view's lifetime: it is added in ViewCreated and removed in ViewDestroy, so the
 * handler only fires while the view exists.
 */
using Melrivik.Data.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Navigation.EventArguments;
using System;
using Microsoft.Extensions.Logging;

namespace Melrivik.Core.ViewModels
{
    public class ConsentViewModel : BaseViewModel
    {
        public ConsentViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
        }

        public override void ViewCreated()
        {
            base.ViewCreated();
            NavigationService.WillNavigate += NavigationService_WillNavigate;
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Unsubscribing before the base call stops the shared navigation service's event from
            // holding this instance and calling it after destruction.
            NavigationService.WillNavigate -= NavigationService_WillNavigate;
            base.ViewDestroy(viewFinishing);
        }

        MvxAsyncCommand _showPrivacyPolicyCommand;
        public IMvxAsyncCommand ShowPrivacyPolicyCommand
        {
            get
            {
                return _showPrivacyPolicyCommand ?? (_showPrivacyPolicyCommand = new MvxAsyncCommand(async () =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        await NavigationService.Navigate<BrowserViewModel, string>("http://www.game-shop.example/privacy-policy");
                    }, false);
                }, null, allowConcurrentExecutions: false));
            }
        }

        private void NavigationService_WillNavigate(object sender, IMvxNavigateEventArgs e)
        {
            if (e.ViewModel is MainViewModel)
            {
                NavigationService.Close(this);
            }
        }
    }
}
