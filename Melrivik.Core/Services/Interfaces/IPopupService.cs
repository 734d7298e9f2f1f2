/*
 * Displays dialogs, input prompts, toasts and checkbox or radio lists, passing user choices back
 * through System.Action callbacks.
 */
using System.Collections.Generic;
using Melrivik.Data.Models.ViewModels;

namespace Melrivik.Core.Services.Interfaces
{
    public interface IPopupService
    {
        /// <summary>
        /// Settable text shared with input popups.
        /// </summary>
        string InputText { get; set; }

        /// <summary>
        /// Only the first button is required; the second button's text and action default to null,
        /// and isCancelable defaults to true.
        /// </summary>
        void ShowPopup(string title, string content, string firstButtonText,
            System.Action firstButtonAction, string secondButtonText = null,
            System.Action secondButtonAction = null, bool isCancelable = true);

        void ShowInputPopup(string title, string hint, string buttonText, System.Action buttonAction, string inputText = "");

        void ShowToast(string message, bool isLongToastLength = false, bool isCancellable = false);

        void ShowCheckBoxPopup(string title, List<CheckBoxModel> items, System.Action actionSave, System.Action actionCancel);

        void ShowRadioGroupPopup(string title, List<RadioModel> items, System.Action actionSave, System.Action actionCancel);
    }
}
