/*
 * Handles social sign-in on the login tab through Google and Facebook, and shows the terms text
 * with tappable links. Both paths end the same way: they build a LoginModel from the account
 * email, an empty password, the device id, the provider type and a hash of the provider account
 * id, then call ViewModel.LoginBySocialAccount. Google runs from a button click to a sign-in
 * intent whose result comes back in OnActivityResult under RC_SIGN_IN. Facebook runs from the
 * LoginButton through fbCallbackManager to OnSuccess, then a Graph "me" request whose reply
 * arrives in OnCompleted.
 */
using System.Text;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Melrivik.Core;
using Melrivik.Core.ViewModels;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.Http;
using CheeseBind;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Xamarin.Facebook.Login.Widget;
using static Android.Gms.Auth.Api.SignIn.GoogleSignInOptions;
using GraphRequest = Xamarin.Facebook.GraphRequest;
using Task = System.Threading.Tasks.Task;
using TextView = Android.Widget.TextView;

namespace Melrivik.Droid.Views
{
    [Android.Runtime.Register("melrivik.droid.views.LoginFragment")]
    public class LoginFragment : BaseFragment<LoginViewModel>, IFacebookCallback, GraphRequest.IGraphJSONObjectCallback
    {
        /// <summary>
        /// HTML rendered into privacyTextView; its two anchors only respond to taps because
        /// LinkMovementMethod is set on the view.
        /// </summary>
        private readonly string privacyText = "<p style='text-align: center;'>Rejestrując się, akceptujesz<br/>" +
                                              "<a href='http://www.wordapp.example/terms-of-use'><b>Warunki korzystania</b></a> i " +
                                              "<a href='http://www.wordapp.example/privacy-policy'><b>Politykę prywatności</b></a><br/>" +
                                              "Melrivik.</p>";

        [BindView(Resource.Id.privacyTextView)]
        private TextView privacyTextView;

        /// <summary>
        /// Created in OnCreateView and needed by OnActivityResult, which forwards every result that
        /// is not Google's to it.
        /// </summary>
        private ICallbackManager fbCallbackManager;

        private GoogleSignInClient signInClient;

        protected override int FragmentId => Resource.Layout.view_login;

        /// <summary>
        /// Request code that marks a Google sign-in result; OnActivityResult treats any other code
        /// as belonging to Facebook.
        /// </summary>
        private static int RC_SIGN_IN = 9001;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            privacyTextView.MovementMethod = LinkMovementMethod.Instance;
            // From Android N the overload with a mode flag is used, in legacy mode; older versions
            // only have the single-argument FromHtml.
            privacyTextView.TextFormatted = Build.VERSION.SdkInt >= BuildVersionCodes.N ?
                Html.FromHtml(privacyText, FromHtmlOptions.ModeLegacy) :
                Html.FromHtml(privacyText);

            var loginButton = view.FindViewById<LoginButton>(Resource.Id.login_button);
            // Facebook login asks only for the email permission, because OnSuccess later requests
            // the id and email fields.
            loginButton.SetPermissions("email");
            // Linking the button to this fragment lets the Facebook login result come back through
            // this fragment's OnActivityResult.
            loginButton.Fragment = this;

            fbCallbackManager = CallbackManagerFactory.Create();
            loginButton.RegisterCallback(fbCallbackManager, this);

            SetGooglePlusButtonText(view.FindViewById<SignInButton>(Resource.Id.sign_in_button), "Zaloguj się przez Google");

            // Google sign-in options with the default sign-in plus email, so the returned account
            // carries the Email used in the LoginModel.
            var gso = new Builder(DefaultSignIn)
                            .RequestEmail()
                            .Build();

            signInClient = GoogleSignIn.GetClient(Activity, gso);

            var signInButton = view.FindViewById(Resource.Id.sign_in_button);
            signInButton.Click += SignInButton_Click;
            return view;
        }

        private void SignInButton_Click(object sender, System.EventArgs e)
        {
            // With no network a toast is shown and no sign-in intent is started.
            if (!ViewModel.helperService.IsConnected)
            {
                ViewModel.ShowToast("Brak połączenia z siecią");
                return;
            }

            Activity.RunOnUiThread(delegate
            {
                var signInIntent = signInClient.SignInIntent;
                this.StartActivityForResult(signInIntent, RC_SIGN_IN);
            });
        }

