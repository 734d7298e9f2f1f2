/*
 * Shows the level-up message and leads on to the level summary. Prepare keeps the finished level's
 * result, and ContinueCommand hands it to LevelSummaryViewModel. While the view exists, the view
 * model listens to the navigation service and closes itself as soon as navigation to the summary
 * starts.
 */
using Melrivik.Data;
using Melrivik.Data.Models.ViewModels;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.ViewModels;
using Microsoft.Extensions.Logging;

namespace Melrivik.Core.ViewModels
{
    public class LevelUpViewModel : BaseViewModel, IMvxViewModel<LevelResultModel>
    {
        private LevelResultModel levelResult;

        private IMvxAsyncCommand _continueCommand;


        public LevelUpViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
        }

        public void Prepare(LevelResultModel parameter)
        {
            levelResult = parameter;
        }

        public override void ViewCreated()
        {
            base.ViewCreated();
            // The handler is subscribed here and removed in ViewDestroy, so it lives only as long
            // as the view.
            NavigationService.WillNavigate += NavigationService_WillNavigate;
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            NavigationService.WillNavigate -= NavigationService_WillNavigate;
            base.ViewDestroy(viewFinishing);
        }

        private void NavigationService_WillNavigate(object sender, IMvxNavigateEventArgs e)
        {
            // Any navigation to the summary closes this screen, not only the one started by
            // ContinueCommand. Close is started without being awaited.
            if (e.ViewModel is LevelSummaryViewModel)
            {
                NavigationService.Close(this);
            }
        }

        public IMvxAsyncCommand ContinueCommand =>
        _continueCommand ??= new MvxAsyncCommand(async () =>
        {
            await ProcessIsBusy(async () =>
            {
                await NavigationService.Navigate<LevelSummaryViewModel, LevelResultModel>(levelResult);
            });
        });

        /// <summary>
        /// Reads the user's level each time the binding asks for the text.
        /// </summary>
        public string LevelText => $"Zdobyłeś {userService.User.Level} poziom!";
    }
}
