// Stand-in of MvvmCross's Android platform setup and presenter: runs the app's setup once, shows view models as the activities or fragments that name them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.Core;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Core
{
    public abstract class MvxAndroidSetup<TApplication> : MvxSetup<TApplication> where TApplication : class, IMvxApplication
    {
        protected override void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
            iocProvider.RegisterSingleton<IMvxViewPresenter>(new MvxAndroidViewPresenter(GetType().Assembly));
            base.InitializeFirstChance(iocProvider);
        }

        /// <summary>Custom target bindings from FillTargetFactories; converters of this platform, the app and the setup's assembly (in that order, later names win).</summary>
        protected override void InitializeLastChance(IMvxIoCProvider iocProvider)
        {
            MvxAndroidBindingContext.TargetFactories = new MvxTargetBindingFactoryRegistry();
            FillTargetFactories(MvxAndroidBindingContext.TargetFactories);
            MvxValueConverterRegistry.Fill(new[] { typeof(MvxAndroidViewPresenter).Assembly, typeof(TApplication).Assembly, GetType().Assembly });
            base.InitializeLastChance(iocProvider);
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry) { }
    }

    /// <summary>The one setup of the process, of the type the application class registered.</summary>
    public sealed class MvxAndroidSetupSingleton
    {
        private static Type setupType;
        private static MvxAndroidSetupSingleton instance;
        private bool initialized;

        internal static void RegisterSetupType(Type type)
        {
            setupType = type;
            instance = null;
        }

        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext) => instance ??= new MvxAndroidSetupSingleton();

        public void EnsureInitialized()
        {
            if (initialized)
                return;
            initialized = true;
            ((MvxSetup)Activator.CreateInstance(setupType ?? throw new InvalidOperationException("No setup registered by the application class"))).Initialize();
        }
    }
}

namespace MvvmCross.Platforms.Android.Presenters
{
    /// <summary>
    /// Shows a view model by starting the activity whose ViewModel property has its type (the instance rides in the intent);
    /// a view model that only a fragment shows gets a host activity showing that fragment. Close finishes the activity.
    /// </summary>
    public class MvxAndroidViewPresenter : IMvxViewPresenter
    {
        private const string ViewModelExtra = "mvx_view_model", FragmentExtra = "mvx_fragment";
        private static readonly Dictionary<string, IMvxViewModel> handedOver = new Dictionary<string, IMvxViewModel>();
        private readonly Dictionary<Type, Type> views;

        public MvxAndroidViewPresenter(Assembly viewAssembly)
        {
            views = AndroidHost.TypesOf(viewAssembly)
                .Where(t => !t.IsAbstract && (typeof(Activity).IsAssignableFrom(t) || typeof(Fragment).IsAssignableFrom(t)))
                .Select(t => (View: t, Model: ViewModelTypeOf(t))).Where(p => p.Model != null)
                .OrderBy(p => typeof(Activity).IsAssignableFrom(p.View) ? 0 : 1)
                .GroupBy(p => p.Model).ToDictionary(g => g.Key, g => g.First().View);
        }

        public static Type ViewModelTypeOf(Type viewType) => viewType.GetProperties()
            .FirstOrDefault(p => p.Name == "ViewModel" && !p.PropertyType.IsInterface && typeof(IMvxViewModel).IsAssignableFrom(p.PropertyType))?.PropertyType;

        public Task<bool> Show(MvxViewModelRequest request)
        {
            var viewModel = (request as MvxViewModelInstanceRequest)?.ViewModelInstance ?? Mvx.IoCProvider.Resolve<IMvxViewModelLoader>().LoadViewModel(request, null);
            if (!views.TryGetValue(viewModel.GetType(), out var view))
                throw new KeyNotFoundException("No view shows " + viewModel.GetType().Name);
            var key = Guid.NewGuid().ToString("N");
            lock (handedOver)
                handedOver[key] = viewModel;
            var isActivity = typeof(Activity).IsAssignableFrom(view);
            var intent = new Intent(AndroidHost.App, isActivity ? view : typeof(MvxFragmentHostActivity)).PutExtra(ViewModelExtra, key);
            if (!isActivity)
                intent.PutExtra(FragmentExtra, Java.Lang.Class.FromType(view).Name);
            ((Context)AndroidHost.CurrentActivity ?? AndroidHost.App).StartActivity(intent);
            return Task.FromResult(true);
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            var activity = AndroidHost.Activities.LastOrDefault(a => !a.IsFinishing && ViewModelOf(a) == viewModel);
            activity?.Finish();
            return Task.FromResult(activity != null);
        }

        private static IMvxViewModel ViewModelOf(Activity activity)
            => ((activity as MvxFragmentHostActivity)?.Fragment as IMvxView ?? activity as IMvxView)?.ViewModel;

        /// <summary>The view model handed over in the activity's intent, else a new one of the given type (e.g. an activity started by a notification).</summary>
        internal static IMvxViewModel ViewModelFor(Activity activity, Type viewModelType)
        {
            var key = activity.Intent?.GetStringExtra(ViewModelExtra);
            lock (handedOver)
                if (key != null && handedOver.Remove(key, out var viewModel))
                    return viewModel;
            return viewModelType == null ? null : Mvx.IoCProvider.Resolve<IMvxViewModelLoader>().LoadViewModel(new MvxViewModelRequest(viewModelType, null, null), null);
        }

        /// <summary>Shows one fragment (with its view model) as the page of a pager filling the screen.</summary>
        [Activity]
        internal sealed class MvxFragmentHostActivity : AppCompatActivity
        {
            internal Fragment Fragment { get; private set; }

            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                Fragment = Fragment.Instantiate(this, Intent.GetStringExtra(FragmentExtra));
                ((IMvxView)Fragment).ViewModel = ViewModelFor(this, null);
                SetContentView(new AndroidX.ViewPager.Widget.ViewPager(this) { Adapter = new SinglePage(SupportFragmentManager, Fragment) });
            }

            private sealed class SinglePage : FragmentPagerAdapter
            {
                private readonly Fragment fragment;
                public SinglePage(FragmentManager fragmentManager, Fragment fragment) : base(fragmentManager, 1) { this.fragment = fragment; }
                public override int Count => 1;
                public override Fragment GetItem(int position) => fragment;
            }
        }
    }
}
