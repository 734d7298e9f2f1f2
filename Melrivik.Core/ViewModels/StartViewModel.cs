/*
 * Hosts a screen that other code can close through the messenger. After its view is created it
 * subscribes to CloseViewMessage, and when the view is destroyed it removes that subscription. It
 * also exposes LoginViewModel and RegisterViewModel properties with private setters.
 */
using Melrivik.Data.Models;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System;

namespace Melrivik.Core.ViewModels
{
    public class StartViewModel : BaseViewModel
    {
        #region PRIVATE_FIELDS
        /// <summary>
        /// Keeps the subscription handle between ViewCreated and ViewDestroy, because Unsubscribe
        /// needs it.
        /// </summary>
        private MvxSubscriptionToken closeViewMessageToken;
        #endregion

        #region PROPERTIES
        public LoginViewModel LoginViewModel { get; private set; }
        public RegisterViewModel RegisterViewModel { get; private set; }
        #endregion

        public StartViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
        }

        #region BASE_OVERRIDE
        public override void ViewCreated()
        {
            base.ViewCreated();

            // MvxReference.Strong makes the messenger hold the handler, and through it this
            // instance, until the Unsubscribe in ViewDestroy.
            closeViewMessageToken = messenger.Subscribe<CloseViewMessage>(async (message) =>
            {
                // Messages naming other view model types are ignored, so one message type can
                // target different screens.
                if (message.Type == typeof(StartViewModel))
                {
                    await NavigationService.Close(this);
                }
            }, MvxReference.Strong);
        }
        public override void ViewDestroy(bool viewFinishing = true)
        {
            messenger.Unsubscribe<CloseViewMessage>(closeViewMessageToken);
            base.ViewDestroy(viewFinishing);
        }
        #endregion
    }
}
