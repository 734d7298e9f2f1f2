// Replacement of MvvmCross (platform-neutral setup): builds the IoC container, core services, the app and its app start; written from the callers in this repo.
using System;
using System.Threading;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace MvvmCross.Core
{
    public abstract class MvxSetup
    {
        /// <summary>Call on the UI thread: its synchronization context becomes the main thread's.</summary>
        public virtual void Initialize()
        {
            var ioc = MvxIoCProvider.Initialize();
            // In this stub, logging always goes to the null factory, so nothing is logged;
            // MvvmCross setup builds the logger factory from the setup itself.
            ioc.RegisterSingleton<ILoggerFactory>(NullLoggerFactory.Instance);
            ioc.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            var dispatcher = new MvxMainThreadAsyncDispatcher(SynchronizationContext.Current);
            ioc.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(dispatcher);
            ioc.RegisterSingleton<IMvxMainThreadDispatcher>(dispatcher);
            ioc.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            ioc.LazyConstructAndRegisterSingleton<IMvxNavigationService, MvxNavigationService>();
            InitializeFirstChance(ioc);
            var app = CreateApp();
            ioc.RegisterSingleton(app);
            app.Initialize();
            if (!ioc.CanResolve<IMvxAppStart>())
                ioc.LazyConstructAndRegisterSingleton<IMvxAppStart, MvxAppStart>();
            InitializeLastChance(ioc);
        }

        protected virtual void InitializeFirstChance(IMvxIoCProvider iocProvider) { }

        protected virtual void InitializeLastChance(IMvxIoCProvider iocProvider) { }

        protected virtual IMvxApplication CreateApp() => throw new InvalidOperationException("The setup names no application");
    }

    public abstract class MvxSetup<TApplication> : MvxSetup where TApplication : class, IMvxApplication
    {
        protected override IMvxApplication CreateApp() => Mvx.IoCProvider.IoCConstruct<TApplication>();
    }
}
