/*
 * Registration fragment typed to RegisterViewModel. After the base creates the view, it turns a
 * fixed HTML snippet into styled, tappable text with links to the terms of use and the privacy
 * policy.
 */
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Melrivik.Core.ViewModels;
using Melrivik.Droid.Common;
using CheeseBind;

namespace Melrivik.Droid.Views
{
    [Register("melrivik.droid.views.RegisterFragment")]
    public class RegisterFragment : BaseFragment<RegisterViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_register;

        [BindView(Resource.Id.PrivacyTextView)]
        TextView privacyTextView;

        /// <summary>
        /// Centered Polish HTML with two anchors; Html.FromHtml turns the anchors into URL spans
        /// and the b tags into bold text.
        /// </summary>
        private readonly string privacyText = "<p style='text-align: center;'>Rejestrując się, akceptujesz<br/>"
                                                + "<a href='http://www.melrivik.example/terms-of-use'><b>Warunki korzystania</b></a> i "
                                                + "<a href='http://www.melrivik.example/privacy-policy'><b>Politykę prywatności</b></a><br/>Melrivik.</p>";

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // privacyTextView is touched only after this call, because the view has to exist
            // first.
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            // LinkMovementMethod makes the URL spans respond to taps; without it the links render
            // but do nothing when pressed.
            privacyTextView.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
            // From Android N on, FromHtml takes a mode flag, and ModeLegacy keeps the older
            // parsing; earlier versions only have the one-argument overload.
            privacyTextView.TextFormatted = Build.VERSION.SdkInt >= BuildVersionCodes.N ? Html.FromHtml(privacyText, FromHtmlOptions.ModeLegacy) : Html.FromHtml(privacyText);

            return view;
        }
    }
}
