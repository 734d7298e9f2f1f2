/*
 * Holds the string passed at navigation in Url for the view to read; Prepare stores it unchanged.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Melrivik.Core.ViewModels
{
    public class BrowserViewModel : BaseViewModel, IMvxViewModel<string>
    {
        public string Url { get; set; }

        public BrowserViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService){}
        public void Prepare(string parameter)
        {
            Url = parameter;
        }
    }
}
