// Replacement of MvvmCross (navigation service with its events, views and presenter contract); written from the callers in this repo.
using System;
using System.Threading.Tasks;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation.EventArguments
{
    public interface IMvxNavigateEventArgs
    {
        IMvxViewModel ViewModel { get; }
        bool Cancel { get; set; }
    }

    public class MvxNavigateEventArgs : EventArgs, IMvxNavigateEventArgs
    {
        public MvxNavigateEventArgs(IMvxViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public IMvxViewModel ViewModel { get; }
        public bool Cancel { get; set; }
    }
}

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        event EventHandler<IMvxNavigateEventArgs> WillNavigate;
        event EventHandler<IMvxNavigateEventArgs> DidNavigate;
        event EventHandler<IMvxNavigateEventArgs> WillClose;
        event EventHandler<IMvxNavigateEventArgs> DidClose;

        Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;
        Task<bool> Navigate(Type viewModelType);
        Task<bool> Close(IMvxViewModel viewModel);
    }

    /// <summary>
    /// Loads the view model (IoC construction, Prepare, Initialize started), raises WillNavigate
    /// (a handler may cancel), asks the registered presenter to show it, raises DidNavigate.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly IMvxViewModelLoader _viewModelLoader;

        public MvxNavigationService(IMvxViewModelLoader viewModelLoader)
        {
            _viewModelLoader = viewModelLoader;
        }

        public event EventHandler<IMvxNavigateEventArgs> WillNavigate;
        public event EventHandler<IMvxNavigateEventArgs> DidNavigate;
        public event EventHandler<IMvxNavigateEventArgs> WillClose;
        public event EventHandler<IMvxNavigateEventArgs> DidClose;

        public Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel => Navigate(typeof(TViewModel));

        public Task<bool> Navigate(Type viewModelType)
            => Show(_viewModelLoader.LoadViewModel(new MvxViewModelRequest(viewModelType, null, null), null));

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>
            => Show(_viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(TViewModel), null, null), param, null));

        private async Task<bool> Show(IMvxViewModel viewModel)
        {
            var args = new MvxNavigateEventArgs(viewModel);
            WillNavigate?.Invoke(this, args);
            if (args.Cancel)
                return false;
            // When no presenter is registered in IoC, this stub still returns true and raises
            // DidNavigate although nothing is shown; MvvmCross hands the request to its view
            // dispatcher instead.
            if (Mvx.IoCProvider.TryResolve<IMvxViewPresenter>(out var presenter)
                && !await presenter.Show(new MvxViewModelInstanceRequest(viewModel)))
                return false;
            DidNavigate?.Invoke(this, args);
            return true;
        }

        public async Task<bool> Close(IMvxViewModel viewModel)
        {
            var args = new MvxNavigateEventArgs(viewModel);
            WillClose?.Invoke(this, args);
            if (args.Cancel)
                return false;
            if (Mvx.IoCProvider.TryResolve<IMvxViewPresenter>(out var presenter) && !await presenter.Close(viewModel))
                return false;
            DidClose?.Invoke(this, args);
            return true;
        }
    }
}

namespace MvvmCross.Presenters
{
    /// <summary>The platform registers its presenter in IoC; navigation hands it each request.</summary>
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> Close(IMvxViewModel viewModel);
    }
}

namespace MvvmCross.Views
{
    public interface IMvxView
    {
        object DataContext { get; set; }
        IMvxViewModel ViewModel { get; set; }
    }
}
