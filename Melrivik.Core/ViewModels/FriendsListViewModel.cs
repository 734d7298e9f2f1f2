/*
 * Lists the user's friends and keeps that list in step with the shared lists held on
 * FriendsViewModel. ViewCreated copies the shared Friends sorted by name and subscribes to add and
 * delete messages. ViewDestroy removes those subscriptions, so the two must come in pairs.
 * Selecting a friend fetches their profile before navigating. Deleting one asks for confirmation,
 * calls the service, and then updates both the local and shared lists.
 */
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melrivik.Core.ViewModels
{
    public class FriendsListViewModel : BaseViewModel
    {
        private readonly IApplicationService _applicationService;
        private readonly IFriendsService _friendsService;
        /// <summary>
        /// Tokens are kept so that ViewDestroy can unsubscribe the handlers registered in
        /// ViewCreated.
        /// </summary>
        private MvvmCross.Plugin.Messenger.MvxSubscriptionToken deleteFriendMessageToken;
        private MvvmCross.Plugin.Messenger.MvxSubscriptionToken addFriendMessageToken;

        public FriendsListViewModel(ILoggerFactory logProvider,
                                    IMvxNavigationService navigationService,
                                    IApplicationService applicationService,
                                    IFriendsService friendsService) : base(logProvider, navigationService)
        {
            _applicationService = applicationService;
            _friendsService = friendsService;
        }

        public override void ViewCreated()
        {
            base.ViewCreated();

            // A separate collection is built from the shared one, so later changes must be applied
            // to both, as the handlers below do.
            Friends = new MvvmCross.ViewModels.MvxObservableCollection<FriendModel>(FriendsViewModel.Friends.OrderBy(x => x.Name));
            IsNoAddedItemsVisible = !Friends.Any();

            // With MvxReference.Strong the messenger holds the handler itself, so it keeps running
            // until ViewDestroy unsubscribes it.
            this.deleteFriendMessageToken = this.messenger.Subscribe<DeleteFriendMessage>((message) =>
            {
                Friends.Remove(Friends.FirstOrDefault(x => x.FriendId == message.Id));

                // The friend is removed from the DTO list by Id and from the shared models by
                // FriendId. An id found in none of the lists leaves them all unchanged.
                FriendsViewModel.friendsDTO.Remove(FriendsViewModel.friendsDTO.FirstOrDefault(x => x.Id == message.Id));
                FriendsViewModel.Friends.Remove(FriendsViewModel.Friends.FirstOrDefault(x => x.FriendId == message.Id));

                RefreshAdapterEvent?.Invoke(null, EventArgs.Empty);
                IsNoAddedItemsVisible = !Friends.Any();
            }, MvvmCross.Plugin.Messenger.MvxReference.Strong);

            this.addFriendMessageToken = this.messenger.Subscribe<AddFriendMessage>((message) =>
            {
                // Only a friend already present in the shared DTO list is confirmed, and an
                // unknown FriendId is ignored. The new models are appended, so they sit at the end
                // rather than in name order.
                var friend = FriendsViewModel.friendsDTO.FirstOrDefault(x => x.Id == message.FriendId);
                if (friend != null)
                {
                    friend.IsConfirmed = true;

                    // Two separate FriendModel instances are created, one for each collection.
                    FriendsViewModel.Friends.Add(new FriendModel(friend, userService.UserId));
                    Friends.Add(new FriendModel(friend, userService.UserId));

                    RefreshAdapterEvent?.Invoke(null, EventArgs.Empty);
                    IsNoAddedItemsVisible = !Friends.Any();
                }
            }, MvvmCross.Plugin.Messenger.MvxReference.Strong);
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            this.messenger.Unsubscribe<DeleteFriendMessage>(this.deleteFriendMessageToken);
            this.messenger.Unsubscribe<AddFriendMessage>(this.addFriendMessageToken);

            base.ViewDestroy(viewFinishing);
        }

        private MvvmCross.ViewModels.MvxObservableCollection<FriendModel> _friends;
        public MvvmCross.ViewModels.MvxObservableCollection<FriendModel> Friends
        {
            get => _friends;
            set => SetProperty(ref _friends, value);
        }

        public async Task SelectUser(UserModel user)
        {
            await ProcessIsBusy(async () =>
            {
                // The loader is hidden before the result is checked, so it is gone on both the
                // success path and the error-message path.
                loaderService.ShowLoader("Pobieranie danych...");
                var response = await _applicationService.GetUserProfile(user.Id);
                loaderService.HideLoader();
                
                switch (response.Result)
                {
                    case Result.Success:
                        await NavigationService.Navigate<UserProfileViewModel, Data.Models.DTO.UserProfileDTO>(response.Value);
                        break;
                    default:
                        ShowDefaultServerResponseMessage(response.Result, true);
                        break;
                }
            }, true);
        }

        public void Delete(Guid friendId, string userName)
        {
            ProcessIsBusy(() =>
            {
                popupService.ShowPopup("Usuń", $"Czy na pewno usunąć użytkownika '{userName}' z przyjaciół?", "Potwierdź",
                async () =>
                {
                    // The connectivity check runs after confirmation, so an offline user sees the
                    // popup and then only a toast, with no request sent.
                    if (!helperService.IsConnected)
                    {
                        ShowToast("Brak połączenia z siecią");
                        return;
                    }

                    loaderService.ShowLoader("Usuwanie przyjaciela...");
                    var response = await _friendsService.DeleteFriend(friendId);
                    loaderService.HideLoader();

                    switch (response)
                    {
                        case Result.Success:
                            // Only a successful response changes the lists. Any other result
                            // leaves them as they are and shows the server message.
                            Friends.Remove(Friends.FirstOrDefault(x => x.FriendId == friendId));
                            FriendsViewModel.Friends.Remove(FriendsViewModel.Friends.FirstOrDefault(x => x.FriendId == friendId));
                            IsNoAddedItemsVisible = !Friends.Any();
                            RefreshAdapterEvent?.Invoke(null, EventArgs.Empty);

                            ShowToast($"Usunąłeś {userName} z przyjaciół.");
                            break;
                        default:
                            ShowDefaultServerResponseMessage(response, true);
                            break;
                    }
                },
                "Anuluj",
                () => { },
                true);
            }, true);
        }
    }
}
