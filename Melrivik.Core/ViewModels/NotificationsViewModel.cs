/*
 * Shows a list of notifications sorted newest first, keeps an empty-state flag in step with it,
 * and reacts to delete and select messages arriving over the MvvmCross messenger. The list can
 * come from Prepare. It can also come from the static cache on MainViewModel while that cache is
 * loading, or from a fresh service call when the cache's last load did not succeed. ViewCreated
 * subscribes with strong references and ViewDestroy unsubscribes with the same tokens, so the two
 * calls must pair. Each appearance also sends the Ids of notifications not yet marked as displayed
 * to the service.
 */
using Melrivik.Core.Services;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melrivik.Core.ViewModels
{
    public class NotificationsViewModel : BaseViewModel,
        IMvxViewModel<List<NotificationModel>>
    {
        #region Services

        private readonly INotificationsService _notificationsService;
        private readonly IFriendsService _friendsService;

        #endregion

        #region Tokens

        /// <summary>
        /// Set in ViewCreated and used in ViewDestroy. Because the subscriptions are strong, the
        /// handlers stay alive until these tokens are unsubscribed.
        /// </summary>
        private MvxSubscriptionToken deleteMessageToken;
        private MvxSubscriptionToken selectMessageToken;

        #endregion

        #region Events

        /// <summary>
        /// Raised when a delete request does not remove the item, either because there is no
        /// connection or because the server result is not Success. It is not raised when the
        /// message Id matches no notification.
        /// </summary>
        public EventHandler RestoreItemEvent { get; set; }

        #endregion

        #region Constructor

        public NotificationsViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService,
            INotificationsService notificationsService,IFriendsService friendsService) : base(logProvider, navigationService)
        {
            _notificationsService = notificationsService;
            _friendsService = friendsService;
        }

        #endregion

        #region Methods override

        /// <summary>
        /// Receives the navigation parameter and copies it into a new collection ordered by Date
        /// descending. For example, dates 1, 3, 2 become 3, 2, 1. The empty-state flag is then
        /// recomputed from that collection.
        /// </summary>
        public void Prepare(List<NotificationModel> notifications)
        {
            Notifications = new MvxObservableCollection<NotificationModel>(notifications.OrderByDescending(x => x.Date));
            IsNoAddedItemsVisible = !Notifications.Any();
        }

        public override void ViewCreated()
        {
            base.ViewCreated();

            // Deletes a single notification by the message Id. When offline it shows a toast and
            // raises RestoreItemEvent without calling the service. An Id not in the list is
            // ignored. On Success the item is removed locally and the empty flag is recomputed;
            // any other result raises RestoreItemEvent and shows the server message.
            deleteMessageToken = messenger.Subscribe<DeleteItemMessage>(async (message) =>
            {
                if (!helperService.IsConnected)
                {
                    ShowToast("Brak połączenia z siecią");
                    RestoreItemEvent?.Invoke(this, EventArgs.Empty);
                    return;
                }

                var notification = Notifications.FirstOrDefault(x => x.Id == message.Id);
                if (notification != null)
                {
                    var result = await _notificationsService.DeleteNotifications(new List<Guid> { notification.Id });
                    if (result == Result.Success)
                    {
                        Notifications.Remove(notification);
                        IsNoAddedItemsVisible = !Notifications.Any();
                    }
                    else
                    {
                        RestoreItemEvent?.Invoke(this, EventArgs.Empty);
                        ShowDefaultServerResponseMessage(result);
                    }
                }
            }, MvxReference.Strong);

            // Only FriendInvitation notifications react to selection. They fetch the friends list
            // and navigate to FriendsViewModel with it, and other types do nothing.
            selectMessageToken = messenger.Subscribe<SelectItemMessage>(async (message) =>
            {
                var notification = Notifications.FirstOrDefault(x => x.Id == message.Id);
                if(notification.NotificationType == NotificationType.FriendInvitation)
                {
                    if (!helperService.IsConnected)
                    {
                        ShowToast("Brak połączenia z siecią");
                        return;
                    }

                    loaderService.ShowLoader("Pobieranie danych...");

                    var result = await _friendsService.GetFriends();

                    // The loader is hidden before branching on the result, so it disappears on
                    // both the success and the failure path.
                    loaderService.HideLoader();
                    if (result.Result == Result.Success)
                        await NavigationService.Navigate<FriendsViewModel, List<Data.Models.DTO.FriendDTO>>(result.Value);
                    else ShowDefaultServerResponseMessage(result.Result);
                }
            }, MvxReference.Strong);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // While MainViewModel is still loading, this waits one second and then polls once a
            // second on the main thread before copying the cache. If the load finishes at 2.5 s,
            // the checks run at 1 s, 2 s and 3 s, so the list appears at about 3 s.
            if(MainViewModel.isNotificationsLoading)
            {
                dispatcher.ExecuteOnMainThreadAsync(async () =>
                {
                    loaderService.ShowLoader("Pobieranie danych...");

                    await Task.Delay(1000);
                    while (MainViewModel.isNotificationsLoading)
                        await Task.Delay(1000);

                    loaderService.HideLoader();

                    Notifications = new MvxObservableCollection<NotificationModel>(
                        MainViewModel.notifications.OrderByDescending(x=>x.Date));

                    IsNoAddedItemsVisible = !Notifications.Any();
                });
            }
            else
            {
                // When the last cache load failed, the data is fetched again. The cache list
                // object is cleared and refilled rather than replaced, and then marked as loaded.
                // On failure the flag stays false, so the next appearance tries again.
                if(!MainViewModel.isCorrectLoadNotifications)
                {
                    dispatcher.ExecuteOnMainThreadAsync(async () =>
                    {
                        loaderService.ShowLoader("Pobieranie danych...");

                        await Task.Delay(1000);

                        var result = await _notificationsService.GetNotifications();
                        if (result.Result == Result.Success)
                        {
                            MainViewModel.isCorrectLoadNotifications = true;
                            MainViewModel.notifications.Clear();
                            MainViewModel.notifications.AddRange(result.Value.Select(x => new NotificationModel(x, messenger)));

                            Notifications = new MvxObservableCollection<NotificationModel>(
                                MainViewModel.notifications.OrderByDescending(x => x.Date));

                            IsNoAddedItemsVisible = !Notifications.Any();
                        }
                        else
                        {
                            ShowDefaultServerResponseMessage(result.Result);
                        }
                        loaderService.HideLoader();
                    });
                }
            }

            // Uses Notifications as it stands when this line runs. The dispatched blocks above
            // replace the collection afterwards.
            var notificationsToSet = Notifications.Where(x => !x.Notification.IsDisplayed);
            if (notificationsToSet.Any())
            {
                _notificationsService.SetNotificationsAsDisplayed(notificationsToSet.Select(x => x.Id).ToList());
            }
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Both subscriptions are removed before base cleanup, using the tokens stored in
            // ViewCreated.
            messenger.Unsubscribe<DeleteItemMessage>(deleteMessageToken);
            messenger.Unsubscribe<SelectItemMessage>(selectMessageToken);
            base.ViewDestroy(viewFinishing);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns without a service call when the list is empty. Otherwise it sends every Id in
        /// one request. On Success it clears the list and sets the empty flag directly. The loader
        /// is hidden on both paths.
        /// </summary>
        public async Task DeleteAll()
        {
            await dispatcher.ExecuteOnMainThreadAsync(async () =>
            {
                if (!Notifications.Any())
                    return;

                loaderService.ShowLoader("Usuwanie powiadomień...");

                var result = await _notificationsService.DeleteNotifications(Notifications.Select(x => x.Id).ToList());
                if (result == Result.Success)
                {
                    Notifications.Clear();
                    IsNoAddedItemsVisible = true;
                    ShowToast("Usunięto wszystkie powiadomienia.");
                }
                else
                {
                    ShowDefaultServerResponseMessage(result);
                }

                loaderService.HideLoader();
            });
        }

        /// <summary>
        /// Builds a fresh list from the service without touching the MainViewModel cache. On
        /// failure the current list stays as it is and no message is shown.
        /// </summary>
        public async Task RefreshNotifications()
        {
            var result = await _notificationsService.GetNotifications();
            if (result.Result == Result.Success)
            {
                var notifications = result.Value.Select(x => new NotificationModel(x, messenger)).ToList();
                Notifications = new MvxObservableCollection<NotificationModel>(
                    notifications.OrderByDescending(x => x.Date));
                IsNoAddedItemsVisible = !Notifications.Any();
            }
        }

        #endregion

        #region Properties

        private MvxObservableCollection<NotificationModel> _notifications;
        /// <summary>
        /// Loads replace the whole collection rather than editing it, and SetProperty raises the
        /// change so bindings switch to the new instance.
        /// </summary>
        public MvxObservableCollection<NotificationModel> Notifications
        {
            get => _notifications;
            set { SetProperty(ref _notifications, value); }
        }

        #endregion
    }
}
