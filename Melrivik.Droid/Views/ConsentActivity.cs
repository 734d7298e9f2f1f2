/*
 * Hosts the consent screen, fixed to portrait and typed to ConsentViewModel. It sets
 * DoubleClickToBack before the base setup runs and then inflates the consent layout.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Melrivik.Core.ViewModels;
using Melrivik.Droid.Common;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ConsentActivity : BaseActivity<ConsentViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            // Assigned ahead of base.OnCreate, so the value is already in place while the base
            // setup runs.
            DoubleClickToBack = true;

            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_consent);
        }
    }
}
