/*
 * Shows pending friend invitations and keeps them in step with the static
 * FriendsViewModel.Invitations list, which FriendsViewModel.Prepare must already have filled. On
 * view creation it copies that shared list into a bindable collection and subscribes to three
 * messenger messages. Delete and add messages change both lists and update IsNoAddedItemsVisible.
 * InvitationMessage dispatches to confirm, reject, cancel or profile actions that call the
 * services, then update both lists on success. ViewDestroy removes all three subscriptions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using Melrivik.Core.ViewModels;
using MvvmCross.Plugin.Messenger;

namespace Melrivik.Core.ViewModels
{
    public class FriendsRequestsViewModel : BaseViewModel
    {
        private readonly IApplicationService _applicationService;
        private readonly IFriendsService _friendsService;

        /// <summary>
        /// Tokens are kept so that ViewDestroy can unsubscribe each handler; without that the
        /// handlers would keep acting on this instance's lists after the view is gone.
        /// </summary>
        private MvxSubscriptionToken invitationMessageToken;
        private MvxSubscriptionToken deleteInvitationMessageToken;
        private MvxSubscriptionToken addInvitationMessageToken;

        private MvxObservableCollection<InvitationModel> _invitations;

        public FriendsRequestsViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, IApplicationService applicationService, IFriendsService friendsService) : base(logProvider, navigationService)
        {
            _applicationService = applicationService;
            _friendsService = friendsService;
        }

        public override void ViewCreated()
        {
            base.ViewCreated();

            // A separate bindable copy of the shared static list; every handler below removes from
            // or adds to both, so the two stay matched item for item.
            Invitations = new MvxObservableCollection<InvitationModel>(FriendsViewModel.Invitations);
            IsNoAddedItemsVisible = !Invitations.Any();

            deleteInvitationMessageToken = messenger.Subscribe<DeleteInvitationMessage>(message =>
            {
                // When no invitation has the id, FirstOrDefault yields null and Remove of null
                // finds nothing, so the step is a no-op; only the first match is removed.
                Invitations.Remove(Invitations.FirstOrDefault(x => x.FriendId == message.Id));
                FriendsViewModel.Invitations.Remove(FriendsViewModel.Invitations.FirstOrDefault(x => x.FriendId == message.Id));
                IsNoAddedItemsVisible = !Invitations.Any();
            });

            addInvitationMessageToken = messenger.Subscribe<AddInvitationMessage>(message =>
            {
                // The raw DTO goes into the shared friendsDTO list, and one InvitationModel
                // instance is added to both the shared and local lists, so later lookups by
                // FriendId find the same object in each.
                FriendsViewModel.friendsDTO.Add(message.Friend);
                InvitationModel invitation = new InvitationModel(message.Friend, userService.UserId, messenger);
                FriendsViewModel.Invitations.Add(invitation);
                Invitations.Add(invitation);
                IsNoAddedItemsVisible = !Invitations.Any();
            });

            // The handler is async; the connectivity check comes first, so nothing is sent and the
            // lists stay untouched when there is no network.
            invitationMessageToken = messenger.Subscribe<InvitationMessage>(async (message) =>
            {
                if (!helperService.IsConnected)
                {
                    ShowToast("Brak połączenia z siecią", false);
                    return;
                }

                // Actions not listed here fall through and are ignored.
                switch (message.Action)
                {
                    case MessageAction.Confirm:
                        await ConfirmInvitation(message.FriendId);
                        break;
                    case MessageAction.Reject:
                        await RejectInvitation(message.FriendId);
                        break;
                    case MessageAction.Cancel:
                        await CancelInvitation(message.FriendId);
                        break;
                    case MessageAction.Show:
                        await ShowUserProfile(message.FriendId);
                        break;
                }
            });
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            messenger.Unsubscribe<InvitationMessage>(invitationMessageToken);
            messenger.Unsubscribe<DeleteInvitationMessage>(deleteInvitationMessageToken);
            messenger.Unsubscribe<AddInvitationMessage>(addInvitationMessageToken);
            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// On success the item leaves this screen's list and the shared one, and AddFriendMessage is
        /// published so that another subscriber can move it to the friends list.
        /// </summary>
        private async Task ConfirmInvitation(Guid friendId)
        {
            // The loader wraps only the service call; the list updates and the toast follow once
            // it is hidden.
            loaderService.ShowLoader("Zatwierdzanie zaproszenia do przyjaciół...");
            var result = await _friendsService.ConfirmFriendInvitation(friendId);
            loaderService.HideLoader();

            if (result == Result.Success)
            {
                Invitations.Remove(Invitations.FirstOrDefault(x => x.FriendId == friendId));
                FriendsViewModel.Invitations.Remove(FriendsViewModel.Invitations.FirstOrDefault(x => x.FriendId == friendId));
                IsNoAddedItemsVisible = !Invitations.Any();
                ShowToast("Zaproszenie zostało zatwierdzone.", false);
                messenger.Publish(new AddFriendMessage(this, friendId));
            }
            else
            {
                ShowDefaultServerResponseMessage(result);
            }
        }

        /// <summary>
        /// Same flow as confirming, except that no AddFriendMessage is published, so the entry
        /// simply disappears.
        /// </summary>
        private async Task RejectInvitation(Guid friendId)
        {
            loaderService.ShowLoader("Odrzucanie zaproszenia do przyjaciół...");
            var result = await _friendsService.RejectFriendInvitation(friendId);
            loaderService.HideLoader();

            if (result == Result.Success)
            {
                Invitations.Remove(Invitations.FirstOrDefault(x => x.FriendId == friendId));
                FriendsViewModel.Invitations.Remove(FriendsViewModel.Invitations.FirstOrDefault(x => x.FriendId == friendId));
                IsNoAddedItemsVisible = !Invitations.Any();
                ShowToast("Zaproszenie zostało odrzucone.", false);
            }
            else
            {
                ShowDefaultServerResponseMessage(result);
            }
        }

        /// <summary>
        /// Same removal flow as rejecting, calling CancelFriendInvitation instead.
        /// </summary>
        private async Task CancelInvitation(Guid friendId)
        {
            loaderService.ShowLoader("Anulowanie zaproszenia do przyjaciół...");
            var result = await _friendsService.CancelFriendInvitation(friendId);
            loaderService.HideLoader();

            if (result == Result.Success)
            {
                Invitations.Remove(Invitations.FirstOrDefault(x => x.FriendId == friendId));
                FriendsViewModel.Invitations.Remove(FriendsViewModel.Invitations.FirstOrDefault(x => x.FriendId == friendId));
                IsNoAddedItemsVisible = !Invitations.Any();
                ShowToast("Zaproszenie do przyjaciół zostało anulowane.", false);
            }
            else
            {
                ShowDefaultServerResponseMessage(result);
            }
        }

        private async Task ShowUserProfile(Guid friendId)
        {
            // The invitation is found by FriendId, but the profile request below uses that
            // invitation's Id property rather than the friendId passed in.
            var invitation = Invitations.FirstOrDefault(x => x.FriendId == friendId);

            loaderService.ShowLoader("Pobieranie danych...");
            var response = await _applicationService.GetUserProfile(invitation.Id);
            loaderService.HideLoader();

            if (response.Result == Result.Success)
                await NavigationService.Navigate<UserProfileViewModel, Data.Models.DTO.UserProfileDTO>(response.Value);
            else
                ShowDefaultServerResponseMessage(response.Result);
        }

        public MvxObservableCollection<InvitationModel> Invitations
        {
            get => _invitations;
            set => SetProperty(ref _invitations, value);
        }
    }
}
