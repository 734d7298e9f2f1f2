/*
 * Lets the user pick a way of learning, with speech learning gated behind the record audio
 * permission. When the view model raises CheckPermissionEvent, the permission is checked; if it is
 * held, speech learning starts, and otherwise it is requested with the voice recognizer code. The
 * answer comes back in OnRequestPermissionsResult, which then starts speech learning, stays quiet,
 * or offers the settings screen.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager.Widget;
using Melrivik.Core;
using Melrivik.Core.ViewModels;
using Melrivik.Droid.Adapters;
using CheeseBind;
using Google.Android.Material.Tabs;
using MvvmCross.DroidX.RecyclerView;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class LearnTypeActivity : BaseActivity<LearnTypeViewModel>
    {
        [BindView(Resource.Id.toolbar)]
        Toolbar toolbar;

        [BindView(Resource.Id.recyclerView)]
        MvxRecyclerView recyclerView;

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            try
            {
                // The request in CheckPermissionEvent_Handler asks for one permission, so the loop
                // runs once for it.
                if (requestCode == Constants.VOICE_RECOGNIZER_ID)
                {
                    for (int i = 0, length = permissions.Length; i < length; ++i)
                    {
                        string permission = permissions[i];

                        if (grantResults[i] == Permission.Denied)
                        {
                            // A denial that Android still allows to be explained is skipped
                            // without a popup, so the next check asks again.
                            if (ShouldShowRequestPermissionRationale(permission))
                            {
                                continue;
                            }

                            // No rationale after a denial means the system will not show the
                            // request again, so the popup offers the app's settings page and the
                            // loop stops.
                            ViewModel.ShowPopup("Informacja", "Nauka wymowy wymaga uprawnień do nagrywania dźwięku.", "Przydziel", () =>
                            {
                                ShowPermissionsSettings();
                            }, "Zamknij", () => { }, true);

                            break;
                        }

                        // Reached only when the permission was not denied.
                        ViewModel.ShowSpeechLearn();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while handling the result is shown as a short toast and passed to
                // the analytics service.
                ViewModel.ShowToast("Błąd", false, false);
                ViewModel.analyticsService.LogError(ex);
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_learn_type);
            SetToolbar(toolbar, true);
            OptimizeRecyclerView(recyclerView);
            ViewModel.CheckPermissionEvent += CheckPermissionEvent_Handler;
        }

        protected override void OnDestroy()
        {
            ViewModel.CheckPermissionEvent -= CheckPermissionEvent_Handler;
            base.OnDestroy();
        }

        private void CheckPermissionEvent_Handler(object sender, System.EventArgs e)
        {
            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.RecordAudio) != (int)Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new String[] { Manifest.Permission.RecordAudio }, Constants.VOICE_RECOGNIZER_ID);
            }
            else
            {
                ViewModel.ShowSpeechLearn();
            }
        }
    }
}
