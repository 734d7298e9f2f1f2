/*
 * Shows dialogs and toasts on the current activity for shared code through IPopupService:
 * two-button alerts, a text-input dialog, checkbox and radio choice lists, and toasts. Alert,
 * input and toast calls are marshalled to the UI thread and swallow any exception, while the two
 * choice lists build their dialog on the calling thread. Styled dialogs share OnShowListener to
 * recolour their buttons for day or night mode. The input dialog hands its text back through
 * InputText rather than through the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Melrivik.Core;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models.ViewModels;
using Google.Android.Material.TextField;
using Plugin.CurrentActivity;
using AlertDialog = Android.App.AlertDialog;
using Dialog = Android.App.Dialog;

namespace Melrivik.Droid.Services
{
    public class PopupService : IPopupService
    {
        /// <summary>
        /// The last cancellable toast, kept so the next cancellable one can replace it.
        /// </summary>
        private Toast toast;

        /// <summary>
        /// Holds the input dialog's text when its confirm button is pressed; callers read it inside
        /// their buttonAction.
        /// </summary>
        public string InputText { get; set; }

        public void ShowPopup(string title, string content, string firstButtonText, Action firstButtonAction, string secondButtonText, Action secondButtonAction, bool isCancelable = true)
        {
            try
            {
                // Dialogs must be built on the UI thread, so callers may invoke this from any
                // thread; the dialog appears after this method has returned.
                CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
                {
                    // isCancelable governs the back button here and outside taps just below.
                    AlertDialog.Builder popup = new AlertDialog.Builder(CrossCurrentActivity.Current.Activity, Resource.Style.AlertDialog).SetCancelable(isCancelable);
                    var popupDialog = popup.Create();
                    popupDialog.SetCanceledOnTouchOutside(isCancelable);
                    popupDialog.SetTitle(title);
                    popupDialog.SetMessage(content);
                    popupDialog.SetButton((int)DialogButtonType.Positive, firstButtonText, (s, a) => firstButtonAction());
                    // Buttons are recoloured when the dialog shows, once they exist.
                    popupDialog.SetOnShowListener(new OnShowListener(popupDialog));

                    // The negative button is added only when both its text and action are given;
                    // otherwise the dialog has a single button.
                    if (!string.IsNullOrEmpty(secondButtonText) && secondButtonAction != null)
                    {
                        popupDialog.SetButton((int)DialogButtonType.Negative, secondButtonText, (s, a) => secondButtonAction());
                    }
                    popupDialog.Show();
                });
            }
            catch
            {

            }
        }

        public void ShowInputPopup(string title, string hint, string buttonText, Action buttonAction, string inputText = "")
        {
            try
            {
                CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
                {
                    // Built without the AlertDialog style; the title and both buttons come from
                    // the popup_input layout instead of dialog buttons.
                    var inputDialog = new AlertDialog.Builder(CrossCurrentActivity.Current.Activity).Create();
                    View v = LayoutInflater.From(CrossCurrentActivity.Current.Activity).Inflate(Resource.Layout.popup_input, null);

                    v.FindViewById<TextView>(Resource.Id.textView_popup_title).Text = title;
                    v.FindViewById<TextInputLayout>(Resource.Id.textInput_popupInput).Hint = hint;
                    TextInputEditText editText = v.FindViewById<TextInputEditText>(Resource.Id.input_popup);
                    editText.Text = inputText;

                    TextView positiveButton = v.FindViewById<TextView>(Resource.Id.button_popup_confirm);
                    positiveButton.Text = buttonText;
                    positiveButton.Click += (s, a) =>
                    {
                        // InputText is set before buttonAction runs so that the action can read
                        // the entered text.
                        InputText = editText.Text;
                        buttonAction();
                        inputDialog.Dismiss();
                    };

                    TextView negativeButton = v.FindViewById<TextView>(Resource.Id.button_popup_cancel);
                    negativeButton.Visibility = ViewStates.Visible;
                    // The cancel button is always shown, with a fixed label; it closes the dialog
                    // without calling buttonAction or changing InputText.
                    negativeButton.Text = "Anuluj";
                    negativeButton.Click += (s, a) =>
                    {
                        inputDialog.Cancel();
                    };

                    inputDialog.SetView(v);
                    inputDialog.Show();
                });
            }
            catch
            {

            }
        }

        public void ShowToast(string message, bool isLongDuration = false, bool isCancellable = false)
        {
            try
            {
                CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
                {
                    // A cancellable toast cancels the previous cancellable one first, so rapid
                    // calls replace each other instead of queuing.
                    if (isCancellable)
                    {
                        if (toast != null)
                        {
                            toast.Cancel();
                        }
                        toast = Toast.MakeText(CrossCurrentActivity.Current.Activity, message, isLongDuration ? ToastLength.Long : ToastLength.Short);
                        toast.Show();
                    }
                    else
                    {
                        // This toast is not tracked, so a later cancellable toast cannot cancel
                        // it.
                        Toast.MakeText(CrossCurrentActivity.Current.Activity, message, isLongDuration ? ToastLength.Long : ToastLength.Short).Show();
                    }
                });
            }
            catch
            {

            }
        }

        public void ShowCheckBoxPopup(string title, List<CheckBoxModel> items, Action actionSave, Action actionCancel)
        {
            // There is no RunOnUiThread or try block here, so this must be called on the UI
            // thread, and errors reach the caller.
            var popup = new AlertDialog.Builder(CrossCurrentActivity.Current.Activity, Resource.Style.AlertDialog);
            popup.SetTitle(title);
            // Labels and checked flags are built from items in list order; each toggle writes
            // straight into the matching CheckBoxModel, so actionCancel sees already-changed flags
            // and must undo them if that is wanted.
            popup.SetMultiChoiceItems(items.Select(x => GetHtmlText(x.Name)).ToArray(), items.Select(x => x.IsChecked).ToArray(), (s, e) =>
            {
                // e.Which is the index into the list as shown, so items must not be reordered
                // while the dialog is open.
                var cb = items.ElementAt(e.Which);
                cb.IsChecked = e.IsChecked;
            });
            popup.SetPositiveButton("Zapisz", (s, e) => actionSave());
            popup.SetNegativeButton("Anuluj", (s, e) => actionCancel());

            var popupDialog = popup.Create();
            popupDialog.SetOnShowListener(new OnShowListener(popupDialog));
            popupDialog.Show();
        }

        public void ShowRadioGroupPopup(string title, List<RadioModel> items, Action actionSave, Action actionCancel)
        {
            var popup = new AlertDialog.Builder(CrossCurrentActivity.Current.Activity, Resource.Style.AlertDialog);
            popup.SetTitle(title);
            // FindIndex gives -1 when nothing is selected, so no row starts checked; for A, B, C
            // with B selected it gives 1.
            popup.SetSingleChoiceItems(items.Select(x => GetHtmlText(x.Name)).ToArray(), items.FindIndex(x => x.IsSelected), (s, e) =>
            {
                // Clearing every item before setting the chosen one keeps at most one IsSelected
                // true.
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].IsSelected = false;
                }

                var cb = items.ElementAt(e.Which);
                cb.IsSelected = true;
            });
            popup.SetPositiveButton("Zapisz", (s, e) => actionSave());
            popup.SetNegativeButton("Anuluj", (s, e) => actionCancel());

            var popupDialog = popup.Create();
            popupDialog.SetOnShowListener(new OnShowListener(popupDialog));
            popupDialog.Show();
        }

        /// <summary>
        /// Wraps the label in a font tag so its colour matches day or night mode; the text is
        /// inserted unescaped, so markup inside a name is interpreted as HTML.
        /// </summary>
        private ISpanned GetHtmlText(string text)
        {
            string color = SettingsService.IsNightMode ? "#FFFFFF" : "#1B1E21";
            // From API 24 the overload with flags is used; older versions only have the
            // single-argument form.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                return Html.FromHtml($"<font color='{color}'>{text}</font>", FromHtmlOptions.ModeLegacy);
            }
            else
            {
                return Html.FromHtml($"<font color='{color}'>{text}</font>");
            }
        }

        /// <summary>
        /// Recolours the positive and negative buttons of a shown dialog, giving them transparent
        /// backgrounds and text colours that depend on night mode.
        /// </summary>
        private class OnShowListener : Java.Lang.Object, IDialogInterfaceOnShowListener
        {
            private readonly AlertDialog _popup;

            public OnShowListener(AlertDialog popup)
            {
                _popup = popup;
            }

            public void OnShow(IDialogInterface dialog)
            {
                Button positiveButton = _popup.GetButton((int)DialogButtonType.Positive);
                // The null checks cover dialogs with one button, such as ShowPopup without a
                // second action.
                if (positiveButton != null)
                {
                    positiveButton.SetBackgroundColor(Color.Transparent); // Remove default background
                    int textColor = SettingsService.IsNightMode ? Resource.Color.primary : Resource.Color.melrivikGreen;
                    positiveButton.SetTextColor(Android.Content.Res.ColorStateList.ValueOf(new Color(ContextCompat.GetColor(CrossCurrentActivity.Current.Activity, textColor))));
                }

                Button negativeButton = _popup.GetButton((int)DialogButtonType.Negative);
                if (negativeButton != null)
                {
                    negativeButton.SetBackgroundColor(Color.Transparent); // Remove default background
                    int textColor = SettingsService.IsNightMode ? Resource.Color.lightGray : Resource.Color.coloredText;
                    negativeButton.SetTextColor(Android.Content.Res.ColorStateList.ValueOf(new Color(ContextCompat.GetColor(CrossCurrentActivity.Current.Activity, textColor))));
                }
            }
        }
    }
}
