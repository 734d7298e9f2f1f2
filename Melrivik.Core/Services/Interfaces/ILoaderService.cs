/*
 * Shows and hides a text loader, with a settable CancelEvent handler.
 */
using System;

namespace Melrivik.Core.Services.Interfaces
{
    public interface ILoaderService
    {
        EventHandler CancelEvent { get; set; } 

        void ShowLoader(string text, bool isCancellable = false);
        void HideLoader();
    }
}
