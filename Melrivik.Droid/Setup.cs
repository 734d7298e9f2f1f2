/*
 * Configures the MvvmCross container and bindings for Android. Platform services are registered in
 * InitializeFirstChance, before Core.App runs. Named custom target bindings are registered in
 * FillTargetFactories, so layouts can bind to the names listed there.
 */
using Android.Views;
using Android.Widget;
using AndroidX.CardView.Widget;
using FFImageLoading.Cross;
using ME.Tankery.Lib.Circularseekbar;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Droid.Bindings;
using Melrivik.Droid.Services;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android.Core;

namespace Melrivik.Droid
{
    /// <summary>
    /// Registers the Android implementations of the Core services and the custom target bindings.
    /// </summary>
    public class Setup : MvxAndroidSetup<Core.App>
    {
        /// <summary>
        /// Runs before App.Initialize, which resolves IDatabaseService at once; the others are lazy
        /// because LoaderService resolves the analytics service in its constructor.
        /// </summary>
        protected override void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
            // The base call runs first, so the default registrations exist before these are added.
            base.InitializeFirstChance(iocProvider);

            // The instance is built here, during this call, not on first resolve.
            iocProvider.RegisterSingleton<IDatabaseService>(new DatabaseService());
            // Each lazy singleton is built on its first Resolve and then shared, so
            // LoaderService's constructor can resolve the analytics service whatever the order of
            // these lines.
            iocProvider.LazyConstructAndRegisterSingleton<IFirebaseAnalyticsService, FirebaseAnalyticsService>();
            iocProvider.LazyConstructAndRegisterSingleton<IHelperService, HelperService>();
            iocProvider.LazyConstructAndRegisterSingleton<ILoaderService, LoaderService>();
            iocProvider.LazyConstructAndRegisterSingleton<IPopupService, PopupService>();
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            base.FillTargetFactories(registry);

            // Each name is the target a layout binding uses, and the factory wraps the bound view.
            // A binding applies only to views of the given type or a subclass, so ColorFilter and
            // MultiplyColorFilter need an MvxCachedImageView, not just any ImageView.
            registry.RegisterCustomBindingFactory<ImageView>("Avatar", view => new AvatarMvxTargetBinding(view));
            registry.RegisterCustomBindingFactory<CardView>("CardViewBackgroundColor", view => new CardViewBackgroundColorBinding(view));
            // CircularSeekBar gets two bindings under separate names: one for its colour and one
            // for its progress.
            registry.RegisterCustomBindingFactory<CircularSeekBar>("CircularSeekBarColor", view => new CircularSeekBarColorBinding(view));
            registry.RegisterCustomBindingFactory<CircularSeekBar>("CircularSeekBarProgress", view => new CircularSeekBarProgressBinding(view));
            registry.RegisterCustomBindingFactory<MvxCachedImageView>("ColorFilter", view => new ColorFilterMvxTargetBinding(view));
            registry.RegisterCustomBindingFactory<ImageView>("GrayScaleFilter", view => new GrayScaleFilterBinding(view));
            registry.RegisterCustomBindingFactory<LinearLayout>("LinearLayoutGravity", view => new LinearLayoutGravityBindingMvxTargetBinding(view));
            registry.RegisterCustomBindingFactory<MvxCachedImageView>("MultiplyColorFilter", view => new MultiplyColorFilterMvxTargetBinding(view));
            registry.RegisterCustomBindingFactory<TextView>("TextViewColor", view => new TextViewColorBindingMvxTargetBinding(view));
            registry.RegisterCustomBindingFactory<ImageView>("TintColor", view => new TintColorMvxTargetBinding(view));
            registry.RegisterCustomBindingFactory<View>("ViewColor", view => new ViewColorBindingMvxTargetBinding(view));
        }
    }
}
