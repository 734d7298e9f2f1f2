/*
 * Receives Firebase Cloud Messaging callbacks as an Android service. A new token is stored in
 * SettingsService, marked as needing sync, and passed to IAccountService.UpdateFcmToken; the mark
 * is cleared only on success. An incoming message first refreshes whichever of MainActivity,
 * NotificationsActivity or ConversationsActivity is in front, then decodes a NotificationDTO.
 * Depending on its type and the user's notification settings, it either appends a chat message to
 * the open conversation or posts a local notification through IHelperService. Both services are
 * resolved from the MvvmCross container on first use.
 */
using Android.App;
using Melrivik.Core.Services.Interfaces;
using Firebase.Messaging;
using MvvmCross;
using Android.Content;
using static Melrivik.Data.Models.Enums;
using Android.Graphics;
using AndroidX.Core.App;
using Melrivik.Core;
using Newtonsoft.Json;
using Melrivik.Data.Models.DTO;
using Melrivik.Droid.Views;
using Plugin.CurrentActivity;
using Melrivik.Core.ViewModels;

namespace Melrivik.Droid.Services
{
    [Service(Name = "com.quateria.melrivik.MelrivikMessagingService", Enabled = true, DirectBootAware =true, Exported = false, Icon = "@mipmap/ic_launcher", Label = "MelrivikMessagingService")]
    [IntentFilter(new[] {"com.google.firebase.MESSAGING_EVENT"})]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        private IHelperService _helperService;
        private IAccountService _accountService;

        // Resolved from the MvvmCross container on first access and then cached in the field; the
        // account service below works the same way.
        public IHelperService HelperService
        {
            get
            {
                if (_helperService == null)
                {
                    _helperService = Mvx.IoCProvider.Resolve<IHelperService>();
                }

                return _helperService;
            }
        }

        public IAccountService AccountService
        {
            get
            {
                if (_accountService == null)
                {
                    _accountService = Mvx.IoCProvider.Resolve<IAccountService>();
                }

                return _accountService;
            }
        }

        public override void OnNewToken(string token)
        {
            try
            {
                base.OnNewToken(token);
                // The token and the sync flag are saved before the request. If UpdateFcmToken does
                // not succeed, NeedSyncFcmToken stays true and marks the token as not yet synced.
                // Exceptions inside this task are not seen by the surrounding catch, which covers
                // only the base call and the scheduling.
                _ = System.Threading.Tasks.Task.Run(async () =>
                {
                    SettingsService.FcmToken = token;
                    SettingsService.NeedSyncFcmToken = true;

                    var result = await AccountService.UpdateFcmToken(token);
                    if (result == Melrivik.Data.Models.Enums.Result.Success)
                    {
                        SettingsService.NeedSyncFcmToken = false;
                    }
                });
            }
            catch
            {
            }
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);

            // Processing runs off the FCM callback thread, and any exception is logged.
            _ = System.Threading.Tasks.Task.Run(async () =>
              {
                  try
                  {
                      await RefreshData();

                      // Expects a JSON NotificationDTO under the "FcmMessage" data key. A missing
                      // key throws, and the exception is logged.
                      var notification = JsonConvert.DeserializeObject<NotificationDTO>(message.Data["FcmMessage"]);
                      // Message notifications are handled only when IsMessageNotificationsEnabled
                      // is set. Their text comes from a MessageDTO nested as JSON inside
                      // notification.Message.
                      if (notification.NotificationType == NotificationType.Message 
                        && SettingsService.IsMessageNotificationsEnabled)
                      {
                          var messageDto = JsonConvert.DeserializeObject<MessageDTO>(notification.Message);
                          // If the message's conversation is already open, the message is added to
                          // that view model and no notification is posted. Any other screen gets a
                          // notification instead.
                          if (CrossCurrentActivity.Current.Activity is ConversationActivity conversationActivity)
                          {
                              if(conversationActivity.ViewModel.ConversationId == notification.ItemId)
                              {
                                  conversationActivity.ViewModel.AddMessage(messageDto);
                                  return;
                              }
                          }

                          // The text "conversationsView=<item id>" becomes the notification's
                          // "show" extra. Passing the item id makes repeated messages from one
                          // conversation reuse one notification id.
                          HelperService.ShowNotification(notification.Title, messageDto.Message, $"conversationsView={notification.ItemId}", notification.ItemId);

                      }
                      else if ((notification.NotificationType == NotificationType.FriendInvitation
                        && SettingsService.IsInvitationNotificationsEnabled)
                        || (notification.NotificationType == NotificationType.Information
                        && SettingsService.IsInformationNotificationsEnabled)
                        || (notification.NotificationType == NotificationType.UnlockedAchievement
                        && SettingsService.IsAchievementNotificationsEnabled))
                      {
                          // Invitation, information and achievement notifications each have their
                          // own setting. They are not posted while NotificationsActivity is in
                          // front, since RefreshData has just refreshed that screen.
                          if (!(CrossCurrentActivity.Current.Activity is NotificationsActivity))
                          {
                              HelperService.ShowNotification(notification.Title, notification.Message, $"notificationsView", notification.ItemId);
                          }

                      }
                  }
                  catch (System.Exception e)
                  {
                      Android.Util.Log.Error("MelrivikMessagingService", e.Message);
                  }
              });
        }

        // Refreshes only the foreground screen. MainActivity updates messages and then
        // notifications, while NotificationsActivity and ConversationsActivity each refresh their
        // own list. Any other activity, or none, leads to no refresh.
        private async System.Threading.Tasks.Task RefreshData()
        {
            var activity = CrossCurrentActivity.Current.Activity;
            if (activity is MainActivity mainActivity)
            {
                await mainActivity.ViewModel.UpdateMessages();
                await mainActivity.ViewModel.UpdateNotifications();
            }
            else if (CrossCurrentActivity.Current.Activity is NotificationsActivity notificationActivity)
            {
                await notificationActivity.ViewModel.RefreshNotifications();
            }
            else if (CrossCurrentActivity.Current.Activity is ConversationsActivity conversationsActivity)
            {
                await conversationsActivity.ViewModel.RefreshConversations();
            }
        }
    }
}
