/*
 * Splits the user's friend records into confirmed friends and pending invitations and keeps them
 * in static members, so other view models such as FriendsRequestsViewModel read and change the
 * same lists. AddFriendCommand fetches every user, asks for a username in an input popup, checks
 * the match, then sends an invitation. On success it publishes AddInvitationMessage built from the
 * server reply instead of changing the lists directly.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using Melrivik.Core.ViewModels;

namespace Melrivik.Core.ViewModels
{
    public class FriendsViewModel : BaseViewModel, IMvxViewModel<List<Data.Models.DTO.FriendDTO>>
    {
        private readonly IApplicationService _applicationService;
        private readonly IFriendsService _friendsService;

        /// <summary>
        /// Static, so every instance shares these lists and each Prepare call replaces them for all
        /// readers.
        /// </summary>
        public static List<FriendModel> Friends { get; set; }
        public static List<InvitationModel> Invitations { get; set; }
        public static List<Data.Models.DTO.FriendDTO> friendsDTO;

        private IMvxAsyncCommand _addFriendCommand;

        public FriendsViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, IApplicationService applicationService, IFriendsService friendsService) : base(logProvider, navigationService)
        {
            _applicationService = applicationService;
            _friendsService = friendsService;
        }

        public void Prepare(List<Data.Models.DTO.FriendDTO> friends)
        {
            friendsDTO = friends;

            // IsConfirmed decides the split: true goes to Friends, false to Invitations; each
            // model also receives the current user's id.
            Friends = friends.Where(x => x.IsConfirmed).Select(x => new FriendModel(x, userService.UserId)).ToList();
            Invitations = friends.Where(x => !x.IsConfirmed).Select(x => new InvitationModel(x, userService.UserId, messenger)).ToList();
        }

        public IMvxAsyncCommand AddFriendCommand =>
            _addFriendCommand ?? (_addFriendCommand = new MvxAsyncCommand(async () =>
            {
                await ProcessIsBusy(async () =>
                {
                    loaderService.ShowLoader("Pobieranie danych...");
                    var response = await _applicationService.GetAllUsers();
                    loaderService.HideLoader();

                    if (response.Result == Result.Success)
                    {
                        // The callback runs after the user confirms the popup and checks the input
                        // against the user list fetched before it opened.
                        popupService.ShowInputPopup("Zaproś do przyjaciół", "Nazwa użytkownika", "Dalej", async () =>
                        {
                            if (string.IsNullOrEmpty(popupService.InputText))
                            {
                                ShowToast("Nazwa nie może być pusta.");
                                return;
                            }

                            // Both sides are lowercased, but only the input is trimmed, so " Ala "
                            // matches the username "ala" while a username stored with spaces would
                            // not match.
                            var user = response.Value.FirstOrDefault(x => x.Username.ToLower() == popupService.InputText.ToLower().Trim());

                            if (user == null)
                            {
                                ShowToast("Nie znaleziono użytkownika.");
                                return;
                            }

                            if (user.Role != Role.User)
                            {
                                ShowToast("Nie można zaprosić tego użytkownika.");
                                return;
                            }

                            // Rejects the current user and anyone already in Friends; only the
                            // Friends list is consulted here.
                            if (user.Id != userService.UserId && !Friends.Any(x => x.Id == user.Id))
                            {
                                loaderService.ShowLoader("Wysyłanie zaproszenia do przyjaciół...");
                                var result = await _friendsService.InviteFriend(user.Id);
                                loaderService.HideLoader();

                                if (result.Result == Result.Success)
                                {
                                    // result.Message is parsed as the new invitation's Guid, so
                                    // Guid.Parse throws if it holds anything else; the message's
                                    // subscriber then adds the record to the shared lists.
                                    messenger.Publish(new AddInvitationMessage(this, new Data.Models.DTO.FriendDTO
                                    {
                                        Id = System.Guid.Parse(result.Message),
                                        SenderUserId = userService.UserId,
                                        SenderUser = Mapper.MapUser(userService.User),
                                        RecipientUserId = user.Id,
                                        RecipientUser = user,
                                        Date = System.DateTime.UtcNow
                                    }));
                                    ShowToast("Zaproszenie do przyjaciół zostało wysłane.");
                                }
                            }
                            else
                            {
                                ShowToast("Nie można zaprosić tego użytkownika.");
                            }
                        }, "");
                    }
                    else
                    {
                        ShowDefaultServerResponseMessage(response.Result);
                    }
                });
            }));
    }
}
