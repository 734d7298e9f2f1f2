// Stand-in of MvvmCross's Android platform views: activities and fragments whose lifecycle drives their view model, binding inflation, the application class.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.App;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public interface IMvxAndroidBindingContextOwner
    {
        MvxAndroidBindingContext BindingContext { get; }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        /// <summary>Inflates the layout and binds its views' local:MvxBind to the owner's data context.</summary>
        public static View BindingInflate(this IMvxAndroidBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
        {
            var context = owner as Context ?? (owner as AndroidX.Fragment.App.Fragment)?.Activity ?? AndroidHost.CurrentActivity;
            // The layout is inflated with no parent and only then added to viewGroup, so its root
            // element's layout_ attributes are dropped and AddView gives it default layout params.
            // MvvmCross instead inflates against viewGroup, which keeps those attributes.
            var view = LayoutInflater.From(context).Inflate(resourceId, null);
            owner.BindingContext.BindTree(view);
            viewGroup?.AddView(view);
            return viewGroup ?? view;
        }
    }
}

namespace MvvmCross.Platforms.Android.Views
{
    /// <summary>An activity bound to a view model: the one the presenter handed over, else a new one of its ViewModel type.</summary>
    public abstract class MvxActivity : AppCompatActivity, IMvxView, IMvxAndroidBindingContextOwner
    {
        public MvxAndroidBindingContext BindingContext { get; } = new MvxAndroidBindingContext();
        public object DataContext { get => BindingContext.DataContext; set => BindingContext.DataContext = value; }
        public IMvxViewModel ViewModel { get => DataContext as IMvxViewModel; set => DataContext = value; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            ViewModel ??= MvxAndroidViewPresenter.ViewModelFor(this, MvxAndroidViewPresenter.ViewModelTypeOf(GetType()));
            ViewModel?.ViewCreated();
        }

        public override void SetContentView(int layoutResID) => SetContentView(this.BindingInflate(layoutResID, null));

        /// <summary>As MvvmCross 8: appearing on start, appeared on resume, so a pause alone (a dialog-like activity over it) does not re-raise appearing.</summary>
        protected override void OnStart()
        {
            base.OnStart();
            ViewModel?.ViewAppearing();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel?.ViewAppeared();
        }

        protected override void OnPause()
        {
            ViewModel?.ViewDisappearing();
            base.OnPause();
            ViewModel?.ViewDisappeared();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel?.ViewDestroy(IsFinishing);
            BindingContext.ClearAllBindings();
        }
    }

    public abstract class MvxActivity<TViewModel> : MvxActivity where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel { get => (TViewModel)base.ViewModel; set => base.ViewModel = value; }
    }

    /// <summary>Runs the setup, shows its layout, then starts the app (its first navigation).</summary>
    public abstract class MvxSplashScreenActivity : MvxActivity
    {
        private readonly int resourceId;

        protected MvxSplashScreenActivity(int resourceId)
        {
            this.resourceId = resourceId;
        }

        protected override void OnCreate(Bundle bundle)
        {
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            base.OnCreate(bundle);
            SetContentView(resourceId);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Mvx.IoCProvider.Resolve<IMvxAppStart>().Start();
        }
    }

    /// <summary>The app's [Application]: names the setup that the splash screen (or a receiver) runs.</summary>
    public abstract class MvxAndroidApplication<TMvxAndroidSetup, TApplication> : Application
        where TMvxAndroidSetup : MvxAndroidSetup<TApplication>, new()
        where TApplication : class, IMvxApplication
    {
        protected MvxAndroidApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            MvxAndroidSetupSingleton.RegisterSetupType(typeof(TMvxAndroidSetup));
        }
    }
}

namespace MvvmCross.Platforms.Android.Views.Fragments
{
    /// <summary>A fragment bound to the view model set through IMvxView; its lifecycle drives the view model.</summary>
    public abstract class MvxFragment : AndroidX.Fragment.App.Fragment, IMvxView, IMvxAndroidBindingContextOwner
    {
        public MvxAndroidBindingContext BindingContext { get; } = new MvxAndroidBindingContext();
        public object DataContext { get => BindingContext.DataContext; set => BindingContext.DataContext = value; }
        public IMvxViewModel ViewModel { get => DataContext as IMvxViewModel; set => DataContext = value; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel?.ViewCreated();
        }

        public override void OnResume()
        {
            base.OnResume();
            ViewModel?.ViewAppearing();
            ViewModel?.ViewAppeared();
        }

        public override void OnPause()
        {
            ViewModel?.ViewDisappearing();
            base.OnPause();
            ViewModel?.ViewDisappeared();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            BindingContext.ClearAllBindings();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel?.ViewDestroy(Activity?.IsFinishing ?? true);
        }
    }

    public abstract class MvxFragment<TViewModel> : MvxFragment where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel { get => (TViewModel)base.ViewModel; set => base.ViewModel = value; }
    }
}

namespace MvvmCross.Platforms.Android.Views.ViewPager
{
    public class MvxViewPagerFragmentInfo
    {
        public MvxViewPagerFragmentInfo(string title, string tag, Type fragmentType, MvxViewModelRequest request)
        {
            Title = title;
            Tag = tag;
            FragmentType = fragmentType;
            Request = request;
        }

        public string Title { get; }
        public string Tag { get; }
        public Type FragmentType { get; }
        public MvxViewModelRequest Request { get; }
        public AndroidX.Fragment.App.Fragment CachedFragment { get; set; }
    }
}
