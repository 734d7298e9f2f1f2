/*
 * Shows the view model's Url in a full-screen WebView, locked to portrait.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Webkit;
using AndroidX.AppCompat.Widget;
using Android.Content;
using Android.Views;
using Melrivik.Core.ViewModels;
using Melrivik.Core;
using static Melrivik.Data.Models.Enums;
using Melrivik.Droid.Adapters;
using Melrivik.Droid.Listeners;
using CheeseBind;
using MvvmCross;
using MvvmCross.DroidX.RecyclerView;
using Xamarin.Essentials;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class BrowserActivity : BaseActivity<BrowserViewModel>
    {
        [BindView(Resource.Id.webView)]
        WebView webView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_browser);
            Cheeseknife.Bind(this);
        
            // webView is filled by the Bind call above, so that call has to come first.
            webView.LoadUrl(ViewModel.Url);
            // With a plain WebViewClient attached, links the page follows load inside this WebView
            // instead of being handed to another app.
            webView.SetWebViewClient(new WebViewClient());
        }
    }
}
