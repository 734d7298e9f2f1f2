/*
 * Drives the main menu screen: it counts down VIP time and the next free gift with one-second
 * timers, loads notifications and conversations into static lists shared by every instance, and
 * opens the other screens. ViewCreated starts the VIP countdown, InitGift starts or ends the gift
 * countdown, and ViewAppeared refreshes both lists so the unread indicators stay current. Each
 * timer tick reformats the remaining time and, once no time is left, stops its timer; the gift
 * timer then calls InitGift again so the gift becomes claimable. The gift command either grants
 * coins directly or hands over to a rewarded ad through events raised for the view.
 */
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models.Entities;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melrivik.Core.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        private readonly INotificationsService _notificationsService;
        private readonly IApplicationService _applicationService;
        private readonly IMessagesService _messagesService;
        private readonly IFriendsService _friendsService;

        /// <summary>
        /// Static, so every MainViewModel instance and every later visit sees the last loaded data;
        /// UpdateMessages and UpdateNotifications clear and refill them in place, and the
        /// navigation commands pass these same lists on.
        /// </summary>
        public static List<ConversationModel> conversations = new List<ConversationModel>();
        public static List<NotificationModel> notifications = new List<NotificationModel>();

        public static bool showSettings = false;
        /// <summary>
        /// Static guards that stop a second load from starting while one is running, even from
        /// another instance; the isCorrectLoad flags are set to true on a successful load and are
        /// not reset in this class.
        /// </summary>
        public static bool isConversationsLoading = false;
        public static bool isCorrectLoadConversations = false;
        public static bool isNotificationsLoading = false;
        public static bool isCorrectLoadNotifications = false;

        /// <summary>
        /// Read by GetGiftCommand: while true, a tap raises ShowRewardedAdEvent instead of granting
        /// coins directly.
        /// </summary>
        public bool IsRewardedAdLoaded { get; set; } = false;
        public EventHandler LoadRewardedAdEvent { get; set; } = null;
        public EventHandler ShowRewardedAdEvent { get; set; } = null;
        public EventHandler StartGiftAnimationEvent { get; set; } = null;
        public EventHandler StopGiftAnimationEvent { get; set; } = null;

        public MainViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, INotificationsService notificationsService,
            IApplicationService applicationService, IMessagesService messagesService, IFriendsService friendsService) : base(logProvider, navigationService)
        {
            _notificationsService = notificationsService;
            _applicationService = applicationService;
            _messagesService = messagesService;
            _friendsService = friendsService;
        }
        public override void ViewCreated()
        {
            base.ViewCreated();

            // VIP counts as active while its expiry date has not passed; UpdateVipTime fills
            // VipTime before the first tick and returns false when less than a second remains, so
            // the timer is only started when there is something to count down.
            IsVipVisible = userService.User.VipExpiredDate >= DateTime.UtcNow;
            if (IsVipVisible)
            {
                if (UpdateVipTime())
                {
                    vipTimer.Interval = 1000;
                    vipTimer.Elapsed += VipTimer_Elapsed;
                    vipTimer.Start();
                }
            }
        }
        public void InitGift()
        {
            // The gift is claimable once GIFT_HOURS have passed since the last reward; otherwise
            // the remaining time is shown and refreshed every second.
            if (SettingsService.LastGotRewardDate.AddHours(Constants.GIFT_HOURS) < DateTime.UtcNow)
            {
                IsGiftAvailable = true;
                IsGiftTimeVisible = false;
                StartGiftAnimationEvent?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                IsGiftAvailable = false;
                IsGiftTimeVisible = true;
                // A fresh timer each time: the last one may have been disposed when its countdown
                // ended, and its Elapsed handler is not subscribed twice.
                giftTimer.Dispose();
                giftTimer = new System.Timers.Timer();
                giftTimer.Interval = 1000;
                giftTimer.Elapsed += GiftTimer_Elapsed;
                giftTimer.Start();
                StopGiftAnimationEvent?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Runs on a timer thread every second; UpdateGiftTime returns false once less than a
        /// second remains.
        /// </summary>
        private void GiftTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!UpdateGiftTime())
            {
                giftTimer?.Stop();
                giftTimer?.Dispose();
                // The countdown is over: InitGift makes the gift available.
                InitGift();
            }
        }
        private void VipTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // When the VIP time runs out, UpdateVipTime has already hidden the VIP display, so
            // only the timer has to be stopped.
            if (!UpdateVipTime())
            {
                vipTimer?.Stop();
                vipTimer?.Dispose();
            }
        }
        private bool UpdateVipTime()
        {
            if (userService.User == null) return false;

            // Uses the TimeSpan components (Hours 0 to 23, Minutes 0 to 59), not the totals, and
            // shows the two largest units: 2 days 5 hours gives "2d 5h", 2 days 0 hours 30 minutes
            // gives "2d 30m", 3 hours 0 minutes 12 seconds gives "3h 12s", and 45 seconds gives
            // "45s".
            var time = userService.User.VipExpiredDate - DateTime.UtcNow;
            if (time.Days >= 1) VipTime = time.Hours >= 1 ? string.Format("{0}d {1}h", time.Days, time.Hours) : time.Minutes >= 1 ? string.Format("{0}d {1}m", time.Days, time.Minutes) : string.Format("{0}d {1}s", time.Days, time.Seconds);
            else if (time.Hours >= 1) VipTime = time.Minutes >= 1 ? string.Format("{0}h {1}m", time.Hours, time.Minutes) : string.Format("{0}h {1}s", time.Hours, time.Seconds);
            else if (time.Minutes >= 1) VipTime = string.Format("{0}m {1}s", time.Minutes, time.Seconds);
            else if (time.Seconds >= 1) VipTime = string.Format("{0}s", time.Seconds);
            else
            {
                // Under one second left, or an already expired date (negative components), hides
                // the VIP display and tells the caller to stop counting.
                IsVipVisible = false;
                return false;
            }
            return true;
        }
        private bool UpdateGiftTime()
        {
            // Same format as the VIP countdown but without a day unit: 1 hour 20 minutes gives "1h
            // 20m" and 40 seconds gives "40s"; under one second returns false, which ends the
            // countdown.
            var time = SettingsService.LastGotRewardDate.AddHours(Constants.GIFT_HOURS) - DateTime.UtcNow;
            if (time.Hours >= 1) GiftTime = time.Minutes >= 1 ? string.Format("{0}h {1}m", time.Hours, time.Minutes) : string.Format("{0}h {1}s", time.Hours, time.Seconds);
            else if (time.Minutes >= 1) GiftTime = string.Format("{0}m {1}s", time.Minutes, time.Seconds);
            else if (time.Seconds >= 1) GiftTime = string.Format("{0}s", time.Seconds);
            else return false;

            return true;
        }
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            IsNotificationVisible = true;
            // Both loads are started without being awaited, so the view shows at once and the
            // indicators update when the responses arrive.
            UpdateNotifications();
            UpdateMessages();
        }
        public override void ViewDestroy(bool viewFinishing = true)
        {
            // The countdowns end with the finished view, so they no longer keep this view model alive.
            if (viewFinishing)
            {
                vipTimer.Dispose();
                giftTimer.Dispose();
            }
            base.ViewDestroy(viewFinishing);
        }
        public async Task UpdateNotifications()
        {
            // Skipped when offline or while a load is already running; the previous list and
            // indicator are then kept.
            if ((!helperService.IsConnected) || (isNotificationsLoading)) return;

            isNotificationsLoading = true;
            var response = await _notificationsService.GetNotifications();
            if (response.Result == Result.Success)
            {
                isCorrectLoadNotifications = true;

                notifications.Clear();
                // Replaces the whole shared list, so the notifications screen receives only the
                // latest server state.
                notifications.AddRange(response.Value.Select(x => new NotificationModel(x, messenger)));

                // The indicator shows when at least one notification has not been displayed yet; a
                // failed load hides it.
                IsNotificationIndicatorVisible = notifications.Where(x => !x.Notification.IsDisplayed).Count() > 0;
            }
            else IsNotificationIndicatorVisible = false;

            isNotificationsLoading = false;
        }
        public async Task UpdateMessages()
        {
            if ((!helperService.IsConnected) || (isConversationsLoading)) return;

            isConversationsLoading = true;
            var response = await _messagesService.GetConversations();
            if (response.Result == Result.Success)
            {
                isCorrectLoadConversations = true;

                conversations.Clear();
                conversations.AddRange(response.Value.Select(x => new ConversationModel(x, userService.UserId)));

                var receivedMessages = new List<Data.Models.DTO.MessageDTO>();
                // For each conversation, takes the first message addressed to the current user, or
                // null when that conversation has none.
                conversations.ForEach(x => receivedMessages.Add(x.Conversation.Messages.Where(y => y.RecipientId == userService.UserId).FirstOrDefault()));

                // Nulls are skipped, so the indicator shows only when some received message has no
                // DisplayedDate; for example, two conversations where one has no received message
                // and the other's has none set still light it.
                IsMessagesIndicatorVisible = receivedMessages.Any(x => x != null && !x.DisplayedDate.HasValue);
            }
            else IsMessagesIndicatorVisible = false;

            isConversationsLoading = false;
        }
        public async Task ShowLearn() => await NavigationService.Navigate<StartLearnViewModel>();
        public async Task ShowFavorites() => await NavigationService.Navigate<FavoritesViewModel>();
        public async Task ShowFriends()
        {
            if (!helperService.IsConnected)
            {
                // Friends are only fetched from the server, so without a connection the user gets
                // a toast and no loader is shown.
                ShowToast("Brak połączenia z siecią");
                return;
            }

            loaderService.ShowLoader("Pobieranie danych...");
            var response = await _friendsService.GetFriends();
            // The loader is hidden before the result is checked, so it closes on both success and
            // failure.
            loaderService.HideLoader();

            if (response.Result == Result.Success)
            {
                await NavigationService.Navigate<FriendsViewModel, List<Data.Models.DTO.FriendDTO>>(response.Value);
            }
            else ShowDefaultServerResponseMessage(response.Result);
        }
        public async Task ShowStatistics()
        {
            // Statistics open only while VIP has not expired; this check uses the user's expiry
            // date directly, not IsVipVisible.
            if (userService.User.VipExpiredDate < DateTime.UtcNow)
            {
                ShowToast("Dostęp do statystyk mają tylko użytkownicy VIP.");
                return;
            }

            await NavigationService.Navigate<StatisticsViewModel>();
        }
        public async Task ShowRanking()
        {
            await ProcessIsBusy(async () =>
            {
                loaderService.ShowLoader("Pobieranie danych...");
                var response = await _applicationService.GetTopUsers();
                loaderService.HideLoader();

                if (response.Result == Result.Success)
                {
                    var list = new List<RankingUserModel>();
                    // Ranking positions are 1-based: the first user returned (index 0) gets
                    // position 1 and the hexagon image for position 1.
                    for (int i = 0; i < response.Value.Count; i++)
                    {
                        list.Add(new RankingUserModel(response.Value[i], i + 1, Helpers.GetHexagonImageByPosition(i + 1)));
                    }

                    await NavigationService.Navigate<RankingViewModel, List<RankingUserModel>>(list);
                }
                else ShowDefaultServerResponseMessage(response.Result);
            }, true);
        }
        public async Task ShowSettings() => await NavigationService.Navigate<SettingsViewModel>();
        public async Task ShowShop() => await NavigationService.Navigate<ShopViewModel>();
        public async Task ReportBug() => await NavigationService.Navigate<ReportViewModel, string>(JsonConvert.SerializeObject(new { ReportType = ReportType.Bug }));
        public async Task ShowConversation(Guid id)
        {
            await ProcessIsBusy(async () =>
            {
                // The id must belong to a conversation loaded by the last successful
                // UpdateMessages, because the matching entry's Conversation is read directly.
                await NavigationService.Navigate<ConversationViewModel, Data.Models.DTO.ConversationDTO>(conversations.FirstOrDefault(x => x.Conversation.Id == id).Conversation);
            }, true);
        }
        public async Task ShowVip()
        {
            await ProcessIsBusy(async () =>
            {
                await NavigationService.Navigate<VipViewModel>();
            }, false);
        }

        private IMvxAsyncCommand _showNotificationsCommand;
        public IMvxAsyncCommand ShowNotificationsCommand
        {
            get => _showNotificationsCommand ?? (_showNotificationsCommand = new MvxAsyncCommand(async () =>
            {
                await ProcessIsBusy(async () =>
                {
                    await NavigationService.Navigate<NotificationsViewModel, List<NotificationModel>>(notifications);
                }, true);
            }));
        }
        private IMvxAsyncCommand _showMessagesCommand;
        public IMvxAsyncCommand ShowMessagesCommand
        {
            get => _showMessagesCommand ?? (_showMessagesCommand = new MvxAsyncCommand(async () =>
            {
                await ProcessIsBusy(async () =>
                {
                    await NavigationService.Navigate<ConversationsViewModel, List<ConversationModel>>(conversations);
                }, true);
            }));
        }
        private IMvxAsyncCommand _getGiftCommand;
        public IMvxAsyncCommand GetGiftCommand
        {
            get => _getGiftCommand ?? (_getGiftCommand = new MvxAsyncCommand(async () =>
            {
                await ProcessIsBusy(() =>
                {
                    // Three cases: gift not yet due and no ad loaded shows a toast; gift due and
                    // no ad loaded grants 25 coins at once; a loaded ad always takes precedence
                    // and is shown by the view instead.
                    if (!IsGiftAvailable && !IsRewardedAdLoaded)
                    {
                        ShowToast("Nagroda nie jest jeszcze dostępna.");
                    }
                    else if (!IsRewardedAdLoaded)
                    {
                        userService.User.Coins += 25;
                        // The coin change is marked for syncing before UpdateUser, so the new
                        // balance is sent to the server.
                        userService.User.NeedSyncUserData = true;
                        userService.UpdateUser();
                        ShowToast("Otrzymales 25 monet.");

                        // Recording the reward time before InitGift makes it see the gift as not
                        // due and start a fresh countdown of GIFT_HOURS.
                        SettingsService.LastGotRewardDate = DateTime.UtcNow;
                        InitGift();
                    }
                    else
                    {
                        ShowRewardedAdEvent?.Invoke(this, EventArgs.Empty);
                    }
                }, false);
            }));
        }

        private bool _isNotificationIndicatorVisible = false;
        public bool IsNotificationIndicatorVisible { get => _isNotificationIndicatorVisible; set => SetProperty(ref _isNotificationIndicatorVisible, value); }
        private bool _isMessagesIndicatorVisible = false;
        public bool IsMessagesIndicatorVisible { get => _isMessagesIndicatorVisible; set => SetProperty(ref _isMessagesIndicatorVisible, value); }
        private bool _isVipVisible = false;
        public bool IsVipVisible { get => _isVipVisible; set => SetProperty(ref _isVipVisible, value); }
        private bool _isGiftAvailable = false;
        public bool IsGiftAvailable { get => _isGiftAvailable; set => SetProperty(ref _isGiftAvailable, value); }
        private bool _isGiftTimeVisible = false;
        public bool IsGiftTimeVisible { get => _isGiftTimeVisible; set => SetProperty(ref _isGiftTimeVisible, value); }

        /// <summary>
        /// Ticks every second while VIP is active; it is disposed when the countdown ends or the
        /// view finishes.
        /// </summary>
        private System.Timers.Timer vipTimer = new System.Timers.Timer();
        private string _vipTime = "";
        public string VipTime { get => _vipTime; set => SetProperty(ref _vipTime, value); }
        /// <summary>
        /// Replaced by InitGift each time a gift countdown starts, so this field always holds the
        /// current countdown timer.
        /// </summary>
        private System.Timers.Timer giftTimer = new System.Timers.Timer();
        private string _giftTime = "";
        public string GiftTime { get => _giftTime; set => SetProperty(ref _giftTime, value); }
    }
}
