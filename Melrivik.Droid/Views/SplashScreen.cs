/*
 * Launcher activity that shows activity_splash through the MvvmCross splash screen base, after
 * first applying the app theme.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Melrivik.Droid.Common;
using MvvmCross.Platforms.Android.Views;

namespace Melrivik.Droid.Views
{
    /// <summary>
    /// NoHistory drops the splash from the back stack, so pressing back on the next screen does not
    /// return here.
    /// </summary>
    [Activity(MainLauncher = true, NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashScreen : MvxSplashScreenActivity
    {
        public SplashScreen() : base(Resource.Layout.activity_splash)
        {

        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The theme must be applied before base.OnCreate inflates the splash layout.
            AndroidHelper.SetTheme(this);

            base.OnCreate(savedInstanceState);
        }
    }
}
