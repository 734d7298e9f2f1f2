// Replacement of MvvmCross (application, app start, view model requests and loader); written from the callers in this repo.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Navigation.EventArguments;

namespace MvvmCross.ViewModels
{
    public interface IMvxBundle { }

    public interface IMvxApplication
    {
        void Initialize();
    }

    public class MvxApplication : IMvxApplication
    {
        public virtual void Initialize() { }

        /// <summary>Creatable classes of the assembly the application class lives in.</summary>
        protected IEnumerable<Type> CreatableTypes() => GetType().Assembly.CreatableTypes();

        protected void RegisterCustomAppStart<TMvxAppStart>() where TMvxAppStart : class, IMvxAppStart
            => Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxAppStart, TMvxAppStart>();
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
        bool IsStarted { get; }
    }

    public class MvxAppStart : IMvxAppStart
    {
        public MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            Application = application;
            NavigationService = navigationService;
        }

        protected IMvxApplication Application { get; }
        protected IMvxNavigationService NavigationService { get; }

        public bool IsStarted { get; private set; }

        public void Start(object hint = null)
        {
            if (IsStarted)
                return;
            IsStarted = true;
            Run(hint);
        }

        // async void: a failure surfaces on the caller's synchronization context, as on the phone.
        private async void Run(object hint) => await NavigateToFirstViewModel(hint);

        protected virtual Task NavigateToFirstViewModel(object hint = null) => Task.CompletedTask;
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType, IMvxBundle presentationBundle, IMvxBundle parameterBundle)
        {
            ViewModelType = viewModelType;
            PresentationBundle = presentationBundle;
            ParameterBundle = parameterBundle;
        }

        public Type ViewModelType { get; set; }
        public IMvxBundle PresentationBundle { get; set; }
        public IMvxBundle ParameterBundle { get; set; }
    }

    public class MvxViewModelRequest<TViewModel> : MvxViewModelRequest where TViewModel : IMvxViewModel
    {
        public MvxViewModelRequest() : base(typeof(TViewModel), null, null) { }
    }

    public class MvxViewModelInstanceRequest : MvxViewModelRequest
    {
        public MvxViewModelInstanceRequest(IMvxViewModel viewModelInstance) : base(viewModelInstance.GetType(), null, null)
        {
            ViewModelInstance = viewModelInstance;
        }

        public IMvxViewModel ViewModelInstance { get; set; }
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null);
        IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null);
    }

    /// <summary>Constructs the view model through IoC, calls Prepare and starts Initialize.</summary>
    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        /// <summary>
        /// In this stub, savedState and navigationArgs are ignored. MvvmCross's loader reloads the
        /// saved state into the new view model before Prepare and Initialize.
        /// </summary>
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null)
        {
            if (request is MvxViewModelInstanceRequest instanceRequest && instanceRequest.ViewModelInstance != null)
                return instanceRequest.ViewModelInstance;
            var viewModel = Construct(request);
            viewModel.Prepare();
            StartInitialize(viewModel);
            return viewModel;
        }

        public IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null)
        {
            if (request is MvxViewModelInstanceRequest instanceRequest && instanceRequest.ViewModelInstance != null)
                return instanceRequest.ViewModelInstance;
            var viewModel = Construct(request);
            viewModel.Prepare();
            ((IMvxViewModel<TParameter>)viewModel).Prepare(param);
            StartInitialize(viewModel);
            return viewModel;
        }

        private static IMvxViewModel Construct(MvxViewModelRequest request)
            => (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(request.ViewModelType);

        private static async void StartInitialize(IMvxViewModel viewModel)
        {
            try
            {
                await viewModel.Initialize();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"{viewModel.GetType().Name}.Initialize failed: {ex}");
            }
        }
    }
}