        public override void OnActivityResult(int requestCode, int resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Google results are decoded here; everything else goes to the Facebook callback
            // manager, which then calls OnSuccess or OnError.
            if (requestCode == RC_SIGN_IN)
            {
                var task = GoogleSignIn.GetSignedInAccountFromIntent(data);

                if (task.IsSuccessful)
                {
                    var account = (GoogleSignInAccount)task.Result;

                    // The password is left empty and the Google account Id is stored only as a
                    // hash from encrypterService, so the raw id is not put into the model.
                    var loginModel = new LoginModel(account.Email, string.Empty, SettingsService.DeviceId,
                                        AuthorizationType.Google, ViewModel.encrypterService.GetHash(account.Id));

                    Task.Run(async () =>
                    {
                        return await ViewModel.LoginBySocialAccount(loginModel);
                    });
                }
                else
                {
                    // A failed or cancelled Google sign-in only shows a toast; nothing is logged.
                    ViewModel.ShowToast("Błąd logowania", false, false);
                }
            }
            else
            {
                fbCallbackManager.OnActivityResult(requestCode, resultCode, data);
            }
        }

        public void OnCancel()
        {
        }

        public void OnError(FacebookException error)
        {
            // A Facebook error with no network only shows the no-connection toast; other errors
            // are sent to analytics without a toast.
            if (!ViewModel.helperService.IsConnected)
            {
                ViewModel.ShowToast("Brak połączenia z siecią");
                return;
            }

            ViewModel.analyticsService.LogError(error);
        }

        public void OnSuccess(Java.Lang.Object result)
        {
            try
            {
                var loginResult = (LoginResult)result;

                // A result with no access token ends the flow silently with no request and no
                // message.
                if (loginResult.AccessToken != null)
                {
                    var request = GraphRequest.NewMeRequest(loginResult.AccessToken, this);
                    var parameters = new Android.OS.Bundle();
                    // Limits the Graph response to id and email, the only two fields read in
                    // OnCompleted.
                    parameters.PutString("fields", "id,email");
                    request.Parameters = parameters;
                    request.ExecuteAsync();
                }
            }
            catch (System.Exception ex)
            {
                ViewModel.analyticsService.LogError(ex);
                ViewModel.ShowToast("Błąd logowania", false, false);
            }
        }

        /// <summary>
        /// Graph callback for the request started in OnSuccess. It reads the response's JSONObject
        /// rather than the first argument. GetString throws if a field is missing, for example when
        /// the user hid the email, and that lands in the catch as a logged error and a toast.
        /// </summary>
        public void OnCompleted(Org.Json.JSONObject @object, GraphResponse response)
        {
            var jsonObject = response.JSONObject;

            try
            {
                if (jsonObject != null)
                {
                    var id = jsonObject.GetString("id");
                    var email = jsonObject.GetString("email");

                    // Logs out of the Facebook SDK once id and email are read, so only the hashed
                    // id and email remain for the backend login.
                    LoginManager.Instance.LogOut();

                    var loginModel = new LoginModel(email, string.Empty, SettingsService.DeviceId,
                                        AuthorizationType.Facebook, ViewModel.encrypterService.GetHash(id));

                    ViewModel.LoginBySocialAccount(loginModel);
                }
            }
            catch (System.Exception ex)
            {
                ViewModel.analyticsService.LogError(ex);
                ViewModel.ShowToast("Błąd logowania", false, false);
            }
        }

        /// <summary>
        /// Changes the label of the Google SignInButton by finding its first TextView child; if the
        /// button has no TextView child nothing changes.
        /// </summary>
        private void SetGooglePlusButtonText(SignInButton signInButton, string buttonText)
        {
            for (int i = 0; i < signInButton.ChildCount; i++)
            {
                var v = signInButton.GetChildAt(i);
                var tv = v as TextView;

                if (tv != null)
                {
                    tv.Text = buttonText;

                    return;
                }
            }
        }
    }
}
