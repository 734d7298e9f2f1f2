// Stand-in of Google sign-in (Android.Gms) and the Facebook SDK: not rebuilt; the sign-in activity answers with the account in MELRIVIK_SOCIAL_ID/_EMAIL, else as cancelled (see AndroidHost).
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Org.Json;

namespace Android.Gms.Auth.Api.SignIn
{
    public class GoogleSignInOptions : Java.Lang.Object
    {
        public static GoogleSignInOptions DefaultSignIn { get; } = new GoogleSignInOptions();

        public class Builder : Java.Lang.Object
        {
            public Builder(GoogleSignInOptions options) { }
            /// <summary>
            /// In this stub, RequestEmail records nothing, and GetClient ignores the options. The
            /// account's email comes from the sign-in activity's answer whether or not it was
            /// requested.
            /// </summary>
            public Builder RequestEmail() => this;
            public GoogleSignInOptions Build() => new GoogleSignInOptions();
        }
    }

    public class GoogleSignInAccount : Java.Lang.Object
    {
        internal GoogleSignInAccount(string id, string email) { Id = id; Email = email; }
        public string Id { get; }
        public string Email { get; }
    }

    public class GoogleSignInClient : Java.Lang.Object
    {
        internal const string SignInAction = "com.google.android.gms.auth.GOOGLE_SIGN_IN";
        public Intent SignInIntent => new Intent(SignInAction);
    }

    public static class GoogleSignIn
    {
        public static GoogleSignInClient GetClient(Activity activity, GoogleSignInOptions options) => new GoogleSignInClient();

        /// <summary>Successful when the sign-in activity answered with an account.</summary>
        public static Android.Gms.Tasks.Task GetSignedInAccountFromIntent(Intent data) =>
            new Android.Gms.Tasks.Task(data?.GetStringExtra("id") is string id ? new GoogleSignInAccount(id, data.GetStringExtra("email")) : null);
    }
}

namespace Android.Gms.Tasks
{
    public class Task : Java.Lang.Object
    {
        internal Task(Java.Lang.Object result) { Result = result; }
        public bool IsSuccessful => Result != null;
        /// <summary>
        /// When the task has failed, Result is null here. The Play services Task throws when its
        /// result is read after a failure.
        /// </summary>
        public Java.Lang.Object Result { get; }
    }
}

namespace Android.Gms.Common
{
    /// <summary>Like the real one, a frame holding one button (whose text the app may set).</summary>
    public class SignInButton : FrameLayout
    {
        public SignInButton(Context context) : base(context) { AddView(new Button(context) { Text = "Zaloguj się" }); }
    }
}

namespace Xamarin.Facebook
{
    public interface ICallbackManager { bool OnActivityResult(int requestCode, int resultCode, Intent data); }

    public interface IFacebookCallback
    {
        void OnCancel();
        void OnError(FacebookException error);
        void OnSuccess(Java.Lang.Object result);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new CallbackManager();
    }

    /// <summary>Hands the login activity's answer to the callback registered by the login button.</summary>
    internal sealed class CallbackManager : Java.Lang.Object, ICallbackManager
    {
        internal const int LoginRequestCode = 64206;
        internal IFacebookCallback Callback;

        public bool OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode != LoginRequestCode || Callback == null) return false;
            // Every result other than Ok reaches OnCancel. This stub never calls OnError, which
            // the Facebook SDK calls when a login fails with an error.
            if (resultCode == (int)Result.Ok) Callback.OnSuccess(new Login.LoginResult(new AccessToken(data.GetStringExtra("id"), data.GetStringExtra("email"))));
            else Callback.OnCancel();
            return true;
        }
    }

    public class FacebookException : Java.Lang.Throwable { public FacebookException(string message) : base(message) { } }

    public class AccessToken : Java.Lang.Object
    {
        internal AccessToken(string userId, string email) { UserId = userId; Email = email; }
        public string UserId { get; }
        internal string Email { get; }
    }

    /// <summary>The "me" request answers (on the UI loop) with the signed-in account's id and email.</summary>
    public class GraphRequest : Java.Lang.Object
    {
        public interface IGraphJSONObjectCallback { void OnCompleted(JSONObject @object, GraphResponse response); }

        private readonly AccessToken token;
        private readonly IGraphJSONObjectCallback callback;
        private GraphRequest(AccessToken token, IGraphJSONObjectCallback callback) { this.token = token; this.callback = callback; }

        public static GraphRequest NewMeRequest(AccessToken accessToken, IGraphJSONObjectCallback callback) => new GraphRequest(accessToken, callback);
        public Bundle Parameters { get; set; }

        /// <summary>
        /// Parameters, which name the fields asked for, are ignored here, so the answer always
        /// carries id and email. The Graph API answers with the fields that were requested.
        /// </summary>
        public void ExecuteAsync()
        {
            var me = new JSONObject(new Dictionary<string, string> { ["id"] = token.UserId, ["email"] = token.Email });
            AndroidHost.Post(() => callback.OnCompleted(me, new GraphResponse(me)));
        }
    }

    public class GraphResponse : Java.Lang.Object
    {
        internal GraphResponse(JSONObject jsonObject) { JSONObject = jsonObject; }
        public JSONObject JSONObject { get; }
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginManager : Java.Lang.Object
    {
        public static LoginManager Instance { get; } = new LoginManager();
        /// <summary>
        /// This does nothing in this stub. The Facebook SDK's LogOut clears the current access
        /// token and profile.
        /// </summary>
        public void LogOut() { }
    }

    public class LoginResult : Java.Lang.Object
    {
        internal LoginResult(AccessToken accessToken) { AccessToken = accessToken; }
        public AccessToken AccessToken { get; }
    }
}

namespace Xamarin.Facebook.Login.Widget
{
    /// <summary>A tap opens the Facebook login activity for a result (through the fragment set on it).</summary>
    public class LoginButton : Button
    {
        internal const string LoginAction = "com.facebook.FacebookActivity";
        private ICallbackManager callbackManager;

        public LoginButton(Context context) : base(context) { Text = "Zaloguj się przez Facebooka"; }

        public AndroidX.Fragment.App.Fragment Fragment { get; set; }
        /// <summary>
        /// The permissions are ignored in this stub, while the Facebook SDK's button asks the login
        /// for them.
        /// </summary>
        public void SetPermissions(params string[] permissions) { }

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback)
        {
            this.callbackManager = callbackManager;
            ((CallbackManager)callbackManager).Callback = callback;
        }

        public override bool PerformClick()
        {
            if (!Enabled) return false;
            base.PerformClick();
            if (callbackManager == null) return true;
            var intent = new Intent(LoginAction);
            if (Fragment != null) Fragment.StartActivityForResult(intent, CallbackManager.LoginRequestCode);
            else (Context as Activity)?.StartActivityForResult(intent, CallbackManager.LoginRequestCode);
            return true;
        }
    }
}
