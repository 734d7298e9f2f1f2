/*
 * Gathers device and app facts, such as device identifier, version code and name, image folder,
 * connectivity and operating system, with platform actions like opening the market, sending mail,
 * reloading, sharing and showing notifications.
 */
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Core.Services.Interfaces
{
    public interface IHelperService
    {
        string DeviceId { get; }
        long VersionCode { get; }
        string VersionName { get; }
        string ImageFolder { get; }
        bool IsConnected { get; }
        OS CurrentOS { get; }
        void ShowMarket();
        void SendMail(string email, string subject);
        void ReloadApp(string showView = "");
        bool ClearCache();
        void UpdateTheme();
        void ShowTextToSpeechSettings();
        void ShareContent(string value);
        void ShowNotification(string title, string message, string extra = "", System.Guid? itemId = null);
    }
}
